/*
 * Runs and tracks a security inspection for one machine, keeping one ScanViewModel per machine id
 * in a static list handed out by CreateInstance. StartScan checks the machine record from
 * CommonResource, sets Score to "-3" and starts a preview that counts the expected items. It then
 * chains an asynchronous system check, a web scan once that succeeds, and finally computes and
 * uploads the score. Progress text goes into the shared MachineInfo record, and the Score setter
 * mirrors each change there. "-1" marks a cancelled or failed run and is checked by callbacks
 * still in flight, while messages and score changes reach listeners through the application
 * dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight;
using JRpc.WebScan;
using JRpc.SystemCheck;
using System.Windows;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// Instances come only from CreateInstance, since the constructor is private.
    /// </summary>
    public class ScanViewModel : YSViewModelBase
    {
        /// <summary>
        /// 扫描信息(信息变化事件)
        /// </summary>
        public event EventHandler OnScanInfoChanged;

        /// <summary>
        /// 扫描评分(评分变化事件)
        /// </summary>
        public event EventHandler OnScanscoreChanged;

        /// <summary>
        /// Running tally for the current scan: Y counts unsafe results and Y2 counts every result
        /// received; StartScan replaces it with a fresh PointEx before each run.
        /// </summary>
        PointEx tmp_scan_result
        {
            get;
            set;
        }

        /// <summary>
        /// Last progress percentage text, kept between callbacks and also written into the machine
        /// record through SetScanDesc.
        /// </summary>
        string scanDesc
        {
            get;
            set;
        }

        /// <summary>
        /// 是否正在扫描
        /// </summary>
        bool IsScaning
        {
            // Guards GetScanScore against overlapping status queries; it is set before the query
            // and cleared only when the last-score request ends.
            get;
            set;
        }

        /// <summary>
        /// 机器id
        /// </summary>
        public string machineId
        {
            get;
            private set;
        }

        /// <summary>
        /// 巡检分数(服务器上对应讯计锁服务器返回的结果)
        /// </summary>
        public string Score
        {
            get
            {
                return score;
            }
            private set
            {
                // Only a real change raises PropertyChanged and pushes the value into the machine
                // record, so repeated assignments of "-3" produce no extra notifications.
                if (score != value)
                {
                    score = value;

                    RaisePropertyChanged("Score");

                    OnNotifyScanScoreChanged();
                }
            }
        }
        string score = "";

        /// <summary>
        /// Total number of items expected from both previews; it stays -1 until both preview calls
        /// have ended, and while it is not positive no percentage is shown.
        /// </summary>
        int previewCount=-1;

        #region 基础构造函数

        ScanViewModel(string machineId)
        {
            // An empty id leaves machineId null; CreateInstance never passes one, and Remove drops
            // such entries.
            if (string.IsNullOrEmpty(machineId))
            {
                return;
            }
            this.machineId = machineId;
        }

        static List<ScanViewModel> CacheInstance;

        public static ScanViewModel CreateInstance()
        {
            return CreateInstance(CommonResource.ServerKey);
        }
        public static ScanViewModel CreateInstance(string machineId)
        {
            if (string.IsNullOrEmpty(machineId))
            {
                return null;
            }
            // The list is created lazily on first use; lookup and insert then happen together
            // under a lock on it, so two callers asking for the same id get the same instance.
            if (CacheInstance == null)
            {
                //初始化容器
                CacheInstance = new List<ScanViewModel>();
            }
            ScanViewModel tmp = null;
            lock (CacheInstance)
            {
                tmp = CacheInstance.Where(A => A.machineId == machineId).FirstOrDefault();
                if (tmp == null)
                {
                    tmp = new ScanViewModel(machineId);
                    CacheInstance.Add(tmp);
                }
            }
            return tmp;
        }

        #endregion

        #region 对外操作或者属性接口

        /// <summary>
        /// 获取巡检分数
        /// </summary>
        public void GetScanScore()
        {
            // An offline machine cannot be queried, so the score already stored on its record is
            // shown instead.
            MachineInfo tmp_server = CommonResource.GetServer(machineId);
            if (tmp_server == null)
            {
                return;
            }
            if (tmp_server.onlineStatus != 1)
            {
                Score = tmp_server.scanScore;
                return;
            }
            // A status query from this instance is still running and will set the score when it
            // ends.
            if (IsScaning)
            {
                return;
            }
            WebScan webScan = new WebScan();
            uint tmp_score = 0;
            bool remote_scaning = false;
            // The calls chain together: scan status runs first, its end handler requests the last
            // score, and that end handler publishes the score and clears IsScaning.
            webScan.get_last_scan_score += delegate(uint score, ECR ec, Object user_param)
            {
                tmp_score = score;
            };
            webScan.get_last_scan_score_end += delegate(ECR ec, Object user_param)
            {
                // If the status report showed a scan still running on the machine, Score stays
                // "-3" rather than being overwritten by an older result.
                if (!remote_scaning)
                {
                    Score = ((int)tmp_score).ToString();
                }
                IsScaning = false;
            };
            IsScaning = true;
            webScan.get_scan_status += delegate(Boolean is_scaning, String time, uint preview_count, uint cur_count, uint abnormal_count, ECR ec, Object user_param)
            {
                if (!is_scaning)
                {
                    //没有处于扫描状态
                    return;
                }
                if (preview_count > 0)
                {
                    // Example: cur_count 30 of preview_count 120 gives 30 / 120 * 100 = 25, which
                    // is passed to PublicResource.SubDouble with 2 and shown inside "巡检中(...%)".
                    scanDesc = string.Format(PublicResource.SubDouble(cur_count / Convert.ToDouble(preview_count) * 100, 2) + "%");
                    SetScanDesc(string.Format("巡检中({0})", scanDesc));
                }
                else
                {
                    scanDesc = "";
                    SetScanDesc("巡检中");
                }
                remote_scaning = true;
                // A scan found running on the machine is reflected here as "-3", which also makes
                // StartScan refuse to start a second run.
                if (Score != "-3")
                {
                    Score = "-3";
                }
            };
            webScan.get_scan_status_end += delegate(ECR ecr, Object user_param)
            {
                webScan.call_get_last_scan_score_async(tmp_server.hids, user_param);
            };
            // tmp_server is passed as user_param and forwarded to the last-score request by the
            // status end handler.
            webScan.call_get_scan_status_async(tmp_server.hids, tmp_server);
        }

        /// <summary>
        /// 开始扫描
        /// </summary>
        public void StartScan()
        {
            // The tally is reset so counts from a previous run do not leak into this score.
            tmp_scan_result = new PointEx();
            MachineInfo server = CommonResource.GetServer(machineId);
            string strMsg = string.Empty;
            if (server == null)
            {
                strMsg = string.Format("{0}  {1}  巡检  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), "", "失败：未查询到服务器.");
                OnNotifyScanInfoChanged(strMsg);
                return;
            }
            if (server.onlineStatus != 1)
            {
                strMsg = string.Format("{0}  {1}  巡检  {2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip, "失败：服务器不在线.");
                OnNotifyScanInfoChanged(strMsg);
                return;
            }
            // "-3" means a scan is already in progress, either started here or seen on the machine
            // by GetScanScore.
            if (Score == "-3")
            {
                strMsg = string.Format("{0}  {1}  巡检失败：正在巡检中.", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
                OnNotifyScanInfoChanged(strMsg);
                return;
            }
            // Set before any asynchronous call, so a second StartScan arriving meanwhile is
            // rejected.
            Score = "-3";
            SetScanDesc("巡检中");

            // The preview runs alongside the scans; until it finishes, previewCount is -1 and
            // progress shows only the plain text.
            Scan_Preview_Start();

            //开始系统扫描
            StartSystemScan();
        }

        /// <summary>
        /// 取消扫描
        /// </summary>
        public void AsyncCancelScan()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null)
            {
                return;
            }
            if (server.onlineStatus != 1)
            {
                return;
            }
            // Cancellation is ordered: the system check is finished first, then the web scan, and
            // only when that ends does Score become "-1", which the scan callbacks check to stop
            // updating progress and to report cancellation.
            WebScan w = new WebScan();
            w.finish_scan_end += (ECR ec, object user_param) =>
            {
                Score = "-1"; 
            };
            SystemCheck s = new SystemCheck();
            s.finish_system_check_end += (ECR ec, object user_param) =>
            {
                w.call_finish_scan_async(server.hids, null);
            };
            s.call_finish_system_check_async(server.hids, null);
        }

        #endregion

        #region 实现方法

        /// <summary>
        /// 开始系统巡检
        /// </summary>
        void StartSystemScan()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            string strMsg = string.Empty;
            SystemCheck s = new SystemCheck();
            // Called with batches of results: anomalies whose check_type is in the listed set add
            // to Y and every result adds to Y2, so anomalies of other types count as safe.
            s.start_system_check += (JRpc.SystemCheck.SystemCheckResult[] sr, ECR ec, Object user_param) =>
            {
                if (sr == null || sr.Length == 0)
                    return;
                tmp_scan_result.Y += sr.ToList().Where(A => A.is_anomaly && (
                    A.check_type == 116 ||
                    A.check_type == 103 ||
                    A.check_type == 102 ||
                    A.check_type == 113 ||
                    A.check_type == 112 ||
                    A.check_type == 106 ||
                    A.check_type == 107 ||
                    A.check_type == 108 ||
                    A.check_type == 115 ||
                    A.check_type == 104 ||
                    A.check_type == 105
                    )).Count();
                tmp_scan_result.Y2 += sr.Length;

                // After cancellation the counts still accumulate, but progress is no longer
                // written.
                if (Score == "-1")
                    return;

                //表示已经预扫描到计数了
                if (previewCount > 0)
                {
                    // Example: 50 results so far against a previewCount of 200 gives 25.
                    scanDesc = string.Format(PublicResource.SubDouble(((double)tmp_scan_result.Y2 / previewCount) * 100, 2) + "%");
                    SetScanDesc(string.Format("巡检中({0})", scanDesc));
                }
            };
            s.start_system_check_end += (ECR ec, Object user_param) =>
            {
                // ECR converts to bool, and false means the call failed, so the run ends with
                // Score "-1" and the error description in the message.
                if (!ec)
                {
                    strMsg = string.Format("{0}  {1}  巡检失败：{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip, ec.Desc());
                    OnNotifyScanInfoChanged(strMsg);
                    Score = "-1";
                    return;
                }
                if (Score == "-1")
                {
                    strMsg = string.Format("{0}  {1}  巡检失败：巡检已取消", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
                    OnNotifyScanInfoChanged(strMsg);
                    Score = "-1";
                    return;
                }
                // Only a successful, uncancelled system check leads on to the web scan.
                StartWebScan();
            };
            s.call_start_system_check_async(server.hids, null);
            // The status message is posted right after the call is issued, not when it completes.
            strMsg = string.Format("{0}  {1}  正在巡检系统项", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
            OnNotifyScanInfoChanged(strMsg);
        }

        /// <summary>
        /// 开始Web扫描
        /// </summary>
        void StartWebScan()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            string strMsg = string.Empty;
            WebScan w = new WebScan();
            w.start_scan2 += (JRpc.WebScan.WebScanResult2[] ws, ECR ec, Object user_param) =>
            {
                // Every web result whose scan_result is not 4 counts as unsafe in Y, and all
                // results add to Y2.
                tmp_scan_result.Y += ws.ToList().Where(A => A.scan_result != 4).Count();//不安全
                tmp_scan_result.Y2 += ws.Length;

                if (Score == "-1")
                    return;

                //表示已经预扫描到计数了
                if (previewCount > 0)
                {
                    scanDesc = string.Format(PublicResource.SubDouble(((double)tmp_scan_result.Y2 / previewCount) * 100, 2) + "%");
                    SetScanDesc(string.Format("巡检中({0})", scanDesc));
                }
            };
            w.start_scan2_end += (ECR ecr, Object user_param) =>
            {
                if (!ecr)
                {
                    strMsg = string.Format("{0}  {1}  巡检失败：{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip, ecr.Desc());
                    OnNotifyScanInfoChanged(strMsg);
                    Score = "-1"; 
                    return;
                }
                if (Score == "-1")
                {
                    strMsg = string.Format("{0}  {1}  巡检失败：巡检已取消", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
                    OnNotifyScanInfoChanged(strMsg);
                    return;
                }
                //开始设置得分
                SetScanScore();
            };
            w.call_start_scan2_async(server.hids, null);
            strMsg = string.Format("{0}  {1}  正在巡检WEB项", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
            OnNotifyScanInfoChanged(strMsg);
        }

        /// <summary>
        /// 计算web巡检得分
        /// </summary>
        void SetScanScore()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            string strMsg = string.Empty;
            // The score is the safe share as a whole percentage: with Y2 = 200 results and Y = 30
            // unsafe, (200 - 30) / 200 * 100 = 85, and the int cast truncates, so 84.9 becomes 84.
            int tmp_score = (int)(((tmp_scan_result.Y2 - tmp_scan_result.Y) / (double)tmp_scan_result.Y2) * 100);
            WebScan w = new WebScan();
            w.set_scan_result_end += (ECR tmp_ec, Object user_para) =>
            {
                // Score is updated only after the server accepts the result; strMsg reads the
                // backing field score, which the setter has just assigned.
                if (tmp_ec)
                {
                    Score = tmp_score.ToString();
                    strMsg = string.Format("{0}  {1}  巡检得分：{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip, score);
                }
                else
                    strMsg = string.Format("{0}  {1}  计算巡检得分错误", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), server.ip);
                OnNotifyScanInfoChanged(strMsg);
            };
            //严重+高危+中危+低危，不安全，标记为0；其余都已经算作安全了
            w.call_set_scan_result_async(server.hids, (uint)tmp_score, (uint)tmp_scan_result.Y2, (uint)tmp_scan_result.Y, null);
        }

        /// <summary>
        /// 发起预扫描
        /// </summary>
        void Scan_Preview_Start()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null)
            {
                return;
            }
            if (server.onlineStatus != 1)
            {
                return;
            }
            // Reset before the previews so a stale total from an earlier run is not used for
            // progress.
            previewCount = -1;
            // Both locals are captured by all four callbacks, and Interlocked keeps the updates
            // consistent if the system-check and web-scan callbacks run on different threads.
            int tmp_preview_count = 0;
            int tmp_preview_scan_count = 0;
            
            SystemCheck s = new SystemCheck();
            s.preview_system_check += (uint item_count, ECR ec, Object user_param) =>
            {
                Interlocked.Add(ref tmp_preview_scan_count, Convert.ToInt32(item_count));
            };
            s.preview_system_check_end += (ECR ec, Object user_param) =>
            {
                // Each end handler bumps the shared counter, and whichever preview ends second
                // publishes the combined total: 40 system items plus 160 files gives a
                // previewCount of 200.
                if (Interlocked.Increment(ref tmp_preview_count) >= 2)
                {
                    //预扫描已经完成
                    this.previewCount = tmp_preview_scan_count;
                }
            };
            s.call_preview_system_check_async(server.hids, null);

            WebScan w = new WebScan();
            w.preview_start_scan += (uint file_count, ECR ec, Object user_param) =>
            {
                Interlocked.Add(ref tmp_preview_scan_count, Convert.ToInt32(file_count));
            };
            w.preview_start_scan_end += (ECR ec, Object user_param) =>
            {
                if (Interlocked.Increment(ref tmp_preview_count) >= 2)
                {
                    //预扫描已经完成
                    this.previewCount = tmp_preview_scan_count;
                }
            };
            w.call_preview_start_scan_async(server.hids, null);
        }

        /// <summary>
        /// 设置巡检信息描述
        /// </summary>
        /// <param name="msg"></param>
        void SetScanDesc(string msg)
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null)
            {
                return;
            }
            // The text is written into the shared MachineInfo record rather than into this view
            // model.
            server.scanDesc = msg;
        }

        /// <summary>
        /// 通知任务栏和列表巡检分数发生变化
        /// </summary>
        void OnNotifyScanScoreChanged()
        {
            MachineInfo server = CommonResource.GetServer(machineId);
            if (server == null)
            {
                return;
            }
            server.scanScore = Score;
            // For "-3" the description is left alone so the progress text set by SetScanDesc stays
            // visible; any unlisted value, such as a numeric score, becomes the description
            // itself.
            switch (server.scanScore)
            {
                case "-3":
                    break;
                case "-2":
                    server.scanDesc = "未巡检";
                    break;
                case "-1":
                    server.scanDesc = "巡检中断";
                    break;
                default:
                    server.scanDesc = server.scanScore;
                    break;
            }
            if (OnScanscoreChanged != null)
            {
                // Raised through the application dispatcher with BeginInvoke, so handlers run
                // asynchronously on the dispatcher rather than on the callback's thread.
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        OnScanscoreChanged(this, new EventArgs());
                    }));
            }
        }

        void OnNotifyScanInfoChanged(string para)
        {
            // The message text is passed as the event sender, so handlers read it from the first
            // argument.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (OnScanInfoChanged != null)
                    {
                        OnScanInfoChanged(para, new EventArgs());
                    }
                }));
        }

        /// <summary>
        /// 获取扫描并创建进度信息
        /// </summary>
        /// <param name="sysResult"></param>
        /// <returns></returns>
        string GetMsg(SystemCheckResult sysResult)
        {
            // Builds a display line for one system-check result: normal items show only the name,
            // anomalies of type 116 append desc, and anomalies of types 100 to 103 append
            // reserve1.
            if (!sysResult.is_anomaly)
            {
                //正常
                return sysResult.name;
            }
            if (sysResult.check_type == 116)
            {
                //windows系统补丁
                return string.Format("{0}({1})", sysResult.name, sysResult.desc);
            }
            if (sysResult.check_type == 101 || sysResult.check_type == 100 || sysResult.check_type == 103 || sysResult.check_type == 102)
            {
                //端口扫描
                return string.Format("{0}({1})", sysResult.name, sysResult.reserve1);
            }
            return sysResult.name;
        }

        #endregion

        #region 移除单引用对象

        public static void Remove(string machineId = "")
        {
            if (CacheInstance == null || CacheInstance.Count == 0)
            {
                return;
            }
            // An empty or omitted id clears the whole cache; otherwise entries with a matching id,
            // and any entry with no id, are removed.
            if (string.IsNullOrEmpty(machineId))
            {
                CacheInstance.Clear();
                return;
            }
            CacheInstance.RemoveAll(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId);
        }

        #endregion
    }
}
