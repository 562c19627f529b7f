/*
 * Handler signature for the static power-changed event that BaseHoneycomb raises.
 */
namespace RenteVan.Mvvm
{
    public delegate void PowerChangedEventHandel(object sender, PowerChangedEventArgs e);
}
