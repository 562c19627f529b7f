/*
 * Code-behind for a WPF user control whose behaviour comes from a MainViewModel taken from
 * ViewModelFactory. The constructor sets the view model's ShowMask, makes it the DataContext and
 * defers the rest of the wiring to Loaded. On the first load it hides btnReset when
 * PublicResource.SystemVer is "1". It routes the add and remove events of four list boxes to the
 * view model's commands and ties four popups to their expanders. Double clicks on a selected grid
 * row and list edits reach the view model only through its commands, and list edits first collapse
 * every expander.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RenteVan.Web.Security.ViewModel;
using RenteVan.Mvvm;
using RenteVan.Controls;

namespace RenteVan.Web.Security
{
    public partial class SecurityUI : UserControl
    {
        /// <summary>
        /// Loaded can fire again when the control re-enters the visual tree, so this flag keeps the
        /// handlers from being subscribed more than once.
        /// </summary>
        private bool isInit = false;

        MainViewModel tmp_vm;
        public SecurityUI()
        {
            // The as cast leaves tmp_vm null if the factory returns anything other than a
            // MainViewModel, and ShowMask is then not set.
            tmp_vm = ViewModelFactory.GetViewModel(typeof(MainViewModel)) as MainViewModel;
            if (tmp_vm != null)
            {
                tmp_vm.ShowMask = true;
            }
            InitializeComponent();
            this.DataContext = tmp_vm;
            this.Loaded += new RoutedEventHandler(SecurityUI_Loaded);            
        }

        void SecurityUI_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInit)
                return;
            isInit = true;

            if (PublicResource.SystemVer == "1")
            {
                btnReset.Visibility = Visibility.Collapsed;
            }

            anti_method_filter_on_ext.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            anti_method_filter_on_ext.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);

            rule_dis_down_ext.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            rule_dis_down_ext.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);

            active_defense_on_ext.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            active_defense_on_ext.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);

            response_protect_code.AddItem += new EventHandler<JListBoxEventArgs>(jListBox_AddItem);
            response_protect_code.RemoveItem += new EventHandler<JListBoxEventArgs>(jListBox_RemoveItem);


            // Closing a popup collapses its paired expander, and the IsExpanded check skips the
            // assignment when the expander is already collapsed.
            popup.Closed += (object s, EventArgs ea) =>
            {
                if (this.expander.IsExpanded)
                    this.expander.IsExpanded = false;
            };
            popup2.Closed += (object s, EventArgs ea) =>
            {
                if (this.expander2.IsExpanded)
                    this.expander2.IsExpanded = false;
            };
            popup3.Closed += (object s, EventArgs ea) =>
            {
                if (this.expander3.IsExpanded)
                    this.expander3.IsExpanded = false;
            };
            popup5.Closed += (object s, EventArgs ea) =>
            {
                if (this.expander5.IsExpanded)
                    this.expander5.IsExpanded = false;
            };
        }

        private void GridRow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a click with a count of exactly 2 continues, so single and triple clicks return
            // here.
            if (e.ClickCount != 2)
                return;

            // A row must be selected in rulelists, yet the command receives the mouse event args,
            // not the selected item.
            if (rulelists.SelectedItem == null)
                return;

            tmp_vm.ListViewDoubleClickCommand.Execute(e);
        }

        private void jListBox_AddItem(object sender, JListBoxEventArgs e)
        {
            // All four list boxes share this handler, and only e is handed on, not the sender.
            PopupClose();
            tmp_vm.AddItemCommand.Execute(e);
        }

        private void jListBox_RemoveItem(object sender, JListBoxEventArgs e)
        {
            PopupClose();
            tmp_vm.RemoveItemCommand.Execute(e);
        }

        void PopupClose() {
            this.expander.IsExpanded = false;
            this.expander2.IsExpanded = false;
            this.expander3.IsExpanded = false;
            this.expander5.IsExpanded = false;
        }
    }
}
