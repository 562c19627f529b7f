/*
 * Plain settings for one hotkey: an ID, which of Shift, Ctrl and Alt are required, and the main
 * key.
 */
using System.Windows.Input;

namespace RenteVan.Mvvm
{
    public class HotKeyConfig
    {
        public string ID { get; set; }
        public bool IsShiftKey { get; set; }
        public bool IsCtrlKey { get; set; }
        public bool IsAltKey { get; set; }
        public Key PrimaryKey { get; set; }
    }
}
