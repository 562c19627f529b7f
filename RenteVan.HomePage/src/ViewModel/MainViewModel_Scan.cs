/*
 * Runs the scan, result-loading and repair workflows for one server as chains of asynchronous RPC
 * calls, where each end callback starts the next step. A new scan (ServerCheck) starts the preview
 * counts and the system check together, then fetches the system ignore list, runs the web scan and
 * SetScore, loads the web ignore and quarantine lists, and ends in EnterResultPage.
 * GetLastScanResult follows a similar chain to rebuild the lists from the stored result. Batches
 * from the callbacks become ScanItem groups on the Dispatcher under locks on the lists, and
 * DynamicInfo.State 2, set by a cancel, makes most steps return early. A repair runs system fixes,
 * then web fixes in batches, then SetScore again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JRpc.SystemCheck;
using JRpc.WebScan;
using RenteVan.Mvvm;

namespace RenteVan.HomePage.ViewModel
{
    partial class MainViewModel
    {
        /// <summary>
        /// Used in two phases by the stored-result load: first a running count of the web and
        /// system problem results, then, in sysChk_get_last_check_result_end, ScanCount minus that
        /// count, the number of files reported without problems.
        /// </summary>
        private int WebSafeCount { get; set; }
        /// <summary>
        /// Buffers filled by the stored-result callbacks and turned into groups only after every
        /// batch is in; Dispose clears them.
        /// </summary>
        private List<WebScanResult2> tmp_last_web_result { get; set; }
        private List<SystemCheckResult> tmp_last_sys_result { get; set; }
        /// <summary>
        /// 获取上次扫描结果
        /// </summary>
        private void GetLastScanResult()
        {
            // Counters and buffers are reset so that batches from an earlier load are not counted
            // twice.
            WebSafeCount = 0;
            tmp_last_web_result = new List<WebScanResult2>();
            tmp_last_sys_result = new List<SystemCheckResult>();
            DynamicInfo.ScanCount = 0;
            DynamicInfo.QuestionCount = 0;
            JRpc.WebScan.WebScan scanShell = new JRpc.WebScan.WebScan();
            scanShell.get_last_scan_result2 += ScanShell_get_last_scan_result;
            scanShell.get_last_scan_result2_end += ScanShell_get_last_scan_result_end;
            // Results arrive in batches at ScanShell_get_last_scan_result;
            // ScanShell_get_last_scan_result_end then loads the system part.
            scanShell.call_get_last_scan_result2_async(this.hids);

        }

        /// <summary>
        /// Handles one batch of the stored web result together with the stored score.
        /// </summary>
        void ScanShell_get_last_scan_result(uint score, WebScanResult2[] ws, string time,
            uint total_item, uint normal_item, ECR ec, object user_param)
        {
            // 0xFFFFFFFE read as an int is -2, so this stored value maps to the not-scanned state
            // and nothing else in the batch is read.
            if (score == 0xFFFFFFFE)
            {
                DynamicInfo.ScanSorce = -2;
            }
            else
            {
                // The unsigned score is read as an int. SetScore stores -1 as (UInt32)-1, which
                // comes back here as -1; 101 becomes -3 and is recomputed from the counts at the
                // end; anything else is taken as a score, with negatives raised to 0.
                switch ((int)score)
                {
                    case -1:
                        DynamicInfo.ScanSorce = -1;
                        break;
                    case 101://无上次记录
                        DynamicInfo.ScanSorce = -3;
                        break;
                    default:
                        DynamicInfo.ScanSorce = (int)score;
                        DynamicInfo.ScanSorce = DynamicInfo.ScanSorce < 0 ? 0 : DynamicInfo.ScanSorce;
                        break;
                }

                // Caps scores at 100; the negative state values pass through unchanged.
                DynamicInfo.ScanSorce = DynamicInfo.ScanSorce > SubCount ? SubCount : DynamicInfo.ScanSorce;
                DynamicInfo.ScanTime = time;
                // ScanCount is overwritten by each batch, while QuestionCount and WebSafeCount add
                // up the web results over all batches.
                DynamicInfo.ScanCount = Convert.ToInt32(total_item);

                if (ws != null)
                {
                    DynamicInfo.QuestionCount += ws.Length;
                    WebSafeCount += ws.Length;
                    // Kept for DisposeWebScanResult, which runs only after the system results are
                    // in as well.
                    tmp_last_web_result.AddRange(ws.ToList());
                }

            }
        }


        void ScanShell_get_last_scan_result_end(ECR ec, object user_param)
        {
            // For a stored score of 101 the score is rebuilt from the counts: 500 items with 20
            // web results gives Convert.ToInt32(480 / 500 * 100) = 96. No items, or more results
            // than items, gives 0. Only web results have been counted at this point.
            if (DynamicInfo.ScanSorce == -3)
            {
                if (DynamicInfo.ScanCount == 0)
                {
                    DynamicInfo.ScanSorce = 0;
                }
                else if (DynamicInfo.ScanCount < WebSafeCount)
                {
                    DynamicInfo.ScanSorce = 0;
                }
                else
                {
                    DynamicInfo.ScanSorce = Convert.ToInt32((double)(DynamicInfo.ScanCount - WebSafeCount) / (double)DynamicInfo.ScanCount * 100);
                    DynamicInfo.ScanSorce = DynamicInfo.ScanSorce < 0 ? 0 : DynamicInfo.ScanSorce;
                }

            }
            else if (DynamicInfo.ScanSorce == -2)//未巡检
            {
                // The not-scanned state ends the load here: no system results are fetched and no
                // lists are built.
                ScanStateChange();
                RemoveMask();
                return;
            }
            // Caps a score from either path at 100.
            DynamicInfo.ScanSorce = DynamicInfo.ScanSorce >= 100 ? 100 : DynamicInfo.ScanSorce;

            if (SystemScanItem == null)
            {
                // Created before the system callbacks so that the Dispatcher work queued later has
                // a list to lock.
                SystemScanItem = new ObservableCollection<ScanItem>();
            }

            #region 系统扫描项
            JRpc.SystemCheck.SystemCheck sysChk = new JRpc.SystemCheck.SystemCheck();
            sysChk.get_last_check_result += (sr, ec2, user_param2) =>
                {
                    if (sr != null)
                    {
                        // Each system batch adds to the buffer and to WebSafeCount, which still
                        // counts problem results at this stage.
                        WebSafeCount += sr.Length;
                        tmp_last_sys_result.AddRange(sr.ToList());
                    }
                };

            sysChk.get_last_check_result_end += new get_last_check_result_end_delegate(sysChk_get_last_check_result_end);
            sysChk.call_get_last_check_result_async(this.hids);
            #endregion
        }

        void sysChk_get_last_check_result_end(ECR ec, object user_param)
        {
            // WebSafeCount changes meaning here: ScanCount minus all web and system results,
            // floored at 0, so 500 items with 20 web and 12 system results leave 468 files without
            // problems.
            WebSafeCount = DynamicInfo.ScanCount - WebSafeCount;
            WebSafeCount = WebSafeCount < 0 ? 0 : WebSafeCount;
            var tmp_lst_ignore_result = new List<SystemCheckResult>();
            SystemCheck sysChk = new SystemCheck();
            // The system ignore list is collected first; the groups are built only in
            // ls_ignore_end, so they all start in one Dispatcher action.
            sysChk.ls_ignore += (items, ec2, user_param2) =>
            {
                if (items != null)
                {
                    tmp_lst_ignore_result.AddRange(items.ToList());
                }
            };
            sysChk.ls_ignore_end += delegate(ECR ec2, object user_param2)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // DisposeSysScanResult, DisposeWebScanResult and AddSystemIgnore queue
                            // further Dispatcher work of their own, so those groups fill in after
                            // this action; AddWebSafeItem updates the WebSafe entry at once.
                            DisposeSysScanResult(tmp_last_sys_result);
                            DisposeWebScanResult(tmp_last_web_result);
                            AddWebSafeItem(WebSafeCount);
                            AddSystemIgnore(tmp_lst_ignore_result);
                            // Adds to QuestionCount only the anomalies of a fixed set of check
                            // types, listed partly by name and partly by number; other system
                            // anomalies are not counted here.
                            DynamicInfo.QuestionCount += tmp_last_sys_result.Where(A =>
                                A.is_anomaly == true &&
                                (A.check_type == (uint)Mvvm.SystemType.eCheckFileRights ||
                                A.check_type == (uint)Mvvm.SystemType.eFindHideAccount ||
                                A.check_type == (uint)Mvvm.SystemType.eFindCloneAccount ||
                                A.check_type == (uint)Mvvm.SystemType.SysRootLoginPublicKey ||
                                A.check_type == (uint)Mvvm.SystemType.SysRootLoginPwd ||
                                A.check_type == 106 ||
                                A.check_type == 107 ||
                                A.check_type == (uint)Mvvm.SystemType.SysSSHPort ||
                                A.check_type == 115 ||
                                A.check_type == 104 ||
                                A.check_type == 105)).Count();
                            ScanStateChange();
                            RemoveMask();
                        }));
            };
            sysChk.call_ls_ignore_async(this.hids);
        }

        void ServerCheck()
        {
            // Fresh lists for a new scan; the stored-result buffers play no part in this flow.
            SystemScanItem = new ObservableCollection<ScanItem>();
            WebScanItem = new ObservableCollection<ScanItem>();
            // DynamicInfo.State 1 marks a running scan; ExecCancel later sets 2, which the steps
            // of the chain check before doing work.
            DynamicInfo.State = 1;
            DynamicInfo.ScanSorce = 0;
            // Until the preview finishes, the bar has a max of 10000 and CalProgressValue lets it
            // rise only to half of that.
            DynamicInfo.ProgressMaxValue = 10000;
            DynamicInfo.ProgressValue = 0;
            DynamicInfo.ScanCount = 0;
            // The scan time is the local clock, formatted as shown.
            DynamicInfo.ScanTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            DynamicInfo.PreviewState = false;
            DynamicInfo.PreviewCount = 0;
            DynamicInfo.QuestionCount = 0;
            //预扫描本地是否巡检
            Scan_Preview_Start();
            start_system_check();

            //重置结果展示列表;
            BindWebScanItem = null;
            State = 1;
        }


        /// <summary>
        /// 预巡检
        /// </summary>
        void Scan_Preview_Start()
        {
            // Both counters are captured by the lambdas of both RPCs: item counts from the two
            // previews are summed, and whichever end callback comes second publishes the total.
            int tmp_preview_count = 0;
            int tmp_item_count = 0;
            JRpc.SystemCheck.SystemCheck sysChk = new JRpc.SystemCheck.SystemCheck();
            sysChk.preview_system_check += (item_count, ec, user_param) =>
            {
                tmp_item_count += Convert.ToInt32(item_count);
            };
            sysChk.preview_system_check_end += (ec, user_param) =>
            {
                tmp_preview_count++;
                if (tmp_preview_count >= 2)
                {
                    // For example 40 system checks and 960 web files give PreviewCount 1000; from
                    // then on CalProgressValue spreads the rest of the bar over the items still
                    // expected.
                    DynamicInfo.PreviewCount = tmp_item_count;
                    DynamicInfo.PreviewState = true;
                }
            };
            sysChk.call_preview_system_check_async(this.hids);
            var tmp_web = new JRpc.WebScan.WebScan();
            tmp_web.preview_start_scan += (file_count, ec, user_param) =>
            {
                tmp_item_count += Convert.ToInt32(file_count);
            };
            tmp_web.preview_start_scan_end += (ec, user_param) =>
            {
                tmp_preview_count++;
                if (tmp_preview_count >= 2)
                {
                    DynamicInfo.PreviewCount = tmp_item_count;
                    DynamicInfo.PreviewState = true;
                }
            };
            tmp_web.call_preview_start_scan_async(this.hids);
        }

        #region 系统扫描
        private void DisposeSysScanResult(List<SystemCheckResult> lstScanResult)
        {
            // An empty batch changes nothing, so no Safety or Risk group is created for it.
            if (lstScanResult == null || lstScanResult.Count == 0)
            {
                return;
            }
            if (SystemScanItem == null)
            {
                SystemScanItem = new ObservableCollection<ScanItem>();
            }
            // The batch is round-tripped through JSON, and the groups are built from that result
            // on the Dispatcher.
            var tmp_lst_sys = JsonHelper.FromJsonString<List<SystemCheckResult>>(JsonHelper.ToJsonString(lstScanResult));

            Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The call order sets the layout: AddSystemSafeItem first appends the Safety
                    // group at the end, and the later methods pick insert positions by counting
                    // Risk or Safety entries, which works only while Risk entries stay on top and
                    // the Safety entry stays last.
                    lock (SystemScanItem)
                    {
                        AddSystemSafeItem(tmp_lst_sys);
                        AddSysFileRights(tmp_lst_sys);
                        AddSysQuerySessions(tmp_lst_sys);
                        AddSysTaskScheduler(tmp_lst_sys);
                        AddSysFindHideAccount(tmp_lst_sys);
                        AddSysFindCloneAccount(tmp_lst_sys);
                        AddSysCheckSystemProtect(tmp_lst_sys);
                        // The two question flags are refreshed after each batch.
                        SetExistQuestion();
                    }
                }));
        }


        #region 文件权限
        void AddSysFileRights(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eCheckFileRights;
            // Only anomalies of this check type are taken; a batch without any leaves the list
            // untouched.
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == true && A.check_type == (uint)sysType).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                // A group found from an earlier batch is reused, so the results of one type
                // collect under one entry.
                var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item == null)
                {
                    tmp_item = new ScanItem();
                    tmp_item.SType = ScanType.Risk;
                    tmp_item.Type = (uint)sysType;
                    // The group title is the name of the first result; the names of later results
                    // are not used for it.
                    tmp_item.DisplayName = lstScanResult[0].name;
                    tmp_item.SubItems = new ObservableCollection<ScanItem>();
                    // Inserted after the existing Risk entries: with two Risk entries already on
                    // top, the new group goes to index 2.
                    int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Risk).Count();
                    SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                }
                lstScanResult.ForEach(A =>
                    {
                        var tmp_2 = new ScanItem();
                        // ParentKey links each child to its group; RemoveSysItem finds the parent
                        // through it.
                        tmp_2.ParentKey = tmp_item.Key;
                        tmp_2.Type = A.check_type;
                        tmp_2.SType = tmp_item.SType;
                        tmp_2.DisplayName = A.desc;
                        tmp_2.Tag = A;
                        tmp_item.SubItems.Add(tmp_2);
                    });
                // Count is reset to the number of children after each batch.
                tmp_item.Count = tmp_item.SubItems.Count;
            }
        }
        #endregion
        #region 当前操作用户
        void AddSysQuerySessions(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eQuerySessions;
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == true && A.check_type == (uint)sysType).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item == null)
                {
                    tmp_item = new ScanItem();
                    // Session anomalies are listed as a Prompt, not a Risk, and FixedAllSysItem
                    // leaves this type out of repairs.
                    tmp_item.SType = ScanType.Prompt;
                    tmp_item.Type = (uint)sysType;
                    tmp_item.DisplayName = lstScanResult[0].name;
                    tmp_item.SubItems = new ObservableCollection<ScanItem>();
                    // Prompt groups go just before the Safety entry: in a list of five entries
                    // ending with one Safety entry, the index is 5 - 1 = 4.
                    int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Safety).Count();
                    tmp_insert_index_1 = SystemScanItem.Count - tmp_insert_index_1;
                    SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                }
                lstScanResult.ForEach(A =>
                    {
                        var tmp_2 = new ScanItem();
                        tmp_2.ParentKey = tmp_item.Key;
                        tmp_2.Type = A.check_type;
                        tmp_2.SType = tmp_item.SType;
                        tmp_2.DisplayName = A.reserve1;
                        // Desc joins reserve2 and reserve3 with two spaces when both are set, uses
                        // whichever one is set otherwise, and stays unset when both are empty.
                        if (!string.IsNullOrEmpty(A.reserve2) && !string.IsNullOrEmpty(A.reserve3))
                        {
                            tmp_2.Desc = A.reserve2 + "  " + A.reserve3;
                        }
                        else if (!string.IsNullOrEmpty(A.reserve2))
                        {
                            tmp_2.Desc = A.reserve2;
                        }
                        else if (!string.IsNullOrEmpty(A.reserve3))
                        {
                            tmp_2.Desc = A.reserve3;
                        }
                        tmp_2.Tag = A;
                        tmp_item.SubItems.Add(tmp_2);
                    });
                tmp_item.Count = tmp_item.SubItems.Count;
            }
        }
        #endregion
        #region 计划任务管理
        void AddSysTaskScheduler(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eTaskScheduler;
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == true && A.check_type == (uint)sysType).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item == null)
                {
                    tmp_item = new ScanItem();
                    tmp_item.SType = ScanType.Prompt;
                    tmp_item.Type = (uint)sysType;
                    tmp_item.DisplayName = lstScanResult[0].name;
                    tmp_item.SubItems = new ObservableCollection<ScanItem>();
                    // Although a Prompt, this group is placed right after the Risk entries, ahead
                    // of the Prompt groups placed before the Safety entry.
                    int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Risk).Count();
                    SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                }
                // The fields shown depend on the server OS: on Windows reserve1 is the title and
                // desc the detail; otherwise reserve3 is the title and reserve1 the detail.
                if (base.Server.ServerOS == OSType.ePLANTFORM_WINDOWS)
                {
                    lstScanResult.ForEach(A =>
                        {
                            var tmp_2 = new ScanItem();
                            tmp_2.ParentKey = tmp_item.Key;
                            tmp_2.Type = A.check_type;
                            tmp_2.SType = tmp_item.SType;
                            tmp_2.DisplayName = A.reserve1;
                            tmp_2.Desc = A.desc;
                            tmp_2.Tag = A;
                            tmp_item.SubItems.Add(tmp_2);
                        });
                }
                else
                {
                    lstScanResult.ForEach(A =>
                        {
                            // Line breaks are stripped in the result object itself, which is also
                            // kept as the child's Tag.
                            A.reserve1 = A.reserve1.Replace("\r", "").Replace("\n", "");
                            A.reserve3 = A.reserve3.Replace("\r", "").Replace("\n", "");
                            var tmp_2 = new ScanItem();
                            tmp_2.ParentKey = tmp_item.Key;
                            tmp_2.Type = A.check_type;
                            tmp_2.SType = tmp_item.SType;
                            tmp_2.DisplayName = A.reserve3;
                            tmp_2.Desc = A.reserve1;
                            tmp_2.Tag = A;
                            tmp_item.SubItems.Add(tmp_2);
                        });
                }

                tmp_item.Count = tmp_item.SubItems.Count;
            }
        }
        #endregion

        #region 发现隐藏账号
        void AddSysFindHideAccount(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eFindHideAccount;
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == true && A.check_type == (uint)sysType).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item == null)
                {
                    tmp_item = new ScanItem();
                    // Hidden accounts form a Risk group with one child per account; reserve1,
                    // shown as the title, is what SysCheck_fix_items later matches to find the
                    // child to remove.
                    tmp_item.SType = ScanType.Risk;
                    tmp_item.Type = (uint)sysType;
                    tmp_item.DisplayName = lstScanResult[0].name;
                    tmp_item.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Risk).Count();
                    SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                }
                lstScanResult.ForEach(A =>
                   {
                       var tmp_2 = new ScanItem();
                       tmp_2.ParentKey = tmp_item.Key;
                       tmp_2.Type = A.check_type;
                       tmp_2.SType = tmp_item.SType;
                       tmp_2.DisplayName = A.reserve1;
                       tmp_2.Desc = A.desc;
                       tmp_2.Tag = A;
                       tmp_item.SubItems.Add(tmp_2);
                   });
                tmp_item.Count = tmp_item.SubItems.Count;
            }
        }
        #endregion
        #region 发现克隆账号
        void AddSysFindCloneAccount(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eFindCloneAccount;
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == true && A.check_type == (uint)sysType).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item == null)
                {
                    tmp_item = new ScanItem();
                    // Grouped like hidden accounts; on Windows FixedAllSysItem leaves this type
                    // out of repairs.
                    tmp_item.SType = ScanType.Risk;
                    tmp_item.Type = (uint)sysType;
                    tmp_item.DisplayName = lstScanResult[0].name;
                    tmp_item.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Risk).Count();
                    SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                }
                lstScanResult.ForEach(A =>
                   {
                       var tmp_2 = new ScanItem();
                       tmp_2.ParentKey = tmp_item.Key;
                       tmp_2.Type = A.check_type;
                       tmp_2.SType = tmp_item.SType;
                       tmp_2.DisplayName = A.reserve1;
                       tmp_2.Desc = A.desc;
                       tmp_2.Tag = A;
                       tmp_item.SubItems.Add(tmp_2);
                   });
                tmp_item.Count = tmp_item.SubItems.Count;
            }
        }
        #endregion

        #region 系统保护
        void AddSysCheckSystemProtect(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            // Takes every anomaly not handled by the five grouped methods above; each one becomes
            // its own top-level entry with no children.
            var tmp_lst = lstScanResult.Where(A =>
                        A.is_anomaly == true &&
                        A.check_type != (uint)Mvvm.SystemType.eQuerySessions &&
                        A.check_type != (uint)Mvvm.SystemType.eTaskScheduler &&
                        A.check_type != (uint)Mvvm.SystemType.eFindHideAccount &&
                        A.check_type != (uint)Mvvm.SystemType.eFindCloneAccount &&
                        A.check_type != (uint)Mvvm.SystemType.eCheckFileRights).ToList();
            lock (SystemScanItem)
            {
                tmp_lst.ForEach(A =>
                   {
                       var tmp_item = new ScanItem();
                       tmp_item.Type = A.check_type;
                       // These three check types are shown as Prompt; all others as Risk.
                       if (A.check_type == (uint)SystemType.SysHideFilesAndFiles || A.check_type == (uint)SystemType.SysIdleTimeout || A.check_type == (uint)SystemType.SysSSHTimeout)
                       {
                           tmp_item.SType = ScanType.Prompt;
                       }
                       else
                       {
                           tmp_item.SType = ScanType.Risk;
                       }
                       tmp_item.Type = A.check_type;
                       tmp_item.DisplayName = A.name;
                       tmp_item.Desc = A.desc;
                       tmp_item.Tag = A;

                       if (tmp_item.SType == ScanType.Risk)
                       {
                           // Risk entries go to index 0, so the newest comes first, and Prompt
                           // entries go after the last Risk entry. Entries are not merged: the
                           // same type in two batches yields two entries.
                           SystemScanItem.Insert(0, tmp_item);
                       }
                       else
                       {
                           var tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Risk).Count();
                           SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                       }
                   });

            }
        }
        #endregion
        #region 已忽略项
        void AddSystemIgnore(SystemCheckResult scanItem)
        {
            // Wraps one result for the list overload.
            AddSystemIgnore(new List<SystemCheckResult>() { scanItem });
        }

        void AddSystemIgnore(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null || lstScanResult.Count == 0)
            {
                return;
            }
            var tmp_lst = JsonHelper.FromJsonString<List<SystemCheckResult>>(JsonHelper.ToJsonString(lstScanResult));
            // The group is built on the Dispatcher; sysChk_ls_ignore and the stored-result load
            // call this from their RPC callbacks.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (SystemScanItem)
                {
                    var sysType = Mvvm.SystemType.eCheckIgnore;
                    var tmp_item = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                    // A single ignored group of type eCheckIgnore collects all batches and sits
                    // just before the Safety entry.
                    if (tmp_item == null)
                    {
                        tmp_item = new ScanItem();
                        tmp_item.SType = ScanType.Ignore;
                        tmp_item.Type = (uint)sysType;
                        tmp_item.DisplayName = "已忽略项";
                        tmp_item.SubItems = new ObservableCollection<ScanItem>();
                        int tmp_insert_index_1 = SystemScanItem.Where(U => U.SType == ScanType.Safety).Count();
                        tmp_insert_index_1 = SystemScanItem.Count - tmp_insert_index_1;
                        SystemScanItem.Insert(tmp_insert_index_1, tmp_item);
                    }
                    lstScanResult.ForEach(A =>
                    {
                        var tmp_2 = new ScanItem();
                        tmp_2.ParentKey = tmp_item.Key;
                        tmp_2.Type = A.check_type;
                        tmp_2.SType = tmp_item.SType;
                        // Task scheduler children are titled "[name] reserve1" and file-rights
                        // children "[name] desc"; every other type shows its name alone.
                        if (A.check_type == (uint)Mvvm.SystemType.eTaskScheduler)
                        {
                            tmp_2.DisplayName = "[" + A.name + "] " + A.reserve1;
                        }
                        else if (A.check_type == (uint)SystemType.eCheckFileRights)
                        {
                            tmp_2.DisplayName = "[" + A.name + "] " + A.desc;
                        }
                        else
                        {
                            tmp_2.DisplayName = A.name;
                        }
                        tmp_2.Tag = A;
                        tmp_item.SubItems.Add(tmp_2);
                    });
                    tmp_item.Count = tmp_item.SubItems.Count;
                }
            }));
        }
        #endregion
        #region 无系统问题
        void AddSystemSafeItem(List<SystemCheckResult> lstScanResult)
        {
            if (lstScanResult == null)
            {
                return;
            }
            // Keeps only results without an anomaly; each one becomes a child of the single Safety
            // group.
            lstScanResult = lstScanResult.Where(A => A.is_anomaly == false).ToList();
            if (lstScanResult.Count == 0)
            {
                return;
            }
            lock (SystemScanItem)
            {
                var sysType = Mvvm.SystemType.eCheckSafe;
                //无问题项：系统安全
                var tmp_item_1 = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item_1 == null)
                {
                    tmp_item_1 = new ScanItem();
                    tmp_item_1.SType = ScanType.Safety;
                    tmp_item_1.Type = (uint)sysType;
                    tmp_item_1.SubItems = new ObservableCollection<ScanItem>();
                    // The Safety group is appended at the end, which the insert positions of the
                    // other groups depend on.
                    SystemScanItem.Add(tmp_item_1);
                }

                lstScanResult.ForEach(A =>
                   {
                       var tmp_2 = new ScanItem();
                       tmp_2.ParentKey = tmp_item_1.Key;
                       tmp_2.Type = A.check_type;
                       tmp_2.SType = tmp_item_1.SType;
                       tmp_2.DisplayName = A.name;
                       tmp_2.Desc = A.desc;
                       tmp_2.Tag = A;
                       tmp_item_1.SubItems.Add(tmp_2);
                   });
                tmp_item_1.Count = tmp_item_1.SubItems.Count;
                // The title shows the child total: 12 children give "12项没有发现问题" (12 items without
                // problems).
                tmp_item_1.DisplayName = string.Format("{0}项没有发现问题", tmp_item_1.Count);
            }
        }

        void AddSystemSafeItem(ScanItem scanItem)
        {
            // Moves an entry removed by a repair into the Safety group; Ignore children and the
            // ignored group itself are skipped.
            if (scanItem.SType == ScanType.Ignore)
            {
                return;
            }
            var sysType = Mvvm.SystemType.eCheckSafe;
            if (scanItem.Type == (uint)Mvvm.SystemType.eCheckIgnore)
            {
                return;
            }
            lock (SystemScanItem)
            {
                //无问题项：系统安全
                var tmp_item_1 = SystemScanItem.Where(U => U.Type == (uint)sysType).FirstOrDefault();
                if (tmp_item_1 == null)
                {
                    tmp_item_1 = new ScanItem();
                    tmp_item_1.SType = ScanType.Safety;
                    tmp_item_1.Type = (uint)sysType;
                    tmp_item_1.SubItems = new ObservableCollection<ScanItem>();
                    SystemScanItem.Add(tmp_item_1);
                }
                var tmp_2 = new ScanItem();
                tmp_2.ParentKey = tmp_item_1.Key;
                tmp_2.Type = scanItem.Type;
                tmp_2.SType = tmp_item_1.SType;
                tmp_2.DisplayName = scanItem.DisplayName;
                // Four numeric check types get the text 正常 (normal); every other type gets 已开启
                // (enabled).
                if (scanItem.Type == 100 || scanItem.Type == 103 || scanItem.Type == 102 || scanItem.Type == 101)
                {
                    tmp_2.Desc = "正常";
                }
                else
                {
                    tmp_2.Desc = "已开启";
                }
                // The new child keeps the removed entry's Tag, so its result object stays
                // attached.
                tmp_2.Tag = scanItem.Tag;
                tmp_item_1.SubItems.Add(tmp_2);
                tmp_item_1.Count = tmp_item_1.SubItems.Count;
                tmp_item_1.DisplayName = string.Format("{0}项没有发现问题", tmp_item_1.Count);
            }
        }
        #endregion 
        #endregion



        #region 网页扫描
        private void DisposeWebScanResult(List<WebScanResult2> lstScanResult)
        {
            // An empty batch still leaves a list in place for the later steps that lock it.
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            // The lock covers only the copy and the queuing; the Add methods take the lock on
            // WebScanItem again when the queued action runs.
            lock (WebScanItem)
            {
                if (lstScanResult == null || lstScanResult.Count == 0)
                {
                    return;
                }

                // Groups are built from the list returned by PublicResource.Copy, not from the
                // caller's list.
                var lstTmp = PublicResource.Copy<List<WebScanResult2>>(lstScanResult);
                if (lstTmp == null || lstTmp.Count == 0)
                {
                    return;
                }

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    #region 问题项：webShell
                    AddWebShellItem(lstTmp);
                    #endregion
                    #region 问题项：恶意篡改（木马文件）
                    AddWebTrojanItem(lstTmp);
                    #endregion
                    #region 问题项：恶意篡改（黑链暗链）
                    AddWebAntiItem(lstTmp);
                    #endregion

                    #region 无问题项：Webhell及网页木马
                    // WebSafe results are not listed one by one; only their number is added to the
                    // WebSafe total.
                    int tmp_safe_count = lstTmp.Where(A => A.scan_result == (uint)WebType.WebSafe).Count();
                    AddWebSafeItem(tmp_safe_count);
                    #endregion

                    SetExistQuestion();
                }));
            }
        }
        #region webshell
        void AddWebShellItem(List<WebScanResult2> lstScanResult)
        {
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            if (lstScanResult == null)
            {
                return;
            }
            var webType = WebType.WebShell;
            // Filters the batch to one scan_result type; a batch without it returns before any
            // group is created.
            lstScanResult = lstScanResult.Where(A => A.scan_result == (uint)webType).ToList();

            if (lstScanResult == null || lstScanResult.Count == 0)
            {
                return;
            }
            lock (WebScanItem)
            {
                var item1 = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item1 == null)
                {
                    item1 = new ScanItem();
                    // Titles are set per type: WebShell shows 网页木马 (web trojan), WebTrojan 可疑外链
                    // (suspicious external link) and WebAnti 暗链黑链 (hidden or black links).
                    item1.DisplayName = "网页木马";
                    item1.Type = (uint)webType;
                    item1.SType = ScanType.Risk;
                    // Risk groups start loaded and expanded here; EnterResultPage sets expansion
                    // off and decides loading on the display copy.
                    item1.IsLoaded = true;
                    item1.IsExpend = true;
                    item1.SubItems = new ObservableCollection<ScanItem>();
                    // A new Risk group goes after the existing Risk entries.
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item1);
                }
                lstScanResult.ForEach(A =>
                    {
                        var item2 = new ScanItem();
                        item2.ParentKey = item1.Key;
                        // File names arrive as UTF-8 and are converted for display; the ignore,
                        // quarantine and fix handlers compare against this converted name.
                        item2.DisplayName = A.file_name.ConvertUTF8ToUnicode();
                        item2.Type = A.scan_result;
                        item2.SType = item1.SType;
                        // The detail text is desc for WebShell and WebAnti, but the type field for
                        // WebTrojan.
                        item2.Desc = A.desc;
                        item2.Tag = A;
                        item1.SubItems.Add(item2);
                    });
                item1.Count = item1.SubItems.Count;
            }
        }
        #endregion
        #region 网页木马
        void AddWebTrojanItem(List<WebScanResult2> lstScanResult)
        {
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            if (lstScanResult == null)
            {
                return;
            }
            var webType = WebType.WebTrojan;
            lstScanResult = lstScanResult.Where(A => A.scan_result == (uint)WebType.WebTrojan).ToList();
            if (lstScanResult == null || lstScanResult.Count == 0)
            {
                return;
            }
            lock (WebScanItem)
            {
                var item1 = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item1 == null)
                {
                    item1 = new ScanItem();
                    item1.DisplayName = "可疑外链";
                    item1.Type = (uint)webType;
                    item1.SType = ScanType.Risk;
                    item1.IsLoaded = true;
                    item1.IsExpend = true;
                    item1.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item1);
                }

                lstScanResult.ForEach(A =>
                    {
                        var item2 = new ScanItem();
                        item2.ParentKey = item1.Key;
                        item2.DisplayName = A.file_name.ConvertUTF8ToUnicode();
                        item2.Type = A.scan_result;
                        item2.SType = item1.SType;
                        // Unlike the other two web risk groups, the detail comes from the result's
                        // type field.
                        item2.Desc = A.type;
                        item2.Tag = A;
                        item1.SubItems.Add(item2);
                    });
                item1.Count = item1.SubItems.Count;
            }
        }
        #endregion
        #region 网页暗链
        void AddWebAntiItem(List<WebScanResult2> lstScanResult)
        {
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            if (lstScanResult == null)
            {
                return;
            }
            var webType = WebType.WebAnti;
            lstScanResult = lstScanResult.Where(A => A.scan_result == (uint)webType).ToList();
            if (lstScanResult == null || lstScanResult.Count == 0)
            {
                return;
            }
            lock (WebScanItem)
            {
                var item1 = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item1 == null)
                {
                    item1 = new ScanItem();
                    item1.DisplayName = "暗链黑链";
                    item1.Type = (uint)webType;
                    item1.SType = ScanType.Risk;
                    item1.IsLoaded = true;
                    item1.IsExpend = true;
                    item1.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item1);
                }

                lstScanResult.ForEach(A =>
                    {
                        var item2 = new ScanItem();
                        item2.ParentKey = item1.Key;
                        item2.DisplayName = A.file_name.ConvertUTF8ToUnicode();
                        item2.Type = A.scan_result;
                        item2.SType = item1.SType;
                        item2.Desc = A.desc;
                        item2.Tag = A;
                        item1.SubItems.Add(item2);
                    });
                item1.Count = item1.SubItems.Count;
            }
        }
        #endregion
        #region 无问题数量
        void AddWebSafeItem(int count)
        {
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            lock (WebScanItem)
            {
                var webType = WebType.WebSafe;
                var tmp_item_1 = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (tmp_item_1 == null)
                {
                    tmp_item_1 = new ScanItem();
                    tmp_item_1.Type = (uint)webType;
                    tmp_item_1.SType = ScanType.Safety;
                    // Tag holds the running total as an int starting at 0; this entry has no
                    // children.
                    tmp_item_1.IsLoaded = true;
                    tmp_item_1.Tag = 0;
                    WebScanItem.Add(tmp_item_1);
                }
                //当前数量
                tmp_item_1.Tag = Convert.ToInt32(tmp_item_1.Tag.ToString()) + count;
                // Running total: a Tag of 480 plus a count of 20 becomes 500, and the title reads
                // "500个文件没有发现问题" (500 files without problems).
                tmp_item_1.DisplayName = string.Format("{0}个文件没有发现问题", tmp_item_1.Tag.ToString());
                // While the display copy exists, its WebSafe entry is created or retitled so both
                // lists show the same total.
                if (BindWebScanItem == null)
                {
                    return;
                }
                var tmp_2_item = BindWebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (tmp_2_item == null)
                {
                    tmp_2_item = ScanItem.Clone(tmp_item_1);
                    BindWebScanItem.Add(tmp_2_item);
                }
                tmp_2_item.DisplayName = tmp_item_1.DisplayName;
            }
        }

        void AddWebAbnormal(string msg)
        {
            if (WebScanItem == null)
            {
                WebScanItem = new ObservableCollection<ScanItem>();
            }
            lock (WebScanItem)
            {
                var webType = WebType.WebAbnormal;
                // Adds a Prompt entry carrying an error text; every call adds a new entry, even
                // with the same message.
                var tmp_item_1 = new ScanItem();
                tmp_item_1.Type = (uint)webType;
                tmp_item_1.SType = ScanType.Prompt;
                tmp_item_1.IsLoaded = true;
                tmp_item_1.Tag = 0;
                tmp_item_1.DisplayName = msg;
                WebScanItem.Add(tmp_item_1);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// 计算进度增量
        /// </summary>
        int CalProgressValue(int uintValue = 1)
        {
            // Without a preview the step is uintValue while the bar is below half its max, then 0:
            // at 4999 of 10000 a batch of 3 still adds 3, at 5000 it adds nothing.
            if (!DynamicInfo.PreviewState)
            {
                if (DynamicInfo.ProgressValue * 2 < DynamicInfo.ProgressMaxValue)
                {
                    return uintValue;
                }
                return 0;
            }
            // Once every previewed item is counted, or the bar is full, the bar stops moving.
            if (DynamicInfo.PreviewCount == DynamicInfo.ScanCount)
            {
                return 0;
            }
            if (DynamicInfo.ProgressMaxValue == DynamicInfo.ProgressValue)
            {
                return 0;
            }
            // Spreads what is left of the bar over the items still expected: max 10000, value
            // 2000, 1000 previewed, 200 scanned and a batch of 10 give 8000 / 800 * 10 = 100.
            // Callers add this before raising ScanCount, so the batch is still counted as
            // remaining.
            double tmp_step = (double)(DynamicInfo.ProgressMaxValue - DynamicInfo.ProgressValue) / (DynamicInfo.PreviewCount - DynamicInfo.ScanCount);
            tmp_step *= uintValue;
            return Convert.ToInt32(tmp_step);
        }

        void start_system_check()
        {
            // A cancel (State 2) that came first keeps the system check from starting.
            if (DynamicInfo.State == 2)
            {
                return;
            }
            DynamicInfo.ScanMsg = "正在进行巡检...";
            DynamicInfo.ScanMsg2 = "正在进行巡检，请稍候...";
            var tmp_scan = new SystemCheck();
            tmp_scan.start_system_check += new start_system_check_delegate(SysCheck_start_system_check);
            tmp_scan.start_system_check_end += new start_system_check_end_delegate(SysCheck_start_system_check_end);
            // Results arrive in batches; the end callback moves on to the system ignore list.
            tmp_scan.call_start_system_check_async(this.hids);
        }

        void SysCheck_start_system_check(SystemCheckResult[] sr, ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2 || sr == null || sr.Length == 0)
            {
                return;
            }
            DynamicInfo.ScanMsg2 = "正在扫描：" + sr[0].name;
            // The step is computed with ScanCount from before this batch.
            DynamicInfo.ProgressValue += CalProgressValue(sr.Length);
            DynamicInfo.ScanCount += sr.Length;
            if (DynamicInfo.PreviewState)
            {
                DynamicInfo.ScanMsg = string.Format("正在进行巡检({0} / {1})...", DynamicInfo.ScanCount, DynamicInfo.PreviewCount);
            }
            // Each batch is grouped at once, so problems show up while the scan is running.
            DisposeSysScanResult(sr.ToList());
        }

        void SysCheck_start_system_check_end(ECR ec, object user_param)
        {
            // A cancel sets both ScanSorce -1 and State 2, so either check stops the chain here.
            if (DynamicInfo.ScanSorce == -1)
            {
                return;
            }
            if (DynamicInfo.State == 2)
            {
                return;
            }
            DynamicInfo.ScanMsg2 = "正在获取系统忽略项...";
            var tmp_scan = new SystemCheck();
            tmp_scan.ls_ignore += new ls_ignore_delegate(sysChk_ls_ignore);
            tmp_scan.ls_ignore_end += new ls_ignore_end_delegate(sysChk_ls_ignore_end);
            tmp_scan.call_ls_ignore_async(this.hids);
        }

        void sysChk_ls_ignore(SystemCheckResult[] items, ECR ec, object user_param)
        {
            // During a new scan, ignored system items are added as each batch arrives.
            if (DynamicInfo.State == 2 || items == null || items.Length == 0)
            {
                return;
            }
            DynamicInfo.ScanMsg2 = "获取系统忽略列表...";
            AddSystemIgnore(items.ToList());
        }

        void sysChk_ls_ignore_end(ECR ec, object user_param)
        {
            // A failed ignore-list call ends the scan as interrupted (-1) and shows what was
            // gathered; the web scan is skipped.
            if (!(bool)ec)
            {
                DynamicInfo.ScanSorce = -1;
                ScanStateChange();
                //重置结果展示列表;
                EnterResultPage();
                return;
            }
            if (DynamicInfo.State == 2)
            {
                return;
            }
            // The web scan is started from the Dispatcher after the progress text is refreshed.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (DynamicInfo.PreviewState)
                    {
                        DynamicInfo.ScanMsg = string.Format("正在进行巡检({0} / {1})...", DynamicInfo.ScanCount, DynamicInfo.PreviewCount);
                    }
                    start_web_scan();
                }));
        }

        void start_web_scan()
        {
            if (DynamicInfo.State == 2)
            {
                return;
            }
            var tmp_scan = new JRpc.WebScan.WebScan();
            tmp_scan.start_scan2 += ScanShell_start_scan;
            tmp_scan.start_scan2_end += new start_scan2_end_delegate(ScanShell_start_scan_end);
            // Web results arrive in batches at ScanShell_start_scan; ScanShell_start_scan_end
            // scores the scan and loads the web lists.
            tmp_scan.call_start_scan2_async(this.hids);

        }

        void ScanShell_start_scan(WebScanResult2[] so, ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2 || so == null || so.Length == 0)
            {
                return;
            }
            // The progress line shows the first file of the batch.
            DynamicInfo.ScanMsg2 = "正在扫描：" + so[0].file_name.ConvertUTF8ToUnicode();

            DynamicInfo.ProgressValue += CalProgressValue(so.Length);

            DynamicInfo.ScanCount += so.Length;
            if (DynamicInfo.PreviewState)
            {
                DynamicInfo.ScanMsg = string.Format("正在进行巡检({0} / {1})...", DynamicInfo.ScanCount, DynamicInfo.PreviewCount);
            }
            DisposeWebScanResult(so.ToList());
        }

        void ScanShell_start_scan_end(ECR ecr, object user_param)
        {
            // An interrupted scan stops here without scoring.
            if (DynamicInfo.ScanSorce == -1)
            {
                return;
            }

            Dispatcher.BeginInvoke(new Action(() =>
                {
                    DynamicInfo.ScanMsg2 = "正在设置巡检分数，请稍候...";
                    // The score is computed and saved before the end result is checked, so even a
                    // failed web scan stores a score.
                    SetScore(() =>
                    {
                        // The bar is filled whatever the outcome.
                        DynamicInfo.ProgressValue = DynamicInfo.ProgressMaxValue;
                        if (!(bool)ecr)
                        {
                            // ERR_SCAN_INVOKE still reaches the result page through the ignore
                            // list, with the error text added as a Prompt entry; any other failure
                            // ends as interrupted (-1).
                            if (ecr.Equals(ec.T_M_SERVER_AGENT.M_SCAN_WEB_SHELL_MODULE.I_SCAN_WEB_SHELL.e.ERR_SCAN_INVOKE))
                            {
                                var words = ecr.Desc();
                                AddWebAbnormal(words);
                                call_ls_ignore();
                                return;
                            }
                            DynamicInfo.ScanSorce = -1;
                            EnterResultPage();
                            return;
                        }
                        if (DynamicInfo.State == 2)
                        {
                            return;
                        }
                        // A scan with no web results still gets a WebSafe entry, with a total of
                        // 0.
                        if (WebScanItem.Count == 0)
                        {
                            AddWebSafeItem(0);
                        }
                        call_ls_ignore();
                    });
                }));

        }

        #region 网页扫描 获取忽略列表
        /// <summary>
        /// Collects ignored web files over the ls_ignore2 batches; created in call_ls_ignore and
        /// set to null once the group is built.
        /// </summary>
        private List<WebScanFileInfo2> tmp_ignore_files { get; set; }
        void call_ls_ignore()
        {
            if (DynamicInfo.State == 2)
            {
                return;
            }
            DynamicInfo.ScanMsg2 = "正在获取忽略列表...";
            // Created before the call so that the batch callbacks have a list to add to and lock.
            tmp_ignore_files = new List<WebScanFileInfo2>();
            var tmp_scan = new JRpc.WebScan.WebScan();
            tmp_scan.ls_ignore2 += new ls_ignore2_delegate(ScanShell_ls_ignore);
            tmp_scan.ls_ignore2_end += new ls_ignore2_end_delegate(ScanShell_ls_ignore_end);
            tmp_scan.call_ls_ignore2_async(this.hids);
        }

        private void ScanShell_ls_ignore(WebScanFileInfo2[] items, ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2 || items == null || items.Length == 0)
            {
                return;
            }
            lock (tmp_ignore_files)
            {
                tmp_ignore_files.AddRange(items.ToList());
                // Repeated entries are removed with Distinct, using the equality of
                // WebScanFileInfo2, after each batch.
                tmp_ignore_files = tmp_ignore_files.Distinct().ToList();
            }
        }

        private void ScanShell_ls_ignore_end(ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2)
            {
                return;
            }
            if (tmp_ignore_files == null)
            {
                tmp_ignore_files = new List<WebScanFileInfo2>();
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (tmp_ignore_files)
                {
                    // Building the group, nulling the buffer and starting the quarantine list run
                    // in one Dispatcher action, so the next step starts with the ignored group in
                    // place.
                    AddWebIgnItem(tmp_ignore_files);
                    tmp_ignore_files = null;
                    call_ls_fixed();
                }
            }));
        }
        #endregion
        #region 网页扫描 获取隔离列表
        /// <summary>
        /// Same lifecycle as tmp_ignore_files, for the quarantined files from ls_fixed2.
        /// </summary>
        private List<WebScanFileInfo2> tmp_lst_fixed_file { get; set; }
        void call_ls_fixed()
        {
            if (DynamicInfo.State == 2)
            {
                return;
            }
            DynamicInfo.ScanMsg2 = "正在获取隔离列表...";
            tmp_lst_fixed_file = new List<WebScanFileInfo2>();
            var tmp_scan = new JRpc.WebScan.WebScan();
            tmp_scan.ls_fixed2 += new ls_fixed2_delegate(ScanShell_ls_fixed);
            tmp_scan.ls_fixed2_end += new ls_fixed2_end_delegate(ScanShell_ls_fixed_end);
            tmp_scan.call_ls_fixed2_async(this.hids);
        }

        private void ScanShell_ls_fixed(WebScanFileInfo2[] items, ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2 || items == null || items.Length == 0)
            {
                return;
            }
            lock (tmp_lst_fixed_file)
            {
                tmp_lst_fixed_file.AddRange(items.ToList());
            }
        }

        private void ScanShell_ls_fixed_end(ECR ec, object user_param)
        {
            if (DynamicInfo.State == 2)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                lock (tmp_lst_fixed_file)
                {
                    AddWebInsulateItem(tmp_lst_fixed_file);
                    tmp_lst_fixed_file = null;
                    // Last step of both the scan chain and the detail-view chain.
                    EnterResultPage();
                }
            }));
        }
        #endregion
        /// <summary>
        /// 加载忽略项
        /// </summary>
        /// <param name="file"></param>
        void AddWebIgnItem(string file)
        {
            // Empty names are dropped before the list overload runs.
            if (string.IsNullOrEmpty(file))
            {
                return;
            }
            AddWebIgnItem(new List<string>() { file });
        }
        void AddWebIgnItem(List<string> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }
            var webType = WebType.WebIgnore;
            ScanItem item = null;
            lock (WebScanItem)
            {
                item = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item == null)
                {
                    item = new ScanItem();
                    item.DisplayName = "已忽略项";
                    item.Type = (uint)webType;
                    item.SType = ScanType.Ignore;
                    item.IsLoaded = true;
                    item.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item);
                }
                // Names already in the group are dropped case-insensitively, and RemoveAll changes
                // the caller's list; repeats inside files itself are both added.
                files.RemoveAll(U => item.SubItems.Select(A => A.DisplayName.ToLower()).Contains(U.ToLower()));
                files.ForEach(A =>
                {
                    item.SubItems.Add(new ScanItem()
                           {
                               ParentKey = item.Key,
                               DisplayName = A,
                               SType = ScanType.Ignore,
                               Type = (uint)webType
                           });
                });
                item.Count = item.SubItems.Count;
            }
            // The display copy is only updated when it exists.
            if (BindWebScanItem == null)
            {
                return;
            }
            lock (BindWebScanItem)
            {
                var bindItem = BindWebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (bindItem == null)
                {
                    // When the display list lacks the group, the whole updated group is cloned in;
                    // otherwise only the new files are appended.
                    bindItem = ScanItem.Clone(item);
                    int tmp_insert_index = BindWebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    BindWebScanItem.Insert(tmp_insert_index, bindItem);
                }
                else
                {
                    if (bindItem.SubItems == null)
                    {
                        bindItem.SubItems = new ObservableCollection<ScanItem>();
                    }
                    files.ForEach(A =>
                    {
                        bindItem.SubItems.Add(new ScanItem()
                        {
                            ParentKey = bindItem.Key,
                            DisplayName = A,
                            SType = ScanType.Ignore,
                            Type = (uint)webType
                        });
                    });
                }
                bindItem.Count = bindItem.SubItems.Count;
            }
        }

        void AddWebIgnItem(WebScanFileInfo2 file)
        {
            if (file == null)
            {
                return;
            }
            AddWebIgnItem(new List<WebScanFileInfo2>() { file });
        }
        void AddWebIgnItem(List<WebScanFileInfo2> files)
        {
            if (files == null || files.Count == 0)
            {
                return;
            }
            var webType = WebType.WebIgnore;
            ScanItem item = null;
            lock (WebScanItem)
            {
                item = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item == null)
                {
                    item = new ScanItem();
                    item.DisplayName = "已忽略项";
                    item.Type = (uint)webType;
                    item.SType = ScanType.Ignore;
                    item.IsLoaded = true;
                    item.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item);
                }
                // Same case-insensitive check against the converted names; the added children keep
                // the file info as Tag.
                files.RemoveAll(U => item.SubItems.Select(A => A.DisplayName.ToLower())
                    .Contains(U.file_name.ConvertUTF8ToUnicode().ToLower()));
                files.ForEach(A =>
                {
                    item.SubItems.Add(new ScanItem()
                           {
                               ParentKey = item.Key,
                               DisplayName = A.file_name.ConvertUTF8ToUnicode(),
                               SType = ScanType.Ignore,
                               Type = (uint)webType,
                               Tag = A
                           });
                });
                item.Count = item.SubItems.Count;
            }
            if (BindWebScanItem == null)
            {
                return;
            }
            lock (BindWebScanItem)
            {
                var bindItem = BindWebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (bindItem == null)
                {
                    bindItem = ScanItem.Clone(item);
                    int tmp_insert_index = BindWebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    BindWebScanItem.Insert(tmp_insert_index, bindItem);
                }
                else
                {
                    if (bindItem.SubItems == null)
                    {
                        bindItem.SubItems = new ObservableCollection<ScanItem>();
                    }
                    files.ForEach(A =>
                    {
                        // Each display child is cloned from the master child whose Tag is this
                        // same file info object.
                        bindItem.SubItems.Add(ScanItem.Clone(item.SubItems.First(B => B.Tag == A)));
                    });
                }
                bindItem.Count = bindItem.SubItems.Count;
            }
        }
        void AddWebInsulateItem(WebScanFileInfo2 webResult)
        {
            if (webResult == null)
            {
                return;
            }
            AddWebInsulateItem(new List<WebScanFileInfo2>() { webResult });
        }
        void AddWebInsulateItem(List<WebScanFileInfo2> webResult)
        {
            if (webResult == null || webResult.Count == 0)
            {
                return;
            }
            var webType = WebType.WebInsulate;
            ScanItem item;
            lock (WebScanItem)
            {
                item = WebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (item == null)
                {
                    item = new ScanItem();
                    // The quarantine group, titled 已修复项 (fixed items), sits after the Risk
                    // entries; its children take their Type from each file info.
                    item.DisplayName = "已修复项";
                    item.Type = (uint)webType;
                    item.SType = ScanType.Insulate;
                    item.IsLoaded = true;
                    item.SubItems = new ObservableCollection<ScanItem>();
                    int tmp_insert_index = WebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    WebScanItem.Insert(tmp_insert_index, item);
                }
                webResult.RemoveAll(U => item.SubItems.Select(A => A.DisplayName.ToLower())
                    .Contains(U.file_name.ConvertUTF8ToUnicode().ToLower()));
                webResult.ForEach(A =>
                {
                    item.SubItems.Add(new ScanItem()
                    {
                        ParentKey = item.Key,
                        DisplayName = A.file_name.ConvertUTF8ToUnicode(),
                        Type = A.type,
                        SType = ScanType.Insulate,
                        Tag = A
                    });
                });
                item.Count = item.SubItems.Count;
            }
            if (BindWebScanItem == null)
            {
                return;
            }
            lock (BindWebScanItem)
            {
                var bindItem = BindWebScanItem.Where(A => A.Type == (uint)webType).FirstOrDefault();
                if (bindItem == null)
                {
                    bindItem = ScanItem.Clone(item);
                    int tmp_insert_index = BindWebScanItem.Where(A => A.SType == ScanType.Risk).Count();
                    BindWebScanItem.Insert(tmp_insert_index, bindItem);
                }
                else
                {
                    if (bindItem.SubItems == null)
                    {
                        bindItem.SubItems = new ObservableCollection<ScanItem>();
                    }
                    webResult.ForEach(A =>
                    {
                        // New display children are inserted at index 0, so they come first and a
                        // batch shows in reverse order, while the master group appends.
                        bindItem.SubItems.Insert(0, ScanItem.Clone(item.SubItems.First(B => B.Tag == A)));
                    });
                }
                bindItem.Count = bindItem.SubItems.Count;
            }
        }
        /// <summary>
        /// 设置扫描分数
        /// </summary>
        void SetScore(Action callBack = null)
        {
            // Recounts problems from the current lists, scores them and stores the score on the
            // agent.
            int tmp_problem_count = 0;
            #region 系统项
            if (SystemScanItem != null)
            {
                // System problems count entries whose SType has numeric value 0: one for each
                // entry without children, otherwise one for each child. Two single entries and a
                // group of three give 5.
                tmp_problem_count += SystemScanItem.Where(A => (UInt32)A.SType == 0 && (A.SubItems == null || A.SubItems.Count == 0)).Count();
                tmp_problem_count += SystemScanItem.Where(A => (UInt32)A.SType == 0 && A.SubItems != null && A.SubItems.Count > 0).
                    Sum(A => A.SubItems.Count);
            }
            #endregion
            #region 网页项
            if (WebScanItem != null)
            {
                // Web problems are the children of all Risk groups.
                tmp_problem_count += WebScanItem.Where(A => A.SType == ScanType.Risk).Sum(A => A.SubItems.Count);
            }
            #endregion

            // QuestionCount is replaced by this recount.
            DynamicInfo.QuestionCount = tmp_problem_count;
            int int_score = 0;
            if (DynamicInfo.State == 2)
            {
                // A cancelled scan (State 2) stores -1.
                int_score = -1;
            }
            else
            {
                // No problems or no scanned items give the full 100; otherwise the truncated share
                // of clean items, so 1000 items and 37 problems give 96, floored at 0.
                if (tmp_problem_count == 0 || DynamicInfo.ScanCount == 0)
                {
                    int_score = SubCount;
                }
                else
                {
                    int_score = (int)((double)(DynamicInfo.ScanCount - tmp_problem_count) / (double)DynamicInfo.ScanCount * 100);
                }
                int_score = int_score < 0 ? 0 : int_score;
            }
            DynamicInfo.ScanSorce = int_score;

            ScanStateChange();
            SetExistQuestion();

            // In the default unchecked context -1 is sent as 4294967295, which the stored-result
            // load reads back as -1.
            var tmp_web = new WebScan();
            tmp_web.set_scan_result_end += (ecr, user_para) =>
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if ((bool)ecr)
                        {
                            // Only when the save succeeds and MainWindowType is 2 or 3 is the
                            // cached server record given the score and a text label.
                            if (CommonResource.MainWindowType == 2 || CommonResource.MainWindowType == 3)
                            {
                                var tmp_machine = CommonResource.GetServer(this.ServerKey);
                                if (tmp_machine != null)
                                {
                                    tmp_machine.scanScore = int_score.ToString();
                                    switch (int_score)
                                    {
                                        case -3:
                                            tmp_machine.scanDesc = "巡检中";
                                            break;
                                        case -2:
                                            tmp_machine.scanDesc = "未巡检";
                                            break;
                                        case -1:
                                            tmp_machine.scanDesc = "巡检中断";
                                            break;
                                        default:
                                            tmp_machine.scanDesc = tmp_machine.scanScore;
                                            break;
                                    }
                                }
                            }
                        }
                        // The callback runs on the Dispatcher whether or not the save succeeded.
                        if (callBack != null)
                        {
                            callBack();
                        }
                    }));
            };
            tmp_web.call_set_scan_result_async(this.hids, (UInt32)int_score, (UInt32)DynamicInfo.ScanCount, (UInt32)tmp_problem_count);
        }
        #region 扫描事件
        void RemoveSysItem(ScanItem item, bool isAddSysSafeItem = false)
        {
            if (item == null)
            {
                return;
            }
            ScanItem tmpParentItem = null;
            // An item whose ParentKey is "-1" is looked up among the top-level entries by its own
            // Key and removed whole.
            if (item.ParentKey == "-1")
            {
                tmpParentItem = SystemScanItem.Where(A => A.Key == item.Key).FirstOrDefault();
            }

            if (tmpParentItem != null)
            {
                SystemScanItem.Remove(tmpParentItem);
                // With isAddSysSafeItem set, the removed entry is moved into the Safety group.
                if (isAddSysSafeItem)
                {
                    AddSystemSafeItem(tmpParentItem);
                }
                return;
            }
            // Otherwise the child is removed from its parent, and the parent is removed, and moved
            // to Safety if asked, only when its last child is gone.
            tmpParentItem = SystemScanItem.Where(A => A.Key == item.ParentKey).FirstOrDefault();
            if (tmpParentItem == null)
            {
                return;
            }
            var tmpSubItem = tmpParentItem.SubItems.Where(A => A.Key == item.Key).FirstOrDefault();
            tmpParentItem.SubItems.Remove(tmpSubItem);
            tmpParentItem.Count = tmpParentItem.SubItems.Count;
            if (tmpParentItem.SubItems.Count == 0)
            {
                SystemScanItem.Remove(tmpParentItem);
                if (isAddSysSafeItem)
                {
                    AddSystemSafeItem(tmpParentItem);
                }
            }
        }
        void RemoveWebItem(ScanItem item)
        {
            if (item == null || WebScanItem == null)
            {
                return;
            }
            // The child is found through its parent's Key; an empty parent group is removed from
            // WebScanItem.
            var tmpParentItem = WebScanItem.Where(A => A.Key == item.ParentKey).FirstOrDefault();
            if (tmpParentItem == null)
            {
                return;
            }
            var tmpSubItem2 = tmpParentItem.SubItems.Where(A => A.Key == item.Key).FirstOrDefault();
            tmpParentItem.SubItems.Remove(tmpSubItem2);
            tmpParentItem.Count = tmpParentItem.SubItems.Count;
            if (tmpParentItem.SubItems.Count == 0)
            {
                WebScanItem.Remove(tmpParentItem);
            }
        }
        void RemoveBindWebItem(ScanItem item)
        {
            if (item == null || BindWebScanItem == null)
            {
                return;
            }
            var tmpParentItem = BindWebScanItem.Where(A => A.Key == item.ParentKey).FirstOrDefault();
            if (tmpParentItem == null)
            {
                return;
            }

            var tmpSubItem2 = tmpParentItem.SubItems.Where(A => A.Key == item.Key).FirstOrDefault();
            tmpParentItem.SubItems.Remove(tmpSubItem2);
            // The count comes from the WebScanItem group while it still exists, so a trimmed group
            // reports its full size; RemoveWebItem must run first for that count to be current.
            var tmp_parent_item_2 = WebScanItem.Where(A => A.Key == item.ParentKey).FirstOrDefault();
            if (tmp_parent_item_2 != null)
            {
                tmpParentItem.Count = tmp_parent_item_2.Count;
            }
            else
            {
                tmpParentItem.Count = tmpParentItem.SubItems.Count;
            }
            // A fully loaded group disappears when empty; a trimmed group asks LoadingMore for
            // more children once 20 or fewer are shown, such as after 80 of 100 are removed.
            if (tmpParentItem.IsLoaded && tmpParentItem.SubItems.Count == 0)
            {
                BindWebScanItem.Remove(tmpParentItem);
            }
            if (!tmpParentItem.IsLoaded && tmpParentItem.SubItems.Count <= 20)
            {
                LoadingMore(tmpParentItem.Type.ToString());
            }
        }

        #region 移除已忽略项
        void RemoveWebIgnItem()
        {
            // Drops the whole ignored group from both lists on the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (WebScanItem != null)
                    {
                        var tmp_item = WebScanItem.Where(A => A.Type == (uint)WebType.WebIgnore).FirstOrDefault();
                        if (tmp_item != null)
                        {
                            WebScanItem.Remove(tmp_item);
                        }
                    }
                    if (BindWebScanItem != null)
                    {
                        var tmp_item = BindWebScanItem.Where(A => A.Type == (uint)WebType.WebIgnore).FirstOrDefault();
                        if (tmp_item != null)
                        {
                            BindWebScanItem.Remove(tmp_item);
                        }
                    }
                }));
        }
        #endregion

        #region 移除已隔离项
        void RemoveWebInsulateItem()
        {
            // Drops the whole quarantine group from both lists on the Dispatcher.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (WebScanItem != null)
                {
                    var tmp_item = WebScanItem.Where(A => A.Type == (uint)WebType.WebInsulate).FirstOrDefault();
                    if (tmp_item != null)
                    {
                        WebScanItem.Remove(tmp_item);
                    }
                }
                if (BindWebScanItem != null)
                {
                    var tmp_item = BindWebScanItem.Where(A => A.Type == (uint)WebType.WebInsulate).FirstOrDefault();
                    if (tmp_item != null)
                    {
                        BindWebScanItem.Remove(tmp_item);
                    }
                }
            }));
        }
        #endregion

        void FixedAll()
        {
            //问题项全部勾选
            WebScanItem.ToList().ForEach(A =>
                {
                    // Every child of every web Risk group is checked before the trojan
                    // confirmation.
                    if (A.SType == ScanType.Risk)
                    {
                        A.SubItems.ToList().ForEach(U =>
                            {
                                U.IsChecked = true;
                            });
                    }
                });

            // The system and then the web repairs run only if the dialog is confirmed or no
            // WebTrojan items exist.
            ShowDialogWebTrojan((tmp_flag) =>
                {
                    if (!tmp_flag)
                    {
                        return;
                    }
                    ExecFixedAll();
                });
        }
        #region 一键修复
        public void FixedWebItemByType(WebType eType)
        {
            WebScanItem.ToList().ForEach(A =>
            {
                if (A.SType == ScanType.Risk)
                {
                    // Children of the chosen type are checked and those of every other Risk group
                    // unchecked, so only that type is sent for repair.
                    var tmp_flag_checked = A.Type == (uint)eType;
                    A.SubItems.ToList().ForEach(U =>
                    {
                        U.IsChecked = tmp_flag_checked;
                    });
                }
            });
            //网页木马需要确认
            if (eType == WebType.WebTrojan)
            {
                // WebTrojan repairs need confirmation; after the dialog the checked state is read
                // again, and nothing runs if no child is still checked.
                Action<bool> tmp_call_back = (tmp_flag) =>
                    {
                        if (!tmp_flag)
                        {
                            return;
                        }
                        var tmp_2 = WebScanItem.Where(A => A.SType == ScanType.Risk && A.Type == (uint)eType).FirstOrDefault();
                        if (tmp_2 == null || tmp_2.SubItems == null || tmp_2.SubItems.Count == 0)
                        {
                            return;
                        }
                        if (tmp_2.SubItems.Where(A => A.IsChecked).Count() == 0)
                        {
                            return;
                        }
                        ExecFixedAll(false);
                    };
                ShowDialogWebTrojan(tmp_call_back);
                return;
            }
            // Repairs by type skip the system repair step.
            ExecFixedAll(false);
        }

        void ShowDialogWebTrojan(Action<bool> callBack)
        {
            var tmp_web_item = WebScanItem.Where(A => A.Type == ((UInt32)WebType.WebTrojan)).FirstOrDefault();
            // With no WebTrojan items the callback gets true at once, without a dialog.
            if (tmp_web_item == null || tmp_web_item.SubItems == null || tmp_web_item.SubItems.Count == 0)
            {
                callBack(true);
                return;
            }
            var tmp_web_vm = new FixedWebTrojanVM(tmp_web_item.SubItems.ToList());
            DialogHelper.ShowDialog(tmp_web_vm, new FixedWebTrojan(), (dialogResult) =>
                {
                    // A closed or cancelled dialog passes false.
                    if (!dialogResult.HasValue || !dialogResult.Value)
                    {
                        callBack(false);
                        return;
                    }

                    callBack(true);
                });
        }


        void ExecFixedAll(bool isSystemFixed = true)
        {
            // The display copy is dropped during a repair, so the Add and Remove helpers only
            // update WebScanItem until EnterResultPage rebuilds it.
            BindWebScanItem = null;
            State = 1;
            // Phase 3 marks a repair; the bar max is the problem count and each repaired result
            // adds one.
            DynamicInfo.State = 3;
            DynamicInfo.ProgressValue = 0;
            DynamicInfo.ProgressMaxValue = DynamicInfo.QuestionCount;
            DynamicInfo.ScanMsg = "正在进行修复，请稍候...";
            if (isSystemFixed)
            {
                DynamicInfo.ScanMsg2 = "正在修复：服务器安全项...";
                FixedAllSysItem();
            }
            else
            {
                DynamicInfo.ScanMsg2 = "正在修复网站安全检查项...";
                FixedAllWebItem();
            }
        }

        void FixedAllSysItem()
        {
            // Repairs cover Risk entries except sessions, the ignored and Safety groups and, on
            // Windows, cloned accounts.
            var tmp_array = SystemScanItem.Where(A => A.SType == ScanType.Risk).ToList();
            var tmp_check_type = new List<UInt32>() { 
                (UInt32)SystemType.eQuerySessions,
                (UInt32)SystemType.eCheckIgnore,
                (UInt32)SystemType.eCheckSafe
            };
            if (base.Server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                tmp_check_type.Add((UInt32)SystemType.eFindCloneAccount);
            }
            tmp_array = tmp_array.Where(A => !tmp_check_type.Contains(A.Type)).ToList();

            if (tmp_array == null || tmp_array.Count == 0)
            {
                // With nothing to repair on the system side, the web repairs start straight away.
                FixedAllWebItem();
                return;
            }
            var tmp_para_lst = new List<SystemCheckResult>();
            // Grouped entries send each child's result and single entries their own; Tags that are
            // not a SystemCheckResult are then dropped.
            tmp_array.ForEach(A =>
                {
                    if (A.SubItems != null && A.SubItems.Count > 0)
                    {
                        A.SubItems.ToList().ForEach(U =>
                            {
                                tmp_para_lst.Add(U.Tag as SystemCheckResult);
                            });
                    }
                    else
                    {
                        tmp_para_lst.Add(A.Tag as SystemCheckResult);
                    }
                });
            tmp_para_lst.RemoveAll(A => A == null);
            var tmp_web = new SystemCheck();
            tmp_web.fix_items += new fix_items_delegate(SysCheck_fix_items);
            tmp_web.fix_items_end += new fix_items_end_delegate(SysCheck_fix_items_end);
            // Repaired results come back in batches; the end callback starts the web repairs
            // whether or not the system repair succeeded.
            tmp_web.call_fix_items_async(this.hids, tmp_para_lst.ToArray());
        }

        void SysCheck_fix_items(SystemCheckResult[] result, ECR ec, object user_param)
        {
            if (result == null || result.Length == 0)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    DynamicInfo.ProgressValue += result.Length;
                    DynamicInfo.ScanMsg2 = "正在修复：" + result[0].name;
                    result.ToList().ForEach(A =>
                        {
                            ScanItem item = null;
                            // Hidden accounts are removed one child at a time by account name;
                            // every other type loses its whole entry, and SendNotify updates the
                            // matching feature state.
                            if (A.check_type == (UInt32)SystemType.eFindHideAccount)
                            {
                                item = SystemScanItem.Where(U => U.Type == A.check_type).FirstOrDefault().SubItems.Where(U => U.DisplayName == A.reserve1).FirstOrDefault();
                                RemoveSysItem(item, true);
                            }
                            else
                            {
                                item = SystemScanItem.Where(U => U.Type == (UInt32)A.check_type).FirstOrDefault();
                                RemoveSysItem(item, true);
                                SendNotify((Mvvm.SystemType)A.check_type);
                            }
                        });
                }));
        }

        void SysCheck_fix_items_end(ECR ec, object user_param)
        {
            // Runs whatever ec reports.
            FixedAllWebItem();
        }

        #region 移除网页巡检
        /// <summary>
        /// Queue of pending web fix batches; each fix_items2 end callback sends the next one until
        /// the queue is empty.
        /// </summary>
        private List<JRpc.WebScan.WebScanFileInfo2[]> LstFixWeb { get; set; }
        /// <summary>
        /// 隔离所有
        /// </summary>
        void FixedAllWebItem()
        {
            var tmp_array = WebScanItem.Where(A => A.SType == ScanType.Risk).ToList();
            if (tmp_array == null || tmp_array.Count == 0)
            {
                // With no Risk groups, the end handler is called directly with a success result
                // and goes on to the score and the result page.
                ScanShell_fix_items_end(new ECR((uint)0, true), null);
                return;
            }
            var tmp_para_lst = new List<WebScanFileInfo2>();
            tmp_array.ForEach(A =>
                {
                    // Only checked children are sent, with the file name from the original scan
                    // result and the scan type as type.
                    A.SubItems.Where(U => U.IsChecked).ToList().ForEach(U =>
                        {
                            tmp_para_lst.Add(new WebScanFileInfo2()
                            {
                                file_name = (U.Tag as WebScanResult2).file_name,
                                type = U.Type
                            });
                        });
                });
            // Batches of FixedWebCount: 450 files give 450 / 200 = 2 plus 1 for the remainder,
            // that is 200, 200 and 50.
            var tmp_count = tmp_para_lst.Count / FixedWebCount;
            tmp_count += tmp_para_lst.Count % FixedWebCount == 0 ? 0 : 1;
            LstFixWeb = new List<JRpc.WebScan.WebScanFileInfo2[]>(); ;
            for (int i = 0; i < tmp_count; i++)
            {
                var tmp_para = tmp_para_lst.Skip(i * FixedWebCount).Take(FixedWebCount).ToArray();
                LstFixWeb.Add(tmp_para);
            }

            if (LstFixWeb.Count == 0)
            {
                ScanShell_fix_items_end(new ECR((uint)0, true), null);
                return;
            }

            var tmp_para_1 = LstFixWeb[0];
            LstFixWeb.RemoveAt(0);
            var tmp_web = new JRpc.WebScan.WebScan();
            tmp_web.fix_items2 += new fix_items2_delegate(ScanShell_fix_items);
            tmp_web.fix_items2_end += new fix_items2_end_delegate(ScanShell_fix_items_end);
            tmp_web.call_fix_items2_async(this.hids, tmp_para_1);
        }

        void ScanShell_fix_items(WebScanFileInfo2[] result, ECR ec, object user_param)
        {
            // A failed or empty batch changes no lists and adds no progress.
            if ((bool)ec==false || result == null || result.Length == 0)
            {
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    DynamicInfo.ProgressValue += result.Length;
                    DynamicInfo.ScanMsg2 = "正在修复：" + result[0].file_name.ConvertUTF8ToUnicode();
                    //过滤文件
                    var item = WebScanItem.Where(A => A.Type == (UInt32)WebType.WebShell).FirstOrDefault();
                    // Returned type 1 files are matched against the WebShell group, 2 against
                    // WebTrojan and 3 against WebAnti, by lower-cased converted name; matches
                    // leave their Risk group and the returned file infos join the quarantine
                    // group.
                    var tmpLst = result.Where(A => A.type == 1).
                        Select(A => A.file_name.ConvertUTF8ToUnicode().ToLower()).ToList();
                    if (item != null && tmpLst != null && tmpLst.Count > 0)
                    {
                        var tmp_2_arr_2 = item.SubItems.Where(A => tmpLst.Contains(A.DisplayName.ToLower())).ToList();
                        tmp_2_arr_2.ForEach(A =>
                        {
                            RemoveWebItem(A);
                        });
                        AddWebInsulateItem(result.Where(A => A.type == 1).ToList());
                    }

                    item = WebScanItem.Where(A => A.Type == ((UInt32)WebType.WebTrojan)).FirstOrDefault();
                    tmpLst = result.Where(A => A.type == 2).
                         Select(A => A.file_name.ConvertUTF8ToUnicode().ToLower()).ToList();
                    if (item != null && tmpLst != null && tmpLst.Count > 0)
                    {
                        var tmp_2_arr3 = item.SubItems.Where(A => tmpLst.Contains(A.DisplayName.ToLower())).ToList();
                        tmp_2_arr3.ForEach(A =>
                        {
                            RemoveWebItem(A);
                        });
                        AddWebInsulateItem(result.Where(A => A.type == 2).ToList());
                    }

                    item = WebScanItem.Where(A => A.Type == ((UInt32)WebType.WebAnti)).FirstOrDefault();
                    tmpLst = result.Where(A => A.type == 3).
                         Select(A => A.file_name.ConvertUTF8ToUnicode().ToLower()).ToList();
                    if (item != null && tmpLst != null && tmpLst.Count > 0)
                    {
                        var tmp_2_arr2 = item.SubItems.Where(A => tmpLst.Contains(A.DisplayName.ToLower())).ToList();
                        tmp_2_arr2.ForEach(A =>
                        {
                            RemoveWebItem(A);
                        });
                        AddWebInsulateItem(result.Where(A => A.type == 3).ToList());
                    }

                }));
        }
        void ScanShell_fix_items_end(ECR ec, object user_param)
        {
            // Sends the next queued batch; only after the last one are the score saved and the
            // result page shown, whatever ec reports.
            if (LstFixWeb != null && LstFixWeb.Count > 0)
            {
                var tmp_para_1 = LstFixWeb[0];
                LstFixWeb.RemoveAt(0);
                var tmp_web = new JRpc.WebScan.WebScan();
                tmp_web.fix_items2 += new fix_items2_delegate(ScanShell_fix_items);
                tmp_web.fix_items2_end += new fix_items2_end_delegate(ScanShell_fix_items_end);
                tmp_web.call_fix_items2_async(this.hids, tmp_para_1);
                return;
            }
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The bar is filled and the final recount saved before the result page is
                    // rebuilt.
                    DynamicInfo.ProgressValue = DynamicInfo.ProgressMaxValue;
                    DynamicInfo.ScanMsg2 = "正在设置分数...";
                    SetScore(() =>
                    {
                        EnterResultPage();
                    });
                }));
        }
        #endregion 

        #endregion
        #endregion
    }
}
