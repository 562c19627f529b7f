/*
 * Base user control with a PageIndex dependency property that starts at -1. Each change of the
 * index is forwarded to a virtual hook that derived pages override to react.
 */
using System.Windows.Controls;
using System.Windows;

namespace RenteVan.Mvvm
{
    public class PageControl : UserControl
    {
        public static readonly DependencyProperty PageIndexProperty =
            DependencyProperty.Register("PageIndex", typeof(int), typeof(PageControl),
                new PropertyMetadata(-1, OnPageIndexPropertyChanged));

        public int PageIndex
        {
            get { return (int)GetValue(PageIndexProperty); }
            set { SetValue(PageIndexProperty, value); }
        }

        private static void OnPageIndexPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
            {
                return;
            }

            // The property is registered with PageControl as its owner, so the sender is a
            // PageControl or a derived control.
            var page = sender as PageControl;
            page.OnPageIndexChange();
        }

        protected virtual void OnPageIndexChange() { }
    }
}
