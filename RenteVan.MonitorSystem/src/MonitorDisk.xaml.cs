/*
 * Code-behind for the disk usage view: it takes its data context from the shared view-model
 * factory and stops the disk list's selection changes from travelling further up the element tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using RenteVan.MonitorSystem.ViewModel;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem
{
    /// <summary>
    /// 磁盘占有率界面类
    /// 类MonitorDisk的作用：磁盘占有率-界面
    /// </summary>
    public partial class MonitorDisk
    {
        /// <summary>
        /// 初始化<see cref="MonitorDisk"/>类的新实例。(无参构造函数)
        /// 类MonitorDisk的作用：磁盘占有率界面类的构造函数
        /// </summary>
        public MonitorDisk()
        {
            InitializeComponent();
            this.DataContext = ViewModelFactory.GetViewModel(typeof(MonitorDiskViewModel));
            
            diskInfo.SelectionChanged += (ws, we) =>
                {
                    // SelectionChanged is a bubbling routed event, so marking it handled keeps
                    // handlers on ancestor elements from seeing it.
                    we.Handled = true;
                };
        }
    }
}
