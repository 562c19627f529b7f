/*
 * Backs the dialog that edits one protection rule's exclusion list. The caller assigns ProWebAnti;
 * in MainViewModel.SelectSubItem this is a copy with the folder wildcard removed. AddItem,
 * AddToList and DeleteItem then add or remove strings in its SubItems. Save only sets DialogResult
 * to true, and the caller reads that result to decide whether to keep the edited copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RenteVan.Mvvm;
using RenteVan.Controls;


namespace RenteVan.Web.AntiTamper.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.galasoft.ch/mvvm
    /// </para>
    /// </summary>
    public class AntiTamperEditViewModel : DialogViewModel
    {
        public AntiTamperEditViewModel()
        {
            DlgTitle = "可修改目录(文件)选择";
            SaveCommand = new RelayCommand<object>(Save);
            AddItemCommand = new RelayCommand<object>(AddItem);
            // Delete is enabled only when a command parameter is supplied.
            DeleteItemCommand = new RelayCommand<object>(DeleteItem, canExecute => canExecute != null);
        }

        #region 属性绑定
        /// <summary>
        /// 防篡改规则
        /// </summary>
        private SubWebAnti proWebAnti;
        /// <summary>
        /// Must be assigned before any command runs, because every command method dereferences it.
        /// </summary>
        public SubWebAnti ProWebAnti
        {
            get { return proWebAnti; }
            set { if (proWebAnti != value) { proWebAnti = value; RaisePropertyChanged("ProWebAnti"); } }
        }
        #endregion

        #region 属性绑定依赖属性
        public RelayCommand<object> AddItemCommand { get; private set; }

        public RelayCommand<object> DeleteItemCommand { get; private set; }
        #endregion

        #region 命令函数
        /// <summary>
        /// 添加规则
        /// </summary>
        /// <param name="para"></param>
        public void AddItem(object para)
        {
            // Ignores anything that is not a list-box event carrying a non-empty selection.
            if (para == null ||
                !(para is JListBoxEventArgs) ||
                (para as JListBoxEventArgs).SelectValue == null ||
                string.IsNullOrEmpty((para as JListBoxEventArgs).SelectValue.ToString()))
            {
                return;
            }

            var value = (para as JListBoxEventArgs).SelectValue.ToString().Trim();
            if (string.IsNullOrEmpty(value))
            { return; }

            // Selecting the protected path itself is not an exclusion, so it is ignored.
            if (value == ProWebAnti.WebAntiPath)
            {
                return;
            }

            value = ProWebAnti.WebAntiPath + @"\" + value;

            value = value.LinuxConvert(Server.newMachineId, true);

            // The duplicate check runs on the converted string, the same form that is stored in
            // SubItems.
            if (ProWebAnti.SubItems.Contains(value))
            { return; }

            ProWebAnti.SubItems.Add(value);
        }

        public void AddToList(object para)
        {
            if (para == null)
            { return; }

            // Accepts only tree nodes of type 1 or 2. Other types, including -1, 0 and 998, are
            // ignored.
            if ((para as TreeItemExt).JType != 1 && (para as TreeItemExt).JType != 2)
            { return; }

            if (ProWebAnti.SubItems.Contains((para as TreeItemExt).Path))
            { return; }
            var value = (para as TreeItemExt).Path;


            if (value == ProWebAnti.WebAntiPath)
            {
                return;
            }

            // Type 1 nodes get the "\*" suffix, the folder marker that MainViewModel also appends
            // to protected folders.
            if ((para as TreeItemExt).JType == 1)
            {
                value += @"\*";
            }

            value = value.LinuxConvert(Server.newMachineId, true);

            if (ProWebAnti.SubItems.Contains(value))
            { return; }
            ProWebAnti.SubItems.Add(value);
        }

        public void DeleteItem(object para)
        {
            var ex = para as JListBoxEventArgs;
            if (ex.SelectValue == null || string.IsNullOrEmpty(ex.SelectValue.ToString()))
            {
                return;
            }
            // Removal matches the exact stored string.
            ProWebAnti.SubItems.Remove(ex.SelectValue.ToString());
        }

        private void Save(object para)
        {
            // Reports success to the DialogHelper.ShowDialog callback, which applies the edited
            // copy only when the result is true.
            DialogResult = true;
        }
        #endregion
    }
}
