/*
 * Switches the path dialog between a common and an advanced layout. After the control loads,
 * checking either radio button sets the view model's advanced flag. It also gives the whole
 * star-sized space to grid row 1 or row 2 and shrinks the other row to zero pixels.
 */
using System.Windows;
using System.Windows.Controls;
using RenteVan.Web.AntiTamper.ViewModel;

namespace RenteVan.Web.AntiTamper
{
    /// <summary>
    /// AntiProPath.xaml 的交互逻辑
    /// </summary>
    public partial class AntiProPath : UserControl
    {
        public AntiProPath()
        {
            InitializeComponent();
            this.Loaded += AntiProPath_Loaded;
        }

        void AntiProPath_Loaded(object sender, RoutedEventArgs e)
        {
            this.rdoCommon.Checked += (@as, i) =>
            {
                // The type is checked by its name, so any other DataContext, including null,
                // leaves both the flag and the row heights unchanged.
                if (this.DataContext == null || this.DataContext.GetType().Name != "AntiProPathViewModel") { return; }
                (this.DataContext as AntiProPathViewModel).isAdvancedSetting = false;
                LayoutRoot.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                LayoutRoot.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
            };
            this.rdoAdvanced.Checked += (bd, i) =>
            {
                if (this.DataContext == null || this.DataContext.GetType().Name != "AntiProPathViewModel") { return; }
                (this.DataContext as AntiProPathViewModel).isAdvancedSetting = true;
                LayoutRoot.RowDefinitions[1].Height = new GridLength(0, GridUnitType.Pixel);
                LayoutRoot.RowDefinitions[2].Height = new GridLength(1, GridUnitType.Star);
            };
        }
    }
}
