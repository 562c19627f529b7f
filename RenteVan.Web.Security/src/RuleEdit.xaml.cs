/*
 * Code-behind for the rule edit dialog view; it only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace RenteVan.Web.Security
{
    public partial class RuleEdit : UserControl
    {
        public RuleEdit()
        {
            InitializeComponent();
        }
    }
}
