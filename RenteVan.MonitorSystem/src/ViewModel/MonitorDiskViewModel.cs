/*
 * Backs the disk alarm view by joining each disk's current state with its alarm config, matched by
 * device_id, into Disk rows in DiskList. WindowLoad fetches both lists and builds the rows on the
 * UI dispatcher. Hovering or selecting a row sets ListViewSelectItem, and the power and
 * Win/SMS/mail commands write that row's DiskAlarm back at once. Threshold edits are not written
 * by a command: a 6-second timer started in the constructor compares each configured row's
 * Threshold against coatThread, the last value it sent, and sends any change. Alarm methods are
 * stored as a bit mask that GetMethodIntByMethod and InitBoolByMethod convert to and from the
 * row's flags.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using JRpc.SystemResourcesAnomalyDetection;
using System.Threading;
using RenteVan.Mvvm;
using System.Collections.ObjectModel;
using System.Windows;
using RenteVan.Controls;
using JRpc;
using System.Timers;
namespace RenteVan.MonitorSystem.ViewModel
{
    public class MonitorDiskViewModel : DialogViewModel
    {
        private Disk ListViewSelectItem { get; set; }
        List<DiskViewDataInfo> _diskInfo;
        public List<DiskViewDataInfo> DiskInfo
        {
            get { return _diskInfo; }
            set { if (_diskInfo != value) { _diskInfo = value; RaisePropertyChanged("DiskInfo"); } }
        }
        ObservableCollection<Disk> diskList;
        public ObservableCollection<Disk> DiskList
        {
            get { return diskList; }
            set { if (diskList != value) { diskList = value; RaisePropertyChanged("DiskList"); } }
        }
        List<DiskAlarmConfig> _diskConfigInfo;
        public List<DiskAlarmConfig> DiskConfigInfo
        {
            get { return _diskConfigInfo; }
            set { if (_diskConfigInfo != value) { _diskConfigInfo = value; RaisePropertyChanged("DiskConfigInfo"); } }
        }
        public bool Win, Mail, Sms;
        public RelayCommand<object> SaveWinCommand { get; private set; }

        public RelayCommand<object> SaveSmsCommand { get; private set; }


        public RelayCommand<object> SaveMailCommand { get; private set; }

        public RelayCommand<object> MouseEnterCommand { get; private set; }

        public RelayCommand<object> SaveStateCommand { get; private set; }


        public RelayCommand<string> SaveAlarmCommand { get; private set; }
        public RelayCommand<object> SelectionCommand { get; private set; }



        /// <summary>
        /// Every disk query and config write in this class goes through srd.
        /// </summary>
        SystemResourcesAnomalyDetection srd = new SystemResourcesAnomalyDetection();
        SystemResourcesAnomalyDetection monitor = new SystemResourcesAnomalyDetection();
        public MonitorDiskViewModel()
        {
            MonitorDiskViewModelEx(null);
        }
        public MonitorDiskViewModel(string machineId)
        {
            MonitorDiskViewModelEx(machineId);
        }
        /// <summary>
        /// OnSetMachine runs first, ahead of the binding below that reads ServerKey.
        /// PowerDateBinding ties this view to PowerState on the shared MonitorSystemViewModel for
        /// the same server.
        /// </summary>
        void MonitorDiskViewModelEx(string machineId)
        {
            OnSetMachine(machineId);
            MouseEnterCommand = new RelayCommand<object>(MouseEnter);
            SaveWinCommand = new RelayCommand<object>(SaveWinConfig);
            SaveMailCommand = new RelayCommand<object>(SaveMailConfig);
            SaveSmsCommand = new RelayCommand<object>(SaveSmsConfig);
            SelectionCommand = new RelayCommand<object>(SelectionChanged);
            SaveStateCommand = new RelayCommand<object>(SaveStateConfig);
            PowerDateBinding = new System.Windows.Data.Binding();
            PowerDateBinding.Source = ViewModelFactory.GetViewModel(typeof(MonitorSystemViewModel), ServerKey);
            PowerDateBinding.Path = new PropertyPath("PowerState");

            // Starts the 6-second timer that sends edited thresholds. It runs from construction
            // on, separately from the save commands, on an empty list until WindowLoad fills one.
            DiskList = new ObservableCollection<Disk>();
            SaveAlarmConfig(null);

        }
        protected override void WindowLoad(object e)
        {
            if (!HasAlreadyGetData)
            {
                // Fresh lists are created here, and the two calls fill them in place before the
                // mapping joins them.
                DiskList = new ObservableCollection<Disk>();
                DiskInfo = new List<DiskViewDataInfo>();

                srd.call_get_cur_disk_state(hids, DiskInfo);
                DiskConfigInfo = new List<DiskAlarmConfig>();
                srd.call_get_disk_conf_info(hids, DiskConfigInfo);

                DiskInfo_DiskConfig_Mapping(DiskInfo, DiskConfigInfo);
            }
            base.WindowLoad(e);
        }

        /// <summary>
        /// Queues the Clear on the dispatcher before any Add. Operations queued at the same
        /// priority run in order, so the old rows go before the new ones appear. For each disk it
        /// copies the threshold of a config with the same device_id into both Threshold and
        /// coatThread, so the timer sees no change and does not resend it. It also decodes the
        /// alarm flags and sets IsConfiged. If several configs match, the last one wins.
        /// </summary>
        public void DiskInfo_DiskConfig_Mapping(List<DiskViewDataInfo> diskInfoLs, List<DiskAlarmConfig> diskConfigLs)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                DiskList.Clear();
            }));

            for (int i = 0; i < diskInfoLs.Count; i++)
            {
                Disk disk = new Disk();
                disk.DiskInfo = diskInfoLs[i];

                for (int j = 0; j < diskConfigLs.Count; j++)
                {
                    if (diskInfoLs[i].device_id == diskConfigLs[j].device_id)
                    {
                        disk.DiskAlarm = diskConfigLs[j];
                        disk.DiskAlarm.device_id = diskInfoLs[i].device_id;
                        disk.Threshold = diskConfigLs[j].threshold;
                        disk.coatThread = disk.Threshold;
                        InitBoolByMethod(disk);
                        disk.IsConfiged = true;
                    }
                }
                // A disk with no matching config gets a blank DiskAlarmConfig carrying its
                // device_id, so the save commands always have a config object to write. IsConfiged
                // is not set here.
                if (disk.DiskAlarm == null)
                {
                    disk.DiskAlarm = new DiskAlarmConfig();
                    disk.DiskAlarm.device_id = diskInfoLs[i].device_id;
                }
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    DiskList.Add(disk);
                }));

            }
        }

        public void MouseEnter(object o)
        {
            // The `as` cast leaves the selection null for anything that is not a Disk, so the save
            // commands act on the row last hovered or selected.
            ListViewSelectItem = (o as Disk);
        }
        /// <summary>
        /// sender is the new power switch value. A row that was never configured gets defaults
        /// first: threshold 90 and Win on. Its mask then includes SHOW (4) plus any SMS or mail
        /// flags already set, for example 6 if SMS is on. Only a successful call sets IsConfiged,
        /// which lets the timer send this row's later threshold edits.
        /// </summary>
        private void SaveStateConfig(object sender)
        {
            if (ListViewSelectItem == null)
                return;
            bool power = (bool)sender;

            DiskAlarmConfig config = ListViewSelectItem.DiskAlarm;
            config.power = power;
            if (!ListViewSelectItem.IsConfiged)
            {
                config.threshold = 90;
                ListViewSelectItem.Threshold = 90;
                ListViewSelectItem.Win = true;
                config.alarm_method = this.GetMethodIntByMethod(ListViewSelectItem);
            }
            if ((bool)srd.call_set_disk_conf_info(hids, config, false))
            {
                ListViewSelectItem.IsConfiged = true;
            }

        }
        private void SaveWinConfig(object sender)
        {

            // Rebuilds the whole mask from the row's Win, Sms and Mail flags rather than toggling
            // a single bit.
            uint alarm_method = this.GetMethodIntByMethod(ListViewSelectItem);

            ListViewSelectItem.DiskAlarm.alarm_method = alarm_method;
            srd.call_set_disk_conf_info(hids, ListViewSelectItem.DiskAlarm, false);
        }

        private void SaveSmsConfig(object sender)
        {
            // The sender value is stored in this view model's Sms field. The mask itself is still
            // computed from the selected row's own flags.
            this.Sms = (bool)sender;
            uint alarm_method = this.GetMethodIntByMethod(ListViewSelectItem);
            ListViewSelectItem.DiskAlarm.alarm_method = alarm_method;
            srd.call_set_disk_conf_info(hids, ListViewSelectItem.DiskAlarm, false);
        }

        private void SaveMailConfig(object sender)
        {
            uint alarm_method = this.GetMethodIntByMethod(ListViewSelectItem);

            ListViewSelectItem.DiskAlarm.alarm_method = alarm_method;
            srd.call_set_disk_conf_info(hids, ListViewSelectItem.DiskAlarm, false);
        }

        System.Timers.Timer timer;
        /// <summary>
        /// The loop visits only rows with IsConfiged set. For example, if Threshold moves from 90
        /// to 85, the next tick writes 85 into DiskAlarm.threshold and sends it. It then sets
        /// coatThread to 85, so later ticks send nothing until the value changes again. coatThread
        /// is updated after the call whatever that call returns.
        /// </summary>
        void SaveAlarmConfig(object para)
        {
            timer = new System.Timers.Timer();
            timer.Interval = 6000;
            timer.Elapsed += (object e, ElapsedEventArgs o) =>
                {
                    for (var i = DiskList.Count - 1; i >= 0; i--)
                    {
                        if (DiskList[i].IsConfiged)
                        {
                            if (DiskList[i].coatThread != DiskList[i].Threshold)
                            {

                                DiskList[i].DiskAlarm.threshold = DiskList[i].Threshold;
                                srd.call_set_disk_conf_info(hids, DiskList[i].DiskAlarm, false);
                            }
                            DiskList[i].coatThread = DiskList[i].Threshold;
                        }
                    }

                };
            timer.Start();

        }
        #region 得到配置值
        /// <summary>
        /// ORs in the bit for each enabled flag. Win with Mail gives 4 | 1 = 5, and all three give
        /// 7.
        /// </summary>
        uint GetMethodIntByMethod(Disk disk)
        {
            uint alarm_method = 0;

            if (disk.Win)
            {
                alarm_method = alarm_method | (uint)AlarmMethod.SHOW;
            }
            if (disk.Sms)
            {
                alarm_method = alarm_method | (uint)AlarmMethod.SMS;
            }

            if (disk.Mail)
            {
                alarm_method = alarm_method | (uint)AlarmMethod.MAIL;
            }
            return alarm_method;
        }
        /// <summary>
        /// The inverse of GetMethodIntByMethod, using the same bit values as AlarmMethod: 1 mail, 2
        /// SMS, 4 window. A mask of 5 sets Win and Mail and clears Sms.
        /// </summary>
        void InitBoolByMethod(Disk disk)
        {
            if (((long.Parse(disk.DiskAlarm.alarm_method.ToString()) & 2) != 0))
            {
                disk.Sms = true;
            }
            else
            {
                disk.Sms = false;
            }
            if (((long.Parse(disk.DiskAlarm.alarm_method.ToString()) & 4) != 0))
            {
                disk.Win = true;
            }
            else
            {
                disk.Win = false;
            }
            if (((long.Parse(disk.DiskAlarm.alarm_method.ToString()) & 1) != 0))
            {
                disk.Mail = true;
            }
            else
            {
                disk.Mail = false;
            }

        }
        #endregion



        private void SelectionChanged(object param)
        {
            // A null or non-Disk parameter clears the selection, so later saves have no row to act
            // on.
            if (param == null || !(param is Disk))
            {
                this.ListViewSelectItem = null;
                return;
            }

            this.ListViewSelectItem = param as Disk;
        }
        protected override void Dispose(bool disposing)
        {
            // Stops and releases the threshold timer, then nulls the field so a repeated Dispose
            // skips this block.
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Stop();
                timer.Close();
                timer.Dispose();
                timer = null;
            }
            base.Dispose(disposing);
        }
    }
    /// <summary>
    /// Each value is a separate bit, so any combination fits in one alarm_method mask.
    /// </summary>
    enum AlarmMethod
    {
        MAIL = 0X00000001,
        SHOW = 0X00000004,
        SMS = 0X00000002

    }


}
