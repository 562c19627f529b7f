/*
 * Cancels a scan: it marks the scan cancelled, asks the agent to finish the system check and then
 * the web scan, and then either returns to the dashboard or scores the partial results and opens
 * the result page.
 */
using System;
using JRpc.SystemCheck;
using JRpc.WebScan;

namespace RenteVan.HomePage.ViewModel
{
    partial class MainViewModel
    {
        /// <summary>
        /// 取消巡检
        /// </summary>
        void ExecCancel()
        {
            ShowMaskExt();
            // Records whether the scan was picked up through the status query (-3); such a cancel
            // skips scoring.
            isOffLineScan = DynamicInfo.ScanSorce == -3;
            DynamicInfo.ScanSorce = -1;
            // State 2 makes the pending scan callbacks return early.
            DynamicInfo.State = 2;
            DynamicInfo.ScanMsg = "正在取消巡检，请稍候...";
            DynamicInfo.ScanMsg2 = DynamicInfo.ScanMsg;

            var tmp_scan = new SystemCheck();
            tmp_scan.finish_system_check_end += new finish_system_check_end_delegate(SysCheck_finish_system_check_end);
            tmp_scan.call_finish_system_check_async(this.hids);
        }
        private bool isOffLineScan { get; set; }
        void SysCheck_finish_system_check_end(ECR ec, object user_param)
        {
            var tmp_scan = new JRpc.WebScan.WebScan();
            tmp_scan.finish_scan_end += new finish_scan_end_delegate(ScanShell_finish_scan_end);
            tmp_scan.call_finish_scan_async(this.hids);
        }

        void ScanShell_finish_scan_end(ECR ec, object user_param)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // A status-only scan returns to the dashboard as interrupted; otherwise SetScore
                // stores -1 and the result page opens.
                if (isOffLineScan)
                {
                    DynamicInfo.ScanSorce = -1;
                    DynamicInfo.State = 0;
                    ScanStateChange();
                    RemoveMask();
                    return;
                }

                SetScore(() =>
                {
                    DynamicInfo.ScanSorce = -1;
                    EnterResultPage();
                });
            }));
        }
    }
}
