/*
 * Hosts the home page and swaps its inner page to match the view model's State. The constructor
 * wires everything and must run first: it takes a MainViewModel from ViewModelFactory, redraws
 * whenever OnUIStateChange fires, binds it as DataContext and listens for mask requests. Pages are
 * built once per State value and reused afterwards.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using RenteVan.Mvvm;
using RenteVan.HomePage.ViewModel;

namespace RenteVan.HomePage
{
    /// <summary>
    /// HomePageUI.xaml 的交互逻辑
    /// </summary>
    public partial class HomePageUI : UserControl
    {
        MainViewModel tmp_home_vm;
        public HomePageUI()
        {
            InitializeComponent();
            tmp_home_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            // The handler ignores its arguments and reads State again inside SetUIContent.
            tmp_home_vm.OnUIStateChange += (ws, we) => 
            {
                SetUIContent();
            };
            this.DataContext = tmp_home_vm;
            // The view model asks for its mask through the messenger; the pages' JMask shows it.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.ScanShowMask.ToString(), OnShowMask);
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.ScanRemoveMask.ToString(), OnRemoveMask);
            // Runs once here so a page is shown before any state change arrives.
            SetUIContent();

        }

        void OnShowMask(NotificationMessage notify)
        {
            // Notices from any other sender are ignored, so only this view model's mask is
            // toggled.
            if (notify.Sender == tmp_home_vm)
            {
                tmp_home_vm.ShowMask = true;
            }
        }

        void OnRemoveMask(NotificationMessage notify)
        {
            if (notify.Sender == tmp_home_vm)
            {
                tmp_home_vm.ShowMask = false;
            }
        }


        private Dictionary<int, UserControl> dic_ui;
        /// <summary>
        /// Looks up the page cached for the current State and builds one on a miss. States other
        /// than 1 and 2 fall back to Page_S0 but are cached under their own key, so State 0 and
        /// State 7 each get a separate Page_S0 instance.
        /// </summary>
        private void SetUIContent()
        {
            if (dic_ui == null)
            {
                dic_ui = new Dictionary<int, UserControl>();
            }
            UserControl tmp_control;
            if (dic_ui.ContainsKey(tmp_home_vm.State))
            {
                tmp_control = dic_ui[tmp_home_vm.State];
            }
            else
            {
                switch (tmp_home_vm.State)
                {
                    case 1:
                        tmp_control = new Page_S1();
                        break;
                    case 2:
                        tmp_control = new Page_S2();
                        break;
                    default:
                        tmp_control = new Page_S0();
                        break;
                }
                dic_ui.Add(tmp_home_vm.State, tmp_control);
            }

            // Clearing first makes the next assignment a real change even when the cached page is
            // already the one shown.
            userControl.Content = null;
            userControl.Content = tmp_control;

        }
    }
}
