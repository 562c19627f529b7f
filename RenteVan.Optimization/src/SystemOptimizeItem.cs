/*
 * Describes one optimization entry as a tree node. The inherited base supplies the Key and the
 * change notification, and this type adds an operation code, a category, a description, an enabled
 * state and child entries. Each setter raises a notification only when the value actually differs.
 */
using System;
using RenteVan.Controls;
using System.Collections.ObjectModel;

namespace RenteVan.Optimization
{
    /// <summary>
    /// 优化项
    /// </summary>
    public class SystemOptimizeItem : TreeItemExt
    {
        private UInt32 _optimize_operate;
        public UInt32 optimize_operate
        {
            get { return _optimize_operate; }
            set { if (_optimize_operate != value) { _optimize_operate = value; this.OnPropertyChanged("optimize_operate"); } }
        }

        /// <summary>
        /// The category decides which of the three ignore calls IgnoreSettingVM puts the item into.
        /// </summary>
        private SystemOptimizeType sysType;
        public SystemOptimizeType SysType
        {
            get { return sysType; }
            set { if (sysType != value) { sysType = value; this.OnPropertyChanged("SysType"); } }
        }
        
        private string desc;
        public string Desc
        {
            get { return desc; }
            set { if (desc != value) { desc = value; this.OnPropertyChanged("Desc"); } }
        }

        private int state;
        /// <summary>
        /// 0表示禁用 1表示启用 <br/>
        /// 优化时设置为1 恢复时设置为0”
        /// </summary>
        public int State
        {
            get { return state; }
            set { if (state != value) { state = value; this.OnPropertyChanged("State"); } }
        }

        /// <summary>
        /// Children use the same type, so entries can nest to any depth. The value is null until a
        /// collection is assigned.
        /// </summary>
        private ObservableCollection<SystemOptimizeItem> subItems;
        public ObservableCollection<SystemOptimizeItem> SubItems
        {
            get { return subItems; }
            set { if (subItems != value) { subItems = value; this.OnPropertyChanged("SubItems"); } }
        }
    }

    /// <summary>
    /// 优化类型
    /// </summary>
    public enum SystemOptimizeType
    {
        /// <summary>
        /// 优化操作
        /// </summary>
        SystemOptimize_Option,
        /// <summary>
        /// 优化服务
        /// </summary>
        SystemOptimize_Service,
        /// <summary>
        /// 优化注册表
        /// </summary>
        SystemOptimize_Register
    }
}
