using System.Windows.Controls;

namespace RenteVan.LoginRestrict_
{
    /// <summary>
    /// Rule editor: the user, and the IP ranges, time ranges and PC names of the rule
    /// </summary>
    public partial class RestrictEdit : UserControl
    {
        public RestrictEdit()
        {
            InitializeComponent();
        }
    }
}
