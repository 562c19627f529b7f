using System.Windows.Controls;

namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// Time range control
    /// </summary>
    public partial class JTimeRange : UserControl
    {
        public JTimeRange()
        {
            InitializeComponent();
        }
    }
}
