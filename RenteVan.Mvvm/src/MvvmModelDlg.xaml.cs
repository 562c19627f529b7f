/*
 * Implements a modal dialog window built on BaseWindow. Its Loaded handler sets a fixed light
 * content background, centers the window on its owner or the work area, and plays the
 * "storyboard_show" resource. If the data context is a DialogViewModel, the handler also takes the
 * dialog title from it and listens for its DialogResult. Setting DialogResult stores the value and
 * calls Close. OnClosing cancels that first close, plays "storyboard_close", and closes again when
 * it finishes, handing the stored result to Window.DialogResult on that second pass.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// MvvmModelDlg.xaml 的交互逻辑
    /// </summary>
    public partial class MvvmModelDlg : BaseWindow
    {
        public MvvmModelDlg()
        {
            InitializeComponent();
            DialogKey = PublicResource.GetNewGuid();
            // This handler is added after BaseWindow's, so it runs after InitializeEvent has reset
            // the title and template parts; the view model's title set here is the one that stays.
            this.Loaded += MvvmModelDlg_Loaded;
        }

        void MvvmModelDlg_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInit)
            {
                return;
            }
            isInit = false;

            if (this.BaseTitle != this.Title)
            {
                this.BaseTitle = this.Title;
            }
            this.ContentBackground = new SolidColorBrush(Color.FromRgb(0xfd, 0xfd, 0xfd));

            this.SetLocation();


            Storyboard storyboard_show = (Storyboard)this.Resources["storyboard_show"];
            storyboard_show.Begin();

            //给弹出对话框赋title
            if (this.DataContext != null)
            {
                if (this.DataContext is DialogViewModel)
                {
                    this.Title = (this.DataContext as DialogViewModel).DlgTitle;
                    DialogViewModel vm = this.DataContext as DialogViewModel;
                    // The dialog closes with the result its view model sets.
                    vm.PropertyChanged += (d, v) =>
                    {
                        if (v.PropertyName == "DialogResult")
                            this.Dispatcher.BeginInvoke(new Action(() => { this.DialogResult = vm.DialogResult; }));
                    };
                }
            }
        }

        public new bool? DialogResult
        {
            get
            {
                return base.DialogResultEx;
            }

            set
            {
                // Assigning closes the dialog; the value reaches Window.DialogResult only in
                // OnClosing's second pass.
                base.DialogResultEx = value;
                this.Close();
            }
        }

        private void SetLocation()
        {
            double lacationTop = 0d;
            double lacationLeft = 0d;
            this.WindowStartupLocation = WindowStartupLocation.Manual;

            // Falls back to centering on the work area when there is no owner, or when the owner
            // is minimized or hidden. Example with an owner at Left 100 and Width 800, and a
            // dialog 400 wide: Left = (800 − 400) / 2 + 100 = 300.
            if (this.Owner == null || this.Owner.WindowState == WindowState.Minimized || this.Owner.Visibility != Visibility.Visible)
            {
                Rect desktopWorkingArea = System.Windows.SystemParameters.WorkArea;
                lacationLeft = (desktopWorkingArea.Width - this.ActualWidth) / 2;
                lacationTop = (System.Windows.SystemParameters.WorkArea.Height - this.ActualHeight) / 2;
            }
            else
            {
                lacationLeft = (this.Owner.Width - this.ActualWidth) / 2 + this.Owner.Left;
                lacationTop = (this.Owner.Height - this.ActualHeight) / 2 + this.Owner.Top;
            }
            this.Top = lacationTop;
            this.Left = lacationLeft;
        }

        /// <summary>
        /// The close button closes only this dialog.
        /// </summary>
        protected override void OnBaseCloseing()
        {
            this.Close();
        }

        public String DialogKey { get; private set; }//每个对话框都有一个唯一的Key值，用于响应对话框消息


        private Boolean isInit = false;
        private Boolean isStoryBoard = false;

        protected override void OnClosing(CancelEventArgs e)
        {
            // Second pass, reached from the storyboard's Completed handler: closing proceeds, and
            // the stored result is copied to Window.DialogResult.
            if (isStoryBoard)
            {
                base.OnClosing(e);
                base.DialogResult = this.DialogResultEx;
                return;
            }

            Storyboard storyboard_close = (Storyboard)this.Resources["storyboard_close"];
            storyboard_close.Completed += (d, v) =>
            {
                isStoryBoard = true;
                this.Close();
            };
            storyboard_close.Begin();

            // The first close is cancelled so the close animation can play; isStoryBoard lets the
            // following Close through.
            e.Cancel = true;
        }

    }
}
