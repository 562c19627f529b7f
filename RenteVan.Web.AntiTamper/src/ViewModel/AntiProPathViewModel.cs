/*
 * Backs the dialog that picks a protected directory or file. In common mode the path is the tree
 * item reported through SelectItemChangedCommand, and in advanced mode it is the typed SelectPath.
 * Exception paths are gathered in ExcepPath through the add and remove commands, and the
 * allow-create and allow-delete flags both start true. Save checks the path for the mode the view
 * set through isAdvancedSetting, and it sets DialogResult to true only when that path is present.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using RenteVan.Controls;
using RenteVan.Mvvm;
using MessageBox = RenteVan.Mvvm.MessageBox;

namespace RenteVan.Web.AntiTamper.ViewModel
{
    internal class AntiProPathViewModel : DialogViewModel
    {
        /// <summary>
        /// Set by the view's radio buttons. It chooses which source Save validates: SelectItem when
        /// false and SelectPath when true.
        /// </summary>
        public bool isAdvancedSetting { get; set; }

        private string selectPath;
        /// <summary>
        /// 选择的路径
        /// </summary>
        public string SelectPath
        {
            get { return this.selectPath; }
            set
            {
                if (this.selectPath != value)
                {
                    this.selectPath = value;
                    this.RaisePropertyChanged("SelectPath");
                }
            }
        }

        private bool allowCreate = true;
        /// <summary>
        /// 允许创建
        /// </summary>
        public bool AllowCreate
        {
            get { return this.allowCreate; }
            set
            {
                if (this.allowCreate != value)
                {
                    this.allowCreate = value;
                    this.RaisePropertyChanged("AllowCreate");
                }
            }
        }

        private bool allowDelete = true;
        /// <summary>
        /// 允许删除
        /// </summary>
        public bool AllowDelete
        {
            get { return this.allowDelete; }
            set
            {
                if (this.allowDelete != value)
                {
                    this.allowDelete = value;
                    this.RaisePropertyChanged("AllowDelete");
                }
            }
        }

        //选择的文件目录Item
        public TreeItemExt SelectItem { get; set; }

        private ObservableCollection<string> excepPath;
        /// <summary>
        /// 例外路径
        /// </summary>
        public ObservableCollection<string> ExcepPath
        {
            get { return this.excepPath; }
            set
            {
                if (this.excepPath != value)
                {
                    this.excepPath = value;
                    this.RaisePropertyChanged("ExcepPath");
                }
            }
        }

        /// <summary>
        /// 文件目录选中更改Command
        /// </summary>
        public RelayCommand<object> SelectItemChangedCommand { get; private set; }

        /// <summary>
        /// 增加例外路径Command
        /// </summary>
        public RelayCommand<object> AddItemCommand { get; private set; }

        /// <summary>
        /// 删除例外路径Command
        /// </summary>
        public RelayCommand<object> RemoveItemCommand { get; private set; }

        public AntiProPathViewModel()
        {
            this.DlgTitle = "受保护目录(文件)选择";
            this.ExcepPath = new ObservableCollection<string>();

            this.SelectItemChangedCommand = new RelayCommand<object>(SelectItemChanged);
            this.AddItemCommand = new RelayCommand<object>(AddItem);
            this.RemoveItemCommand = new RelayCommand<object>(RemoveItem);
            this.SaveCommand = new RelayCommand<object>(Save);
        }

        private void SelectItemChanged(object para)
        {
            if (para == null) { return; }
            // The command parameter must be the tree's selection-changed arguments; anything else
            // leaves SelectItem as it was.
            var selectArgs = para as RoutedPropertyChangedEventArgs<object>;
            if (selectArgs == null) { return; }
            this.SelectItem = selectArgs.NewValue as TreeItemExt;
        }

        private void AddItem(object para)
        {
            var args = para as JListBoxEventArgs;
            // The entered value is trimmed before it is compared and stored, so " C:\x " becomes
            // "C:\x".
            string path = args.SelectValue.ToString().Trim();
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            // The comparison with SelectPath is exact and case-sensitive, so only an identical
            // string is refused.
            if (path == this.SelectPath)
            {
                MessageBox.Show("例外路径不能与受保护路径相同。");
                return;
            }
            // Duplicates are skipped without a message, so each exception path is kept once.
            if (!this.ExcepPath.ToList().Contains(path))
                this.ExcepPath.Add(path);
        }

        private void RemoveItem(object para)
        {
            var args = para as JListBoxEventArgs;
            // An empty selected value removes nothing.
            if (string.IsNullOrEmpty(args.SelectValue.ToString())) { return; }
            if (this.ExcepPath.ToList().Contains(args.SelectValue.ToString().Trim()))
            this.ExcepPath.Remove(args.SelectValue.ToString());
        }

        private void Save(object para)
        {
            // Only the check for the active mode runs; the two ifs cover both values of
            // isAdvancedSetting.
            if (!isAdvancedSetting)
            {
                // A tree item whose JType is 998 is refused exactly like no selection.
                if (SelectItem == null || SelectItem.JType == 998) { MessageBox.Show("受保护路径不能为空。"); return; }
            }
            if (isAdvancedSetting)
            {
                // A path made only of spaces counts as empty.
                if (SelectPath == null || string.IsNullOrEmpty(SelectPath.Trim())) { MessageBox.Show("受保护路径不能为空。"); return; }
            }
            // Reaching this line means the path check passed; the exception paths and the allow
            // flags are not validated before the dialog result is set.
            this.DialogResult = true;
        }
    }
}
