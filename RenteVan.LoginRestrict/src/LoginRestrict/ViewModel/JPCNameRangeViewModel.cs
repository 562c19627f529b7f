/*
 * Holds one computer name for a dialog. The save command is enabled once the name is non-empty,
 * and Save sets DialogResult only when the name is more than whitespace.
 */
using System;

using RenteVan.Mvvm;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace RenteVan.LoginRestrict.ViewModel
{
    /// <summary>
    /// 主机名限制对应的ViewModel
    /// </summary>
    public class JPCNameRangeViewModel :DialogViewModel
    {
        #region PCName

        string pcName;
        public string PCName
        {
            get { return pcName; }
            set
            {
                if (pcName != value)
                {
                    pcName = value;
                    RaisePropertyChanged("PCName");
                }
            }
        }

        #endregion


        public JPCNameRangeViewModel()
        {
            // The name starts as empty rather than null, so the command check sees an empty name
            // and keeps saving disabled.
            pcName = string.Empty;
            DlgTitle = "设置计算机名";
            SaveCommand = new RelayCommand<object>(Save, v => { return !string.IsNullOrEmpty(PCName); });
        }

        /// <summary>
        /// 保存结果值
        /// </summary>
        private void Save(object para)
        {
            // The command check lets "   " through, and trimming here rejects it. The stored name
            // itself is never trimmed.
            if (string.IsNullOrEmpty(PCName.Trim()))
            {
                MessageBox.Show("计算机名不能为空。");
                return;
            }

            DialogResult = true;
        }
    }
}
