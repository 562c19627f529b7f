using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;

namespace RenteVan.HomePage.ViewModel
{
    /// <summary>
    /// Confirms the fix of the trojan-link findings: each item can be unchecked before it is sent.
    /// </summary>
    public class FixedWebTrojanVM : RenteVan.Mvvm.DialogViewModel
    {
        public List<ScanItem> Items { get; private set; }

        public RelayCommand<object> SubmitCommand { private set; get; }

        public FixedWebTrojanVM(List<ScanItem> items)
        {
            Items = items;
            this.DlgTitle = "修复可疑外链";
            SubmitCommand = new RelayCommand<object>((para) =>
            {
                this.DialogResult = true;
            });
        }
    }
}
