/*
 * Code-behind for a user control whose scroll viewer keeps itself pinned to the bottom.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.Optimization
{
    /// <summary>
    /// Page_S1.xaml 的交互逻辑
    /// </summary>
    public partial class Page_S1 : UserControl
    {
        public Page_S1()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Page_S1_Loaded);
        }

        /// <summary>
        /// The handler is attached once the control has loaded. Every scroll change, including
        /// growth of the content, calls ScrollToEnd, so the view returns to the last line even
        /// after the user scrolls up.
        /// </summary>
        void Page_S1_Loaded(object sender, RoutedEventArgs e)
        {
            this.scrollViewer1.ScrollChanged += new ScrollChangedEventHandler((ws, we) =>
            {
                this.scrollViewer1.ScrollToEnd();
            });
        }
              
    }
}
