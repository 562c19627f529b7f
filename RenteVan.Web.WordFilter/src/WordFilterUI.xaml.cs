/*
 * Code-behind for the word-filter page. It takes MainViewModel from the view-model factory as its
 * DataContext, wires the custom word list's add, remove and file-import events and the Enter-key
 * searches on the first Loaded only, and saves through the view model's SaveCommand when the page
 * unloads.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace RenteVan.Web.WordFilter
{
    /// <summary>
    /// WordFilterUI.xaml 的交互逻辑
    /// </summary>
    public partial class WordFilterUI : UserControl
    {
        /// <summary>
        /// Loaded can fire again each time the control re-enters the visual tree; this flag keeps
        /// the wiring to the first time.
        /// </summary>
        bool isInit = false;
        public WordFilterUI()
        {
            // Set before InitializeComponent so the XAML bindings resolve against the view model
            // from the start.
            this.DataContext = RenteVan.Mvvm.ViewModelFactory.GetViewModel(typeof(RenteVan.Web.WordFilter.ViewModel.MainViewModel));
            InitializeComponent();
            this.Loaded += WordFilterUI_Loaded;
            // Leaving the page saves, so the switch and GET/POST toggles reach the server.
            this.Unloaded += (s, e) => (this.DataContext as ViewModel.MainViewModel).SaveCommand.Execute(null);
        }

        void WordFilterUI_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (isInit)
            {
                return;
            }
            isInit = true;

            //低版本需要先确定（高版本无影响）
            rule_adv_word_list_ex.LsBox.SelectionMode = SelectionMode.Extended;
            // Each handler is removed before it is added, so a repeated wiring still leaves
            // exactly one subscription.
            rule_adv_word_list_ex.AddItem -= (this.DataContext as ViewModel.MainViewModel).user_custom_list_AddItem;
            rule_adv_word_list_ex.AddItem += (this.DataContext as ViewModel.MainViewModel).user_custom_list_AddItem;
            rule_adv_word_list_ex.RemoveItem -= (this.DataContext as ViewModel.MainViewModel).user_custom_list_RemoveItem;
            rule_adv_word_list_ex.RemoveItem += (this.DataContext as ViewModel.MainViewModel).user_custom_list_RemoveItem;
            rule_adv_word_list_ex.SelectedFileEvent -= (this.DataContext as ViewModel.MainViewModel).ImportWord;
            rule_adv_word_list_ex.SelectedFileEvent += (this.DataContext as ViewModel.MainViewModel).ImportWord;

            watermarkTextBox.KeyDown -= watermarkTextBox_KeyDown;
            watermarkTextBox.KeyDown += watermarkTextBox_KeyDown;

            txtCusWorder.KeyDown -= txtCusWorder_KeyDown;
            txtCusWorder.KeyDown += txtCusWorder_KeyDown;
        }

        /// <summary>
        /// Enter runs the library search directly, without the command's non-empty check, so empty
        /// text reaches SearchLibrary, which clears the results.
        /// </summary>
        void watermarkTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            (this.DataContext as ViewModel.MainViewModel).SearchLibrary((sender as TextBox).Text);
        }

        /// <summary>
        /// Enter with empty text lists every custom word, because SearchLibraryEx treats an empty
        /// term as no filter.
        /// </summary>
        void txtCusWorder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
            {
                return;
            }
            (this.DataContext as ViewModel.MainViewModel).SearchLibraryEx((sender as TextBox).Text);
        }
    }
}
