using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// The window of a cloud-account login (the account's servers).
    /// </summary>
    public partial class MultiServerWindow : MainWindowBase
    {
        public MultiServerWindow()
        {
            InitializeComponent();
            this.DataContext = MultiServerMainViewModel.CreateInstance();

            this.Loaded += (d, e) =>
            {
                this.Title = PublicResource.DefaultTitle + " - " + CommonResource.MultiUser.userName;
            };
        }
    }
}
