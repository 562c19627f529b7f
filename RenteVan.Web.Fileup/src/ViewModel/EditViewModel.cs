/*
 * Backs the rule edit dialog. A tree selection sets the rule path and loads any extensions already
 * stored for it; typed extensions are then added or removed, and Save closes the dialog with a
 * true result. BaseRules holds the existing rules, so the save check can refuse a path already
 * present. Each list change replaces item.filt_ext with a new array, so the binding is notified.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Shapes;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Controls;
using RenteVan.Web.Fileup.Model;
namespace RenteVan.Web.Fileup.ViewModel
{
    public class EditViewModel : DialogViewModel
    {
        /// <summary>
        /// Empty by default and filled only by the add flow, so when an existing rule is edited its
        /// own path does not block saving.
        /// </summary>
        private List<WebAntiFileUpInfo_UI> baseRules = new List<WebAntiFileUpInfo_UI>();

        public List<WebAntiFileUpInfo_UI> BaseRules
        {
            get { return baseRules; }
            set
            {
                if (baseRules != value)
                {
                    baseRules = value;
                    RaisePropertyChanged(() => BaseRules);
                }
            }
        }

        private WebAntiFileUpInfo_UI _item = new WebAntiFileUpInfo_UI();
        public WebAntiFileUpInfo_UI item
        {
            get { return _item; }
            set
            {
                if (_item != value)
                {
                    _item = value;
                    RaisePropertyChanged(()=>item);
                }
            }
        }

        /// <summary>
        /// Visible for adding; MainViewModel collapses it when editing an existing rule.
        /// </summary>
        private Visibility showUpdt = Visibility.Visible;

        public Visibility ShowUpdt
        {
            get { return showUpdt; }
            set
            {
                if (showUpdt != value)
                {
                    showUpdt = value;
                    RaisePropertyChanged("ShowUpdt");
                }
            }
        }

        public RelayCommand<object> MaskCommand
        {
            get;
            private set;
        }
        public RelayCommand<object> SelectedItemChangedCommand { get; private set; }
        public RelayCommand<object> AddItemCommand { get; private set; }
        public RelayCommand<object> RemoveItemCommand { get; private set; }
        
        public EditViewModel()
        {
            DlgTitle = "设置规则";
            SaveCommand = new RelayCommand<object>(Save, (canExecute) =>
            {
                // Save is enabled only with a path, at least one extension, and a path that does
                // not exactly match (case-sensitively) any rule in BaseRules.
                if (string.IsNullOrEmpty(item.path)  || item.filt_ext == null || item.filt_ext.Length == 0)
                {
                    return false;
                }
                if (BaseRules != null && BaseRules.Where(A => A.path == item.path).FirstOrDefault() != null)
                {
                    return false;
                }
                return true;
            });
            AddItemCommand = new RelayCommand<object>(AddItem);
            RemoveItemCommand = new RelayCommand<object>(RemoveItem);
            SelectedItemChangedCommand = new RelayCommand<object>(SelectItemChanged);
            MaskCommand = new RelayCommand<object>(execute =>
            {
                // The parameter's text must parse as a boolean, such as "True" or "False"; other
                // text makes Convert.ToBoolean throw FormatException.
                ShowMask = Convert.ToBoolean(execute.ToString());
            });
        }

        private void SelectItemChanged(object para)
        {
            var args = para as RoutedPropertyChangedEventArgs<object>;
            var site = args.NewValue as TreeItemExt;
            item.path = CommonResource.LinuxConvert(site.Path, "");
            // The stored rule is looked up by the tree node's Key, not by the normalized path;
            // with no match the extension list is cleared.
            var objModel = BaseRules.Where(A => A.path == site.Key).FirstOrDefault();
              item.filt_ext = objModel == null ? new List<string>().ToArray() : objModel.filt_ext;
        }

        private void AddItem(object para)
        {
            var obj = (para as JListBoxEventArgs).SelectValue;
            if (obj != null && !string.IsNullOrEmpty(obj.ToString()))
            {
                // Splits on ASCII or full-width commas, strips spaces and keeps only extensions
                // not already listed. For example, "jsp, php，asp" with existing {"asp"} gives
                // {"jsp","php"}.
                var lstAdd = obj.ToString().Split(new string[] { ",", "，" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(A => A.Replace(" ", "")).Where(A => !item.filt_ext.Contains(A)).Select(A=>A).ToList();
                if (lstAdd != null && lstAdd.Count > 0)
                {
                    // Existing entries stay first, so the example ends as {"asp","jsp","php"}.
                    lstAdd.InsertRange(0, item.filt_ext.ToList());
                    item.filt_ext = lstAdd.ToArray();
                }
            }
        }
        private void RemoveItem(object para)
        {
            var obj = (para as JListBoxEventArgs).SelectValue;
            if (obj != null)
            {
                var lstRemove = item.filt_ext.ToList();
                // Removes only the first matching entry; an absent value leaves the contents
                // unchanged.
                lstRemove.Remove(obj.ToString());
                item.filt_ext = lstRemove.ToArray();
            }
        }

        private void Save(object para)
        {
            // Repeats the path and extension checks because Execute can run without CanExecute
            // being consulted; the duplicate-path check is not repeated.
            if (string.IsNullOrEmpty(item.path) || item.filt_ext == null || item.filt_ext.Length == 0)
            {
                return;
            }
            DialogResult = true;
        }


        public override void Cleanup()
        {
            base.Cleanup();
        }
    }
}
