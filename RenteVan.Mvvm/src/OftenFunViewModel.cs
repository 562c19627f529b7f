/*
 * Keeps one view model per host, which tracks the functions the user opens most often on that
 * host. The static cache is filled through CreateInstance, which reuses an instance whose
 * machineId matches. Building an instance resolves the per-host record path and runs
 * GetFuncByOften. That method reads the encrypted JSON list, drops or pads entries, sorts them by
 * visit count and keeps the first three that resolve to menu entries in CacheActiveFunc.
 * SaveOftenFunc bumps or adds an entry and rewrites the whole file. Remove disposes one cached
 * instance or all of them, which lets the next CreateInstance reload from disk.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenteVan.Mvvm
{
    public class OftenFunViewModel : YSViewModelBase
    {
        /// <summary>
        /// Shared by every caller and created lazily in CreateInstance; lookups match on machineId.
        /// </summary>
        static List<OftenFunViewModel> CacheInstance;
        public String machineId { get; private set; }
        /// <summary>
        /// 缓存当前激活的功能
        /// </summary>
        public List<FunctionInfo> CacheActiveFunc { get; private set; }
        /// <summary>
        /// 常用功能实例（临时的）
        /// </summary>
        public List<OftenFun> tmp_lst_often_func { get; private set; }
        /// <summary>
        /// 常用功能记录文件
        /// </summary>
        private string oftenFunPath = "oftenFun.ini";

        /// <summary>
        /// Private so instances come only through CreateInstance. A null host returns early and
        /// leaves machineId and both lists null.
        /// </summary>
        private OftenFunViewModel(MachineInfo tmp_server)
        {
            if (tmp_server == null)
            {
                return;
            }

            this.machineId = tmp_server.newMachineId;
            if (this.CacheActiveFunc == null)
            {
                this.CacheActiveFunc = new List<FunctionInfo>();
            }
            if (tmp_lst_often_func == null)
            {
                tmp_lst_often_func = new List<OftenFun>();
            }
            // The bare file name is replaced once here by the per-host path, and both the load
            // below and SaveOftenFunc use the resolved path.
            oftenFunPath = PublicResource.GetFullPath(machineId, oftenFunPath);
            
            GetFuncByOften();
        }

        /// <summary>
        /// Uses the current host key, so this returns null when no host is selected.
        /// </summary>
        public static OftenFunViewModel CreateInstance()
        {
            return CreateInstance(CommonResource.ServerKey);
        }

        /// <summary>
        /// 根据主机览ID创建实例
        /// </summary>
        /// <param name="machineId"></param>
        /// <returns></returns>
        public static OftenFunViewModel CreateInstance(String machineId)
        {
            // The host lookup may still yield null; the MachineInfo overload handles that by
            // returning null.
            if (String.IsNullOrEmpty(machineId))
            {
                return null;
            }
            var tmp_server = CommonResource.GetServer(machineId);
            return OftenFunViewModel.CreateInstance(tmp_server);
        }

        /// <summary>
        /// 根据主机览创建实例
        /// </summary>
        /// <param name="tmp_server">主机览信息</param>
        /// <returns></returns>
        public static OftenFunViewModel CreateInstance(MachineInfo tmp_server)
        {
            // A host whose hids is null has no usable address in the current window mode, for
            // example a server-mode host with an empty ip, so no instance is created.
            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null)
            {
                return null;
            }
            if (CacheInstance == null)
            {
                CacheInstance = new List<OftenFunViewModel>();
            }
            // A cache hit returns the existing instance unchanged, so its CacheActiveFunc is not
            // recomputed.
            OftenFunViewModel instance = CacheInstance.Where(A => A.machineId == tmp_server.newMachineId).FirstOrDefault();
            if (instance == null)
            {
                instance = new OftenFunViewModel(tmp_server);
                CacheInstance.Add(instance);
            }
            return instance;
        }

        /// <summary>
        /// 单个主机保存常用功能
        /// </summary>
        public void SaveOftenFunc(FunctionType fType)
        {
            // The host is needed only to look up the menu name when a new entry is added.
            var tmp_server = CommonResource.GetServer(this.machineId);
            if (this.tmp_lst_often_func == null)
            {
                this.tmp_lst_often_func = new List<OftenFun>();
            }
            // Entries are keyed by FunctionType, so repeated saves of one type update a single
            // entry.
            OftenFun tmp_func = this.tmp_lst_often_func.Where(A => A.FunctionKey == fType).FirstOrDefault();
            if (tmp_func == null)
            {
                tmp_func = new OftenFun();
                tmp_func.ServerKey = this.machineId;
                tmp_func.FunctionKey = fType;
                tmp_func.Name = FuncMeunViewModel.CreateInstance(tmp_server).GetMeun(fType).FuncName;
                // A first save starts at 1 and later saves add 1 each: saving Web_Redirect three
                // times leaves VisitCount 3.
                tmp_func.VisitCount = 1;
                this.tmp_lst_often_func.Add(tmp_func);
            }
            else
            {
                tmp_func.VisitCount += 1;
            }

            // The whole list is written back, including any padded defaults with VisitCount 0.
            // CacheActiveFunc is not rebuilt here, so the top three change only after Remove and a
            // new CreateInstance.
            FileOperate.Save(oftenFunPath, JsonHelper.Encrypt(this.tmp_lst_often_func));
        }

        /// <summary>
        /// 初始化保存常用功能
        /// </summary>
        private void GetFuncByOften()
        {
            if (String.IsNullOrEmpty(this.machineId))
            {
                return;
            }
            var tmp_server = CommonResource.GetServer(this.machineId);
            // Whether this is present and IsInitDrive is set decides if Web_Fileup and
            // Web_AntiTamper are offered.
            var connProVm = ServerFilterViewModel.CreateInstance(machineId);

            this.tmp_lst_often_func = new List<OftenFun>();
            string data = PublicResource.GetFullPath(machineId, oftenFunPath);
            data = FileOperate.Read(oftenFunPath);
            // The file at the resolved path is decrypted into the list; if Decrypt yields null,
            // the list restarts empty just below.
            this.tmp_lst_often_func = JsonHelper.Decrypt<List<OftenFun>>(data);
            if(this.tmp_lst_often_func == null)
            {
                this.tmp_lst_often_func = new List<OftenFun>();
            }
            if (connProVm == null || !connProVm.IsInitDrive)
            {
                // Saved entries for these two types are dropped when IsInitDrive is not set, even
                // if they have a visit count.
                this.tmp_lst_often_func.RemoveAll(A => A.FunctionKey == FunctionType.Web_Fileup || A.FunctionKey == FunctionType.Web_AntiTamper);
            }
            // Defaults are added only when fewer than three entries remain, each with VisitCount 0
            // and no Name. For example, a saved list holding only Web_Security gains Redirect, CC,
            // Leech and MultiDown, giving 5 entries, or 7 when IsInitDrive also adds Fileup and
            // AntiTamper.
            if (this.tmp_lst_often_func.Count < 3)
            {
                if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Security) == -1)
                {
                    this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Security, VisitCount = 0 });
                }
                if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Redirect) == -1)
                {
                    this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Redirect, VisitCount = 0 });
                }
                if (connProVm != null && connProVm.IsInitDrive)
                {
                    if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Fileup) == -1)
                    {
                        this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Fileup, VisitCount = 0 });
                    }
                    if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_AntiTamper) == -1)
                    {
                        this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_AntiTamper, VisitCount = 0 });
                    }
                }
                if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Flow_CC) == -1)
                {
                    this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Flow_CC, VisitCount = 0 });
                }
                if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Flow_Leech) == -1)
                {
                    this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Flow_Leech, VisitCount = 0 });
                }
                if (this.tmp_lst_often_func.FindIndex(A => A.FunctionKey == FunctionType.Web_Flow_MultiDown) == -1)
                {
                    this.tmp_lst_often_func.Add(new OftenFun() { FunctionKey = FunctionType.Web_Flow_MultiDown, VisitCount = 0 });
                }
            }

            // LINQ ordering is stable, so used functions come first and the zero-count defaults
            // keep the order in which they were added.
            this.tmp_lst_often_func = this.tmp_lst_often_func.OrderByDescending(A => A.VisitCount).ToList();
            this.CacheActiveFunc = new List<FunctionInfo>();
            FunctionInfo featuredMeun;
            foreach (var item in tmp_lst_often_func)
            {
                // Entries whose type has no menu entry give null and are skipped. The list stops
                // at three and may be shorter if too few resolve.
                featuredMeun = FuncMeunViewModel.CreateInstance(tmp_server).GetMeun(item.FunctionKey);
                if (featuredMeun != null)
                {
                    this.CacheActiveFunc.Add(featuredMeun);
                    if (this.CacheActiveFunc.Count >= 3)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public static void Remove(string machineId = "")
        {
            // An empty id disposes every cached instance. Otherwise the first instance whose
            // machineId matches, or is empty, is disposed and removed.
            if (CacheInstance == null || CacheInstance.Count == 0)
            {
                return;
            }
            if (String.IsNullOrEmpty(machineId))
            {
                // Walks backwards, disposing each instance and nulling its slot before the list is
                // cleared.
                for (int i = CacheInstance.Count - 1; i >= 0; i--)
                {
                    CacheInstance[i].Dispose();
                    CacheInstance[i] = null;
                }
                CacheInstance.Clear();
                return;
            }
            OftenFunViewModel tmp_instance = CacheInstance.Where(A => String.IsNullOrEmpty(A.machineId) || A.machineId == machineId).FirstOrDefault();
            if (tmp_instance == null)
            {
                return;
            }
            tmp_instance.Dispose();
            CacheInstance.Remove(tmp_instance);
        }

        /// <summary>
        /// Both lists end up null; a later SaveOftenFunc would start a fresh empty list and
        /// overwrite the file with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (CacheActiveFunc != null)
            {
                CacheActiveFunc.Clear();
                CacheActiveFunc = null;
            }
            if (tmp_lst_often_func != null)
            {
                tmp_lst_often_func.Clear();
                tmp_lst_often_func = null;
            }

            base.Dispose(disposing);
        }
    }
}
