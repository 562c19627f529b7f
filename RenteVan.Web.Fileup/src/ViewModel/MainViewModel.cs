/*
 * Drives the rule list screen for one machine. WindowLoad queries the zone switch and all rules
 * once; adding, editing and deleting rules and toggling the switch then each go through an
 * asynchronous service call. Every call uses a fresh AsveSecModelControl, shows the mask and
 * subscribes to its completion event. The local list changes on the dispatcher only when that
 * event reports success. hids and SystemProtectID select the machine and zone for every call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Web.Fileup.Model;

using AsveSecModelControl = JRpc.AsveSecModelControl;

namespace RenteVan.Web.Fileup.ViewModel
{
    public class MainViewModel : DialogViewModel
    {
        /// <summary>
        /// These strings must match the property names they notify for; the first also serves as
        /// the switch binding path.
        /// </summary>
        private const string AntiFileupProtectPowerPropertyName = "AntiFileupProtectPower";
        private const string AntiFileupInfoPropertyName = "AntiFileupInfo";

        #region Properties
        private bool _antiFileupProtectPower = default(bool);
        public bool AntiFileupProtectPower
        {
            get { return _antiFileupProtectPower; }
            set
            {
                if (_antiFileupProtectPower == value)
                    return;

                _antiFileupProtectPower = value;
                RaisePropertyChanged(AntiFileupProtectPowerPropertyName);
            }
        }


        /// <summary>
        /// Stays null until WindowLoad creates and fills it.
        /// </summary>
        private ObservableCollection<WebAntiFileUpInfo_UI> _antiFileupInfo = default(ObservableCollection<WebAntiFileUpInfo_UI>);
        public ObservableCollection<WebAntiFileUpInfo_UI> AntiFileupInfo
        {
            get { return _antiFileupInfo; }
            set
            {
                if (_antiFileupInfo == value)
                    return;

                _antiFileupInfo = value;
                RaisePropertyChanged(AntiFileupInfoPropertyName);
            }
        }

        /// <summary>
        /// Decides whether Edit and Delete can execute.
        /// </summary>
        private WebAntiFileUpInfo_UI selectItem = null;

        public WebAntiFileUpInfo_UI SelectItem
        {
            get { return selectItem; }
            set
            {
                if (selectItem != value)
                {
                    selectItem = value;
                    RaisePropertyChanged(() => SelectItem);
                }
            }
        }

        public RelayCommand AddCommand { get; private set; }
        public RelayCommand<object> DeleteCommand { get; private set; }
        public RelayCommand<object> EditCommand { get; private set; }
        public RelayCommand<object> ListViewDoubleClickCommand { get; private set; }
        public RelayCommand<object> SelectionCommand { get; private set; }
        #endregion
        public MainViewModel()
        {
            MainViewModelEx(null);
        }

        public MainViewModel(string machineId) 
        {
            MainViewModelEx(machineId);
        }

        /// <summary>
        /// Shared by both constructors; the parameterless one passes a null machine id.
        /// </summary>
        private void MainViewModelEx(string machineId)
        {
            OnSetMachine(machineId);
            // Zone id used both to query and to set the protection switch.
            SystemProtectID = 3;

            AddCommand = new RelayCommand(AddItem);
            EditCommand = new RelayCommand<object>(execut =>
            {
                if (SelectItem == null)
                    return;
                edit_impl();
            }, canExecute => SelectItem != null);

            DeleteCommand = new RelayCommand<object>(RemoveItem, canExecute => SelectItem != null);
            this.SelectionCommand = new RelayCommand<object>(new Action<object>(this.SelectionChanged));
            this.ListViewDoubleClickCommand = new RelayCommand<object>(new Action<object>(this.ListViewDoubleClick));
            SaveCommand = new RelayCommand<object>(new Action<object>(this.Set));
            // Binds to this view model's AntiFileupProtectPower property through the name
            // constant.
            this.PowerDateBinding = new Binding();
            this.PowerDateBinding.Source = this;
            this.PowerDateBinding.Path = new PropertyPath(AntiFileupProtectPowerPropertyName, new object[0]);
        }

        protected override void WindowLoad(Object e)
        {
            // Once data has been fetched, later loads skip the service queries and only finish the
            // base load.
            if (HasAlreadyGetData)
            {
                ShowMask = false;
                base.WindowLoad(e);
                return;
            }
            ShowMask = true;

            bool self_status = false;
            AsveSecModelControl.AsveSecModelControl ap = new AsveSecModelControl.AsveSecModelControl();

            // Both queries fill local results: the switch state arrives through the ref argument
            // and the rules go into lstTmp.
            ap.call_query_zone_enable(hids, SystemProtectID, ref self_status, false, null);
            this.AntiFileupInfo = new System.Collections.ObjectModel.ObservableCollection<WebAntiFileUpInfo_UI>();
            System.Collections.Generic.List<AsveSecModelControl.WebAntiFileUpInfo> lstTmp = new System.Collections.Generic.List<AsveSecModelControl.WebAntiFileUpInfo>();
            ap.call_query_all_anti_fileup_info(this.hids, lstTmp, true, null);
            // The results are applied in a queued dispatcher action, so the mask may be hidden
            // before the list appears.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                AntiFileupProtectPower = self_status;
                if (lstTmp != null && lstTmp.Count > 0)
                    lstTmp.ForEach(A =>
                    {
                        this.AntiFileupInfo.Add(Model.PubliResource.Convert(A));
                    });
            }), new object[0]);
            ShowMask = false;

            base.WindowLoad(e);
        }

        private void AddItem()
        {
            WebAntiFileUpInfo_UI item = new WebAntiFileUpInfo_UI();
            EditViewModel dialogVm = new EditViewModel();

            // Gives the dialog a snapshot of the current rules for its duplicate-path check.
            dialogVm.BaseRules = AntiFileupInfo.ToList() as List<WebAntiFileUpInfo_UI>;
            dialogVm.item = item;

            DialogHelper.ShowDialog(dialogVm, new FileUpEdit(), (dialogResult) =>
             {
                 if (dialogResult.HasValue && dialogResult.Value)
                 {
                     if (item.path.LastIndexOf('\\') == item.path.Length - 1)
                     {
                         item.path = item.path.Substring(0, item.path.Length - 1);
                     }

                     // Convert also normalizes item.path in place, so the item added later shows
                     // the path as it was sent.
                     AsveSecModelControl.WebAntiFileUpInfo tmp = Model.PubliResource.Convert(item);
                     if (tmp == null)
                         return;
                     ShowMask = true;
                     AsveSecModelControl.AsveSecModelControl ap = new AsveSecModelControl.AsveSecModelControl();
                     // The handler is attached to this fresh instance; the item is added only if
                     // the completion flag reports success, and only on the UI thread.
                     ap.set_anti_fileup_rule_end += (ec, user_param) =>
                     {
                         this.Dispatcher.BeginInvoke(new Action(() =>
                             {
                                 ShowMask = false;
                                 if (ec)
                                     AntiFileupInfo.Add(item);
                             }), new object[0]);
                     };
                     ap.call_set_anti_fileup_rule_async(hids, tmp, null);
                 }
             });
        }

        private void RemoveItem(object para)
        {
            if (SelectItem == null) return;

            // Any answer other than OK cancels the delete.
            MessageBoxResult dialogResult = RenteVan.Mvvm.MessageBox.Show(PublicResource.GetBaseWindow(ViewSource), "是否确定要删除该数据？", MessageBoxButton.OKCancel, "", "");
            if (dialogResult != MessageBoxResult.OK) return;


            ShowMask = true;
            AsveSecModelControl.AsveSecModelControl ap = new AsveSecModelControl.AsveSecModelControl();
            ap.del_anti_fileup_rule_end += (ec, user_parame) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ShowMask = false;
                        if (ec)
                        {
                            // On success the selected row is removed and the selection cleared,
                            // which disables Edit and Delete again.
                            AntiFileupInfo.Remove(SelectItem);
                            SelectItem = null;
                        }
                    }), new object[0]);
            };
            // The service identifies the rule to delete by its path alone.
            ap.call_del_anti_fileup_rule_async(hids, SelectItem.path, null);

        }


        private void SelectionChanged(object para)
        {
            // A null parameter clears the selection; any other value must be a
            // WebAntiFileUpInfo_UI, or the cast throws.
            if (para == null)
            {
                SelectItem = null;
                return;
            }
            SelectItem = (Model.WebAntiFileUpInfo_UI)para;
        }

        private void ListViewDoubleClick(object para)
        {
            edit_impl();
        }

        private void edit_impl()
        {
            if (SelectItem == null)
                return;
            // The dialog edits a clone, so cancelling leaves the listed rule untouched. BaseRules
            // stays empty, so the rule's own path does not block Save.
            EditViewModel dialogVm = new EditViewModel() { item = SelectItem.GetClone(), ShowUpdt = System.Windows.Visibility.Collapsed };
            FileUpEdit fileUp = new FileUpEdit() { Width = 365 };
            DialogHelper.ShowDialog(dialogVm, fileUp, (dialogResult) =>
            {
                if (dialogResult.HasValue && dialogResult.Value)
                {
                    ShowMask = true;
                    // Conversion also normalizes the clone's path before it is sent.
                    AsveSecModelControl.WebAntiFileUpInfo webFileup = Model.PubliResource.Convert(dialogVm.item);
                    AsveSecModelControl.AsveSecModelControl ap = new AsveSecModelControl.AsveSecModelControl();
                    ap.set_anti_fileup_rule_end += (ec, user_param) =>
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                ShowMask = false;
                                if (ec)
                                    AntiFileupInfo[AntiFileupInfo.IndexOf(SelectItem)] = dialogVm.item;
                            }), new object[0]);
                    };
                    ap.call_set_anti_fileup_rule_async(hids, webFileup, null);
                }
            });
        }

        /// <summary>
        /// Sends the current switch value and flips the property back if the call fails. For
        /// example, when true is sent and the call fails, the property is set to false.
        /// </summary>
        public void Set(object para = null)
        {
            ShowMask = true;
            AsveSecModelControl.AsveSecModelControl ap = new AsveSecModelControl.AsveSecModelControl();
            ap.set_zone_enabled_end += (ec, user_param) =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMask = false;
                    if (!ec)
                        this.AntiFileupProtectPower = (!AntiFileupProtectPower);
                }), new object[0]);
            };
            ap.call_set_zone_enabled_async(hids, SystemProtectID, AntiFileupProtectPower, null);
        }

        protected override void Dispose(bool disposing)
        {
            // Empties and drops the rule collection before the base class disposes.
            if (AntiFileupInfo != null)
            {
                AntiFileupInfo.Clear();
                AntiFileupInfo = null;
            }

            base.Dispose(disposing);
        }
    }
}
