/*
 * Code-behind for the rule edit dialog. Typing into the site name box clears the combo box
 * selection, so a previously picked site does not stay selected while the name is typed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using RenteVan.Controls;


namespace RenteVan.Web.Redirect
{
    public partial class RuleEdit : UserControl
    {
        public RuleEdit()
        {
            InitializeComponent();

            txtSitesName.KeyDown += delegate(object e, KeyEventArgs aa)
            {
                cmbSites.SelectedItem = null;
            };
        }
    }
}
