/*
 * Shows a remote machine's CPU, system name, memory, OS and IP addresses, with one cached instance
 * per machine id in a static list. Building an instance first loads the last values saved in that
 * machine's ys_machine.ini through JsonHelper.Decrypt, then asks the server for fresh values by an
 * asynchronous RPC. The RPC callback updates the properties and writes them back to the same file.
 * Reload repeats the load for a cached instance, or creates one, and Remove drops cached
 * instances.
 */
using GalaSoft.MvvmLight.Messaging;
using JRpc.ServerBaseInfo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 电脑基本信息
    /// </summary>
    public class ComputeInfoViewModel : YSViewModelBase
    {
        /// <summary>
        /// The file name is resolved per machine through PublicResource.GetFullPath, so each
        /// machine has its own saved copy.
        /// </summary>
        private const string tmp_machine_config = "ys_machine.ini";
        public string machineId { get; private set; }

        /// <summary>
        /// Every display field starts as "-" until saved or fresh values arrive.
        /// </summary>
        private string cpu = "-";
        public string CPU
        {
            get { return cpu; }
            set
            {
                if (cpu != value)
                {
                    cpu = value;
                    RaisePropertyChanged("CPU");
                }
            }
        }

        private string systemName = "-";
        public string SystemName
        {
            get { return systemName; }
            set
            {
                if (systemName != value)
                {
                    systemName = value;
                    RaisePropertyChanged("SystemName");
                }
            }
        }

        private string memory = "-";
        public string Memory
        {
            get { return memory; }
            set
            {
                if (memory != value)
                {
                    memory = value;
                    RaisePropertyChanged("Memory");
                }
            }
        }

        private string os = "-";
        public string OS
        {
            get { return os; }
            set
            {
                if (os != value)
                {
                    os = value;
                    RaisePropertyChanged("OS");
                }
            }
        }

        private string ip = "-";
        /// <summary>
        /// 远程机器IP地址集合
        /// </summary>
        public string IP
        {
            get { return ip; }
            set
            {
                if (ip != value)
                {
                    ip = value;
                    RaisePropertyChanged("IP");
                }
            }
        }

        /// <summary>
        /// Created on first CreateInstance and meant to hold one entry per machine id.
        /// </summary>
        private static List<ComputeInfoViewModel> CacheInstance;

        public ComputeInfoViewModel()
        {
        }

        private ComputeInfoViewModel(string machineId)
        {
            // An empty id leaves the instance unloaded, with machineId unset.
            if (string.IsNullOrEmpty(machineId))
                return;
            this.machineId = machineId;
            this.get_system_base_info();
        }

        /// <summary>
        /// 实例化
        /// </summary>
        /// <returns></returns>
        public static ComputeInfoViewModel CreateInstance()
        {
            return ComputeInfoViewModel.CreateInstance(CommonResource.ServerKey);
        }

        /// <summary>
        /// 实例化
        /// </summary>
        /// <returns></returns>
        public static ComputeInfoViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return null;

            if (CacheInstance == null)
                CacheInstance = new List<ComputeInfoViewModel>();

            // A second call with the same id returns the cached object without reloading; only a
            // new instance triggers a load through its constructor.
            ComputeInfoViewModel bs = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();
            if (bs == null)
            {
                bs = new ComputeInfoViewModel(machineId);
                CacheInstance.Add(bs);
            }
            return bs;
        }

        private void get_system_base_info()
        {
            string tmp_path = PublicResource.GetFullPath(machineId, ComputeInfoViewModel.tmp_machine_config);
            string tmp_machine_info = FileOperate.Read(tmp_path);
            // Saved values are applied first, so the view shows the last known data before the RPC
            // answers. When Decrypt yields null, the "-" placeholders stay.
            ComputeInfoViewModel tmp_bVM = JsonHelper.Decrypt<ComputeInfoViewModel>(tmp_machine_info);
            if (tmp_bVM != null)
            {
                this.SystemName = tmp_bVM.SystemName;
                this.OS = tmp_bVM.OS;
                this.CPU = tmp_bVM.CPU;
                this.Memory = tmp_bVM.Memory;
                this.IP = tmp_bVM.IP;
            }

            // Without a resolvable server only the saved values are shown.
            MachineInfo tmp_server = this.machineId.GetServer();
            if (tmp_server == null)
                return;

            ServerBaseInfo tmp_serv_bi = new ServerBaseInfo();
            tmp_serv_bi.get_system_base_info += (String[] ip_list, // IP地址
                 String cpu_info, // CPU信息
                 String system_name,
                 String os_version, // OS信息
                 long phy_mem, // 物理内存
                 ECR ec2, object user_param) => // 通道器错误码
            {
                // A failing channel error code leaves the current values and the saved file
                // untouched.
                if ((bool)ec2 == false)
                    return;
                List<string> lstIp = new List<string>();
                foreach (string ipStr in ip_list)
                {
                    lstIp.Add(ipStr);
                }
                lstIp = lstIp.Distinct().ToList();
                if (lstIp.Count == 0)
                {
                    this.IP = "-";
                }
                else
                {
                    this.IP = string.Join("\r\n", lstIp.ToArray());
                }

                this.CPU = cpu_info;
                this.SystemName = system_name;
                this.OS = os_version;
                // The raw phy_mem count is turned into display text by
                // PublicResource.ConvertToKmgtpe.
                this.Memory = PublicResource.ConvertToKmgtpe(phy_mem);

                // The whole view model is encrypted and saved, so the next construction for this
                // machine starts from these values.
                tmp_machine_info = JsonHelper.Encrypt(this);
                FileOperate.Save(tmp_path, tmp_machine_info);
            };
            // The call returns at once; properties change later, when the handler above runs.
            tmp_serv_bi.call_get_system_base_info_async(tmp_server.hids);

        }

        /// <summary>
        /// 刷新配置
        /// </summary>
        /// <param name="machineId"></param>
        /// <returns></returns>
        public static ComputeInfoViewModel Reload(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
                return null;

            ComputeInfoViewModel instance = null;
            // A cached instance is reloaded in place, from the saved file and then a new RPC;
            // otherwise CreateInstance builds and loads one.
            if (CacheInstance != null && CacheInstance.Count > 0)
            {
                instance = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();
            }
            if (instance != null)
                instance.get_system_base_info();
            else
                instance = CreateInstance(machineId);
            return instance;
        }

        /// <summary>
        /// 删除
        /// </summary>
        public static void Remove(string machineId = "")
        {
            if (CacheInstance == null || CacheInstance.Count == 0)
                return;
            // An empty id clears the whole cache. Otherwise entries matching the id are removed,
            // along with any whose machineId is empty.
            if (string.IsNullOrEmpty(machineId))
            {
                CacheInstance.Clear();
                return;
            }
            CacheInstance.RemoveAll(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId);
        }
    }
}
