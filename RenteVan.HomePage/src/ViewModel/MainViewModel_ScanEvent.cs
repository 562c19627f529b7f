/*
 * Handles the actions on single result items: ignoring, restoring, fixing, quarantining and
 * deleting system and web findings, trusting a domain, showing details and loading more web items.
 * Most actions cover the page with ShowMaskExt and send one asynchronous RPC. On success they post
 * the list changes to the Dispatcher, and on failure they only remove the mask. Web changes go to
 * both WebScanItem, the full list, and BindWebScanItem, the paged copies on screen, through
 * RemoveWebItem, RemoveBindWebItem and the Add helpers. Many paths then call SetScore, whose
 * callback removes the mask, so the score follows the change. Each item carries its RPC payload in
 * Tag: SystemCheckResult for system entries, WebScanResult2 for web findings, and WebScanFileInfo2
 * for ignored and quarantined files.
 */
using JRpc.SystemCheck;
using JRpc.WebScan;
using System;
using System.Collections.Generic;
using System.Linq;
using RenteVan.Mvvm;

namespace RenteVan.HomePage.ViewModel
{
    partial class MainViewModel
    {
        /// <summary>
        /// 忽略系统项
        /// </summary>
        /// <param name="item"></param>
        public void IgnSysItem(ScanItem item)
        {
            // The type test guards the cast below. An item whose Tag is not a SystemCheckResult is
            // skipped quietly, before any mask is shown.
            if (item == null || item.Tag == null || !(item.Tag is SystemCheckResult))
            {
                return;
            }
            ShowMaskExt();
            var tmp_result_item = item.Tag as SystemCheckResult;
            // Only the end event is handled. The handler must be attached before
            // call_ignore_async, or its result would not be seen.
            var tmpWeb = new SystemCheck();
            tmpWeb.ignore_end += new ignore_end_delegate(delegate(ECR ec, object user_param)
            {
                if ((bool)ec == false)
                {
                    RemoveMask();
                    return;
                }
                // Posting to the Dispatcher queues this update behind any group-building pass that
                // is already waiting, so the removal sees the groups that pass builds.
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // false keeps the removed group out of the Safety group, because an
                        // ignored item is not fixed.
                        RemoveSysItem(item, false);
                        // AddSystemIgnore posts its own Dispatcher pass, so the entry reaches the
                        // Ignore group after SetScore has counted. The score does not change,
                        // because SetScore counts only Risk groups.
                        AddSystemIgnore(tmp_result_item);
                        // SetScore counts the remaining risks and stores the score on the server.
                        // The mask stays until that store call ends.
                        SetScore(() =>
                        {
                            RemoveMask();
                        });
                    }));
            });
            tmpWeb.call_ignore_async(this.hids, new SystemCheckResult[] { tmp_result_item });

        }

        /// <summary>
        /// 忽略网页巡检
        /// </summary>
        /// <param name="item"></param>
        public void IgnWebItem(ScanItem item)
        {
            // Only web findings hold a WebScanResult2. Ignored and quarantined entries hold
            // WebScanFileInfo2 and fail this test.
            if (item == null || item.Tag == null || !(item.Tag is WebScanResult2))
            {
                return;
            }
            ShowMaskExt();
            var tmp_para = item.Tag as WebScanResult2;
            var tmp_scan2 = new JRpc.WebScan.WebScan();
            tmp_scan2.ignore2_end += new ignore2_end_delegate((ec, user_param) =>
                {
                    if ((bool)ec == false)
                    {
                        RemoveMask();
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Both lists have to change, because BindWebScanItem holds copies.
                        // RemoveBindWebItem may also load the next page when few items are left on
                        // screen.
                        RemoveWebItem(item);
                        RemoveBindWebItem(item);
                        // The ignore entry uses the same file name and scan_result pair that is
                        // sent to the server below. AddWebIgnItem drops it if an entry with the
                        // same decoded name already exists, ignoring case.
                        AddWebIgnItem(new WebScanFileInfo2() { file_name = tmp_para.file_name, type = tmp_para.scan_result });
                        SetScore(() =>
                        {
                            RemoveMask();
                        });
                    }));
                });
            tmp_scan2.call_ignore2_async(this.hids, new WebScanFileInfo2[] { new WebScanFileInfo2() { file_name = tmp_para.file_name, type = tmp_para.scan_result } });
        }

        /// <summary>
        /// 恢复系统忽略项
        /// </summary>
        /// <param name="sysItem"></param>
        public void ResetSysIgnItem(ScanItem sysItem)
        {
            if (sysItem == null || sysItem.Tag == null || !(sysItem.Tag is SystemCheckResult))
            {
                return;
            }
            ShowMaskExt();
            // tmpArr holds the same SystemCheckResult object as the Tag, so the handler below
            // changes that object.
            var tmpArr = new List<SystemCheckResult>() { sysItem.Tag as SystemCheckResult };
            var tmp_web = new SystemCheck();
            tmp_web.cancel_ignore_end += new cancel_ignore_end_delegate(delegate(ECR ec, object user_param)
                {
                    if ((bool)ec == false)
                    {
                        RemoveMask();
                        return;
                    }
                    tmpArr.ForEach(A =>
                        {
                            // This changes the SystemCheckResult held in Tag, so the rebuilt item
                            // counts as a finding in the next score.
                            A.is_anomaly = true;
                        });
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The entry is rebuilt by DisposeSysScanResult, which JSON-copies it
                            // and puts it back in its usual group by check type in a later
                            // Dispatcher pass.
                            RemoveSysItem(sysItem, false);
                            DisposeSysScanResult(tmpArr);
                            SetScore(() =>
                            {
                                RemoveMask();
                            });
                        }));
                });
            tmp_web.call_cancel_ignore_async(this.hids, tmpArr.ToArray());
        }


        /// <summary>
        /// 恢复网页巡检忽略项
        /// </summary>
        /// <param name="webItem"></param>
        public void ResetWebIgnItem(ScanItem webItem)
        {
            // No separate null check on Tag is needed, because the is test is false for null.
            if (webItem == null || !(webItem.Tag is WebScanFileInfo2))
            {
                return;
            }
            ShowMaskExt();
            var tmp_web = new JRpc.WebScan.WebScan();
            tmp_web.cancel_ignore2_end += new cancel_ignore2_end_delegate(delegate(ECR ec, object user_param)
                {
                    // The mask is removed on the RPC thread before the list update is posted. Both
                    // calls go through the Dispatcher, so they still run in order.
                    RemoveMask();
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemoveWebItem(webItem);
                        RemoveBindWebItem(webItem);
                    }));
                });
            // Tag is sent as it is, so the server gets the file name and type that were stored
            // when the file was ignored.
            var tmpArr = new List<WebScanFileInfo2>() { webItem.Tag as WebScanFileInfo2 };
            tmp_web.call_cancel_ignore2_async(this.hids, tmpArr.ToArray());

        }

        /// <summary>
        /// Restores a quarantined file on the server. Locally it only leaves the quarantine group.
        /// </summary>
        public void ResetWebInsulateItem(ScanItem webItem)
        {
            if (webItem == null || !(webItem.Tag is WebScanFileInfo2))
            {
                return;
            }
            var tmpArr = new List<WebScanFileInfo2>() { webItem.Tag as WebScanFileInfo2 };
            ShowMaskExt();
            var tmp_web = new JRpc.WebScan.WebScan();
            tmp_web.restore2_end += new restore2_end_delegate(delegate(ECR ec, object user_param)
                {
                    // The mask is removed before the result is checked, so a failed restore just
                    // leaves the item where it was.
                    RemoveMask();
                    if ((bool)ec == false)
                    {
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RemoveWebItem(webItem);
                            RemoveBindWebItem(webItem);
                        }));
                });
            tmp_web.call_restore2_async(this.hids, tmpArr.ToArray());
        }

        #region 恢复所有
        /// <summary>
        /// 恢复所有系统忽略项
        /// </summary>
        public void ResetAllSysIgnItem()
        {
            // AddSystemIgnore reuses one group of type eCheckIgnore, so this finds that group.
            var ignItem = SystemScanItem.Where(A => A.SType == ScanType.Ignore).FirstOrDefault();
            if (ignItem == null || ignItem.SubItems == null || ignItem.SubItems.Count == 0)
            {
                return;
            }
            ShowMaskExt();
            // The Tag of every sub-item is sent, so the whole group is restored in one call.
            var tmpArr = ignItem.SubItems.Select(A => A.Tag as SystemCheckResult).ToList();
            var tmp_web = new SystemCheck();
            tmp_web.cancel_ignore_end += new cancel_ignore_end_delegate(delegate(ECR ec, object user_param)
                {
                    if ((bool)ec == false)
                    {
                        RemoveMask();
                        return;
                    }
                    tmpArr.ForEach(A =>
                        {
                            A.is_anomaly = true;
                        });
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // The whole Ignore group is removed at once. The results then come
                            // back as findings, grouped again by check type.
                            SystemScanItem.Remove(ignItem);
                            DisposeSysScanResult(tmpArr);
                            SetScore(() =>
                            {
                                RemoveMask();
                            });
                        }));
                });
            tmp_web.call_cancel_ignore_async(this.hids, tmpArr.ToArray());
        }

        /// <summary>
        /// 重置网页忽略项
        /// </summary>
        public void ResetAllWebIgnItem()
        {
            ShowMaskExt();
            // Each character of a fixed string becomes one byte of the file name. This single
            // request replaces a list of every ignored file, and the restore-all and delete-all
            // calls below use the same pattern.
            char[] tmpVal = "0xfff".ToCharArray();
            var tmpLst_1 = tmpVal.Select(A => Convert.ToByte(A)).ToArray();
            JRpc.WebScan.WebScan scanShell = new JRpc.WebScan.WebScan();
            scanShell.cancel_ignore2_end += (ec, user_param) =>
                {
                    // On success the whole web Ignore group is dropped from both lists. The
                    // restored files are not added back as findings here.
                    if ((bool)ec)
                    {
                        RemoveWebIgnItem();
                    }
                    // The mask is removed whether the call succeeded or failed.
                    RemoveMask();
                };
            scanShell.call_cancel_ignore2_async(this.hids, new WebScanFileInfo2[] { new WebScanFileInfo2() { file_name = tmpLst_1 } });
        }
        /// <summary>
        /// 重置网页隔离项
        /// </summary>
        public void ResetAllWebInsulateItem()
        {
            ShowMaskExt();
            char[] tmpVal = "0xfff".ToCharArray();
            var tmpLst_1 = tmpVal.Select(A => Convert.ToByte(A)).ToArray();
            JRpc.WebScan.WebScan scanShell = new JRpc.WebScan.WebScan();
            scanShell.restore2_end += (ec, user_param) =>
            {
                if ((bool)ec)
                {
                    RemoveWebInsulateItem();
                }
                RemoveMask();
            };
            // Unlike the ignore reset, this request also sets type 0xFFF.
            scanShell.call_restore2_async(this.hids, new WebScanFileInfo2[] { new WebScanFileInfo2() { file_name = tmpLst_1, type = 0xFFF } });
        }

        /// <summary>
        /// 彻底删除网页巡检隔离项
        /// </summary>
        /// <param name="webItem"></param>
        public void DeleteInsulateItem(ScanItem webItem)
        {
            if (webItem == null)
            {
                return;
            }
            ShowMaskExt();
            JRpc.WebScan.WebScan scanShell = new JRpc.WebScan.WebScan();
            scanShell.del_backup_item2_end += (ec, user_param) =>
                {
                    // Here the result is checked inside the Dispatcher pass, so the mask is
                    // removed on that pass after the lists have changed.
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if ((bool)ec)
                            {
                                // No SetScore follows, because SetScore counts only Risk groups
                                // and quarantine entries are not among them.
                                RemoveWebItem(webItem);
                                RemoveBindWebItem(webItem);
                            }
                            RemoveMask();
                        }));
                };
            scanShell.call_del_backup_item2_async(this.hids,
                new WebScanFileInfo2[] { webItem.Tag as WebScanFileInfo2 });
        }

        /// <summary>
        /// Deletes every quarantined backup using the same fixed pattern and type 0xFFF as the
        /// restore-all call.
        /// </summary>
        public void DeleteAllInsulateItem()
        {
            ShowMaskExt();
            char[] tmpVal = "0xfff".ToCharArray();
            var tmpLst = tmpVal.Select(A => Convert.ToByte(A)).ToArray();
            JRpc.WebScan.WebScan scanShell = new JRpc.WebScan.WebScan();
            scanShell.del_backup_item2_end += (ec, user_param) =>
            {
                if ((bool)ec)
                {
                    RemoveWebInsulateItem();
                }
                RemoveMask();
            };
            scanShell.call_del_backup_item2_async(this.hids,
                new WebScanFileInfo2[] { new WebScanFileInfo2() { file_name = tmpLst, type = 0xFFF } });

        }
        #endregion 恢复所有
        /// <summary>
        /// 修复系统巡检项
        /// </summary>
        /// <param name="item"></param>
        public void FixSysItem(ScanItem item)
        {
            if (item == null || item.Tag == null || !(item.Tag is SystemCheckResult))
            {
                return;
            }
            var tmp_item = item.Tag as SystemCheckResult;

            // On Windows, check type 102 goes to RepairCloneItem and its dialog instead of
            // fix_items.
            if (base.Server.ServerOS == OSType.ePLANTFORM_WINDOWS && tmp_item.check_type == 102)//特殊处理
            {
                RepairCloneItem(item);
                return;
            }

            ShowMaskExt();
            var tmpWeb = new SystemCheck();
            tmpWeb.fix_items_end += new fix_items_end_delegate(delegate(ECR ec, object user_para)
                {
                    if ((bool)ec == false)
                    {
                        RemoveMask();
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Passing true moves the group into the Safety group once it is
                            // removed or left empty.
                            RemoveSysItem(item, true);
                            SetScore(() =>
                            {
                                RemoveMask();
                            });
                            // Reads check_type from Tag again after the item has been removed from
                            // the lists. This works because the ScanItem reference is still held.
                            SendNotify((Mvvm.SystemType)(int)(item.Tag as SystemCheckResult).check_type);
                        }));
                });
            tmpWeb.call_fix_items_async(this.hids, new SystemCheckResult[] { tmp_item });
        }

#region 修复克隆账号
        /// <summary>
        /// The dialog receives a field-by-field copy, so changes made in it do not reach the
        /// SystemCheckResult held in Tag. The item is removed only when the dialog returns true.
        /// </summary>
        void RepairCloneItem(ScanItem item)
        {
            if (item == null || item.Tag == null || !(item.Tag is SystemCheckResult))
            {
                return;
            }
            var tmp_item = item.Tag as SystemCheckResult;
            var tmp_scan_vm = new CloneAccountVM(ServerKey);
            tmp_scan_vm.Source = new SystemCheckResult() { 
                check_type = tmp_item.check_type,
                desc = tmp_item.desc,
                name = tmp_item.name,
                is_anomaly = tmp_item.is_anomaly,
                reserve1 = tmp_item.reserve1,
                reserve2 = tmp_item.reserve2,
                reserve3 = tmp_item.reserve3
            };
            DialogHelper.ShowDialog(tmp_scan_vm, new CloneAccountPage(), (dialogResult) =>
            {
                // If the dialog is closed or cancelled (null or false), the item and the score
                // stay as they are.
                if (!dialogResult.HasValue || !dialogResult.Value)
                {
                    return;
                }
                
                // As in FixSysItem, true moves the fixed group into the Safety group.
                RemoveSysItem(item, true);
                
                // No mask is shown on this path, so the score is set without any callback.
                SetScore();
            });
        }
#endregion

        /// <summary>
        /// 修复网页巡检
        /// </summary>
        /// <param name="webItem"></param>
        public void FixWebItem(ScanItem webItem)
        {
            if (webItem == null || webItem.Tag == null || !(webItem.Tag is WebScanResult2))
            {
                return;
            }
            var tmp_itm = new List<WebScanFileInfo2>();
            // The request uses the raw file name of the finding and the ScanItem Type, which for
            // web findings is the scan_result set when the item was built.
            var tmpArr = new WebScanFileInfo2[] { new WebScanFileInfo2() 
                { 
                    file_name = (webItem.Tag as WebScanResult2).file_name,
                    type = webItem.Type
                } };

            ShowMaskExt();
            var tmp_web = new JRpc.WebScan.WebScan();
            tmp_web.fix_items2_end += new fix_items2_end_delegate(delegate(ECR ec, object user_param)
                {
                    if ((bool)ec == false)
                    {
                        RemoveMask();
                        return;
                    }
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RemoveWebItem(webItem);
                            RemoveBindWebItem(webItem);
                            // The quarantine entry has the same file name and type, so its
                            // sub-item keeps the original finding type for a later restore.
                            // AddWebInsulateItem also adds it to the paged copy if that copy
                            // exists.
                            AddWebInsulateItem(new WebScanFileInfo2()
                                {
                                    file_name = (webItem.Tag as WebScanResult2).file_name,
                                    type = webItem.Type
                                });
                            SetScore(() =>
                            {
                                RemoveMask();
                            });
                        }));
                });
            // tmp_itm is passed as the user parameter and is not read again here.
            tmp_web.call_fix_items2_async(this.hids, tmpArr, tmp_itm);
        }
        /// <summary>
        /// 添加信任域名
        /// </summary>
        /// <param name="domain"></param>
        public void AddTrustDomain(string domain)
        {
            ShowMaskExt();
            var tmp_scan = new JRpc.WebScan.WebScan();
            tmp_scan.add_white_domain_end += (ec, user_param) =>
                {
                    // The mask is removed inside the Dispatcher pass before the result is checked,
                    // so a failure only closes the mask.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        RemoveMask();
                        if ((bool)ec == false)
                        {
                            return;
                        }
                        // Both lists are filtered because BindWebScanItem holds copies. No
                        // SetScore runs here, so QuestionCount and the stored score stay as they
                        // were until the next count.
                        RemoveWebScanItem(domain);
                        RemoveWebScanItemEx(domain);
                    }));
                };
            tmp_scan.call_add_white_domain(this.hids, new string[] { domain }, false);
        }

        /// <summary>
        /// Only sub-items of the trojan-link group are checked. Their Desc holds the type text from
        /// the finding, and the domain is read from that text.
        /// </summary>
        void RemoveWebScanItem(string domain)
        {
            if (WebScanItem == null || WebScanItem.Count == 0)
            {
                return;
            }

            var tmp = WebScanItem.Where(A => A.Type == (uint)WebType.WebTrojan).FirstOrDefault();
            if (tmp == null || tmp.SubItems == null || tmp.SubItems.Count == 0)
            {
                return;
            }

            // Walks backwards so RemoveAt does not shift the items still to be checked.
            for (int i = tmp.SubItems.Count - 1; i >= 0; i--)
            {
                // An item whose Desc yields no domain is kept.
                var tmp_10 = PublicResource.GetMatchDomain(tmp.SubItems[i].Desc);
                if (string.IsNullOrEmpty(tmp_10))
                {
                    continue;
                }
                // Domains are compared without regard to case.
                if (tmp_10.ToLower() != domain.ToLower())
                {
                    continue;
                }
                tmp.SubItems.RemoveAt(i);
            }
            // An emptied group is removed outright. Otherwise Count is refreshed, because it is
            // not computed from SubItems.
            if (tmp.SubItems.Count == 0)
            {
                WebScanItem.Remove(tmp);
                return;
            }
            tmp.Count = tmp.SubItems.Count;
        }


        /// <summary>
        /// The same filter runs on the paged copy. Here Count becomes the number of visible
        /// sub-items, not the total from the full list.
        /// </summary>
        void RemoveWebScanItemEx(string domain)
        {
            if (BindWebScanItem == null || BindWebScanItem.Count == 0)
            {
                return;
            }

            var tmp = BindWebScanItem.Where(A => A.Type == (uint)WebType.WebTrojan).FirstOrDefault();
            if (tmp == null || tmp.SubItems == null || tmp.SubItems.Count == 0)
            {
                return;
            }

            for (int i = tmp.SubItems.Count - 1; i >= 0; i--)
            {
                var tmp_10 = PublicResource.GetMatchDomain(tmp.SubItems[i].Desc);
                if (string.IsNullOrEmpty(tmp_10))
                {
                    continue;
                }
                if (tmp_10.ToLower() != domain.ToLower())
                {
                    continue;
                }
                tmp.SubItems.RemoveAt(i);
            }
            if (tmp.SubItems.Count == 0)
            {
                BindWebScanItem.Remove(tmp);
                return;
            }
            tmp.Count = tmp.SubItems.Count;
        }

        /// <summary>
        /// 查看详情
        /// </summary>
        /// <param name="para"></param>
        public void ShowDetailInfo(object para)
        {
            // para arrives as a plain object, so its type is checked before any cast.
            if (para == null || !(para is ScanItem))
            {
                return;
            }
            if ((para as ScanItem).Tag == null)
            {
                return;
            }
            // The Tag type picks the dialog: WebScanResult2 opens the web detail and
            // SystemCheckResult the system detail. Any other Tag, such as a WebScanFileInfo2 or
            // the int on the web safe group, opens nothing.
            if ((para as ScanItem).Tag is WebScanResult2)
            {
                ShowDetailViewModel tmp_vm = new ShowDetailViewModel(this.ServerKey);
                tmp_vm.Content = (para as ScanItem).Tag as WebScanResult2;
                // The dialog result is not used, so closing the dialog changes nothing.
                DialogHelper.ShowDialog(tmp_vm, new ShowDetail(), (dialogResult) =>
                {
                });
                return;
            }
            if ((para as ScanItem).Tag is SystemCheckResult)
            {
                ShowSysDetailViewModel tmp_vm1 = new ShowSysDetailViewModel() { Content = (para as ScanItem).Tag as SystemCheckResult };
                DialogHelper.ShowDialog(tmp_vm1, new ShowSysDetail(), (dialogResult) =>
                {

                });
            }

        }


        /// <summary>
        /// 加载更多
        /// </summary>
        /// <param name="type"></param>
        public void LoadingMore(string type)
        {
            // Groups are matched by their Type as text, because the caller passes the type as a
            // string, as RemoveBindWebItem does with Type.ToString().
            var tmp_item = WebScanItem.Where(A => A.Type.ToString() == type).FirstOrDefault();
            var tmp_item_2 = BindWebScanItem.Where(A => A.Type.ToString() == type).FirstOrDefault();
            if (tmp_item == null || tmp_item_2 == null)
            {
                return;
            }

            // The next page starts after the items the copy already shows and takes up to SubCount
            // items. For example, with SubCount 100, 250 items in the full group and 100 on
            // screen, items 101 to 200 are cloned in.
            tmp_item.SubItems.Skip(tmp_item_2.SubItems.Count).Take(SubCount).ToList().ForEach(A =>
            {
                tmp_item_2.SubItems.Add(ScanItem.Clone(A));
            });
            // IsLoaded becomes true once the copy holds as many sub-items as the full group. While
            // it is false, RemoveBindWebItem loads more whenever 20 or fewer items are left on
            // screen.
            tmp_item_2.IsLoaded = tmp_item_2.SubItems.Count >= tmp_item.SubItems.Count;
        }



    }
}
