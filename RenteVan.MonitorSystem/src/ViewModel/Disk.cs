/*
 * Row object for the disk usage table. It pairs a disk's view data and alarm config with a
 * threshold, three alarm-channel flags (pop-up window, SMS, mail) and a configured flag. The
 * threshold and flag setters raise PropertyChanged only when the value really changes, so bound
 * cells refresh on edits. DiskInfo and DiskAlarm are plain holders that raise nothing, so
 * replacing either object does not update bindings.
 */
using GalaSoft.MvvmLight.Command;
using JRpc.SystemResourcesAnomalyDetection;
using System.ComponentModel;
using RenteVan.Mvvm;
namespace RenteVan.MonitorSystem.ViewModel
{
    /// <summary>
    /// 类Disk的作用：磁盘占有率表对象
    /// 包括：1.报警相关的信息
    /// 2.磁盘名称相关的信息
    /// </summary>
    public class Disk : INotifyPropertyChanged
    {        
        #region Fields
        /// <summary>
        /// Stored and returned as given, with no change notification.
        /// </summary>
        private DiskViewDataInfo diskInfo;
        private DiskAlarmConfig diskAlarm;
        //磁盘阈值
        private uint threshold;
        //Windows弹窗
        private bool win;
        //短信
        private bool sms;
        //邮件
        private bool mail;

        /// <summary>
        /// Backs IsConfiged, which raises a notification like the alarm flags.
        /// </summary>
        private bool isConfiged;

        public uint coatThread;
        #endregion

        #region Proerties
        /// <summary>
        /// 获取或设置DiskInfo属性值
        /// </summary>
        public DiskViewDataInfo DiskInfo { get { return this.diskInfo; } set { this.diskInfo = value; } }

        //类型DiskAlarmConfig的作用：报警相关的信息，包括报警内容中的时间
        public DiskAlarmConfig DiskAlarm { get { return this.diskAlarm; } set { this.diskAlarm = value; } }

        //磁盘阈值
        public uint Threshold
        {
            get
            {
                return this.threshold;
            }
            set
            {
                // Equal values are ignored, so assigning the same threshold raises no event and
                // causes no redundant refresh.
                if (this.threshold != value)
                {
                    this.threshold = value;
                    // The name string must match the property name exactly, or bindings on
                    // Threshold are not refreshed.
                    this.OnPropertyChanged("Threshold");
                }
            }
        }

        //Windows弹窗
        public bool Win
        {
            get
            {
                return win;
            }
            set
            {
                if (win != value)
                {
                    win = value;
                    this.OnPropertyChanged("Win");
                }
            }
        }

        //短信
        public bool Sms
        {
            get
            {
                return sms;
            }
            set
            {
                if (sms != value)
                {
                    sms = value;
                    this.OnPropertyChanged("Sms");
                }
            }
        }

        //邮件
        public bool Mail
        {
            get
            {
                return mail;
            }
            set
            {
                if (mail != value)
                {
                    mail = value;
                    this.OnPropertyChanged("Mail");
                }
            }
        }
        
        /// <summary>
        /// Same change-only pattern as the other flags, written on one line.
        /// </summary>
        public bool IsConfiged { get { return isConfiged; } set { if (isConfiged != value) { isConfiged = value; OnPropertyChanged("IsConfiged"); } } }
        #endregion

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public so callers can raise a notification for any name; with no subscribers the call
        /// does nothing.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
