/*
 * Implementers expose a load command that takes a parameter, a parameterless power-click command,
 * and a settable WPF binding for shortcuts.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows.Data;

namespace RenteVan.Mvvm
{
	public interface ISupportShortcutSet
	{
		RelayCommand<object> ShortcutsLoadCommand { get; set;}
        RelayCommand ShortcutsPowerClickCommand { get; set;}
        Binding ShortcutsPowerDateBinding { get; set; }
	}
}
