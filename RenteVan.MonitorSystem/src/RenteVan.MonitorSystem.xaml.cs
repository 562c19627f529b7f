using System.Windows.Controls;
using System.Windows;
namespace RenteVan.MonitorSystem
{
    public partial class MonitorSystemUI : UserControl
    {
    }

}
