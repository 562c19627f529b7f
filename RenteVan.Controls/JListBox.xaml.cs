using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml;

namespace RenteVan.Controls
{
    /// <summary>
    /// 可编辑的文本列表：添加、删除（及导入文件）时引发事件，由使用者修改数据源
    /// </summary>
    public partial class JListBox : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(JListBox),
                new FrameworkPropertyMetadata(null, (d, e) => ((JListBox)d).LsBox.ItemsSource = (IEnumerable)e.NewValue));

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// 添加：SelectValue 为输入的文本
        /// </summary>
        public event EventHandler<JListBoxEventArgs> AddItem;

        /// <summary>
        /// 删除：SelectValue 为选中项，SelectedItems 为全部选中项
        /// </summary>
        public event EventHandler<JListBoxEventArgs> RemoveItem;

        private EventHandler<JListBoxEventArgs> selectedFileEvent;
        /// <summary>
        /// 导入：ImportFliesPath 为选中的文件；有订阅时才显示导入按钮
        /// </summary>
        public event EventHandler<JListBoxEventArgs> SelectedFileEvent
        {
            add { selectedFileEvent += value; btnImport.Visibility = Visibility.Visible; }
            remove { selectedFileEvent -= value; btnImport.Visibility = selectedFileEvent == null ? Visibility.Collapsed : Visibility.Visible; }
        }

        public JListBox()
        {
            InitializeComponent();
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            string text = txtInput.Text.Trim();
            if (text.Length == 0 || AddItem == null) { return; }
            AddItem(this, new JListBoxEventArgs { Name = this.Name, SelectValue = text });
            txtInput.Clear();
        }

        private void txtInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) { btnAdd_Click(sender, e); }
        }

        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (LsBox.SelectedItem == null || RemoveItem == null) { return; }
            RemoveItem(this, new JListBoxEventArgs
            {
                Name = this.Name,
                SelectValue = LsBox.SelectedItem,
                SelectedItems = LsBox.SelectedItems.Cast<object>().ToList()
            });
        }

        private void btnImport_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = "文本文件(*.txt)|*.txt|所有文件(*.*)|*.*" };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true || selectedFileEvent == null) { return; }
            selectedFileEvent(this, new JListBoxEventArgs { Name = this.Name, ImportFliesPath = dlg.FileNames });
        }
    }

    public class JListBoxEventArgs : EventArgs
    {
        /// <summary>
        /// 列表控件的名称
        /// </summary>
        public string Name { get; set; }

        public object SelectValue { get; set; }

        public IList SelectedItems { get; set; }

        public string[] ImportFliesPath { get; set; }
    }

    /// <summary>
    /// 列表项的显示文本：XmlNode 取 InnerText
    /// </summary>
    public class JListBoxItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var node = value as XmlNode;
            return node != null ? node.InnerText : (value == null ? "" : value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
