using System.Windows.Controls;

namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// IP range control
    /// </summary>
    public partial class JIPRange : UserControl
    {
        public JIPRange()
        {
            // Loads this control's markup: the two ends of the range and the buttons.
            InitializeComponent();
        }
    }
}
