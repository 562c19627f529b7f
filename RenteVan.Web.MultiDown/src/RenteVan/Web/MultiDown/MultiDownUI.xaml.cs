/*
 * Hosts the multi-download settings page: the constructor takes a MainViewModel from
 * ViewModelFactory as the DataContext, routes the extension list's add and remove events to it,
 * and saves the document whenever the control is unloaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using RenteVan.Mvvm;
using RenteVan.Web.MultiDown.ViewModel;
using RenteVan.Controls;
using GalaSoft.MvvmLight.Command;

namespace RenteVan.Web.MultiDown
{
    /// <summary>
    /// MultiDownUI.xaml 的交互逻辑
    /// </summary>
    public partial class MultiDownUI : UserControl
    {
        public MultiDownUI()
        {
            InitializeComponent();
            var vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            this.DataContext = vm;

            // Saving on unload keeps edits made through bindings even when no list change
            // triggered a save.
            this.Unloaded += (e, k) =>
            {
                vm.SaveCommand.Execute(null);
            };


            this.rule_multi_down_ext_list.AddItem += ((MainViewModel)this.DataContext).JListBoxAddItem;
            this.rule_multi_down_ext_list.RemoveItem += ((MainViewModel)this.DataContext).JListBoxRemoveItem;
        }
    }
}
