using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using JRpc.SystemCheck;
using JRpc.WebScan;
using RenteVan.HomePage;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// 004: what the home page's jobs rest on (its view model needs WPF): the agent's answers to the
    /// calls as the page builds them, and the page's loadable classes.
    /// </summary>
    public class HomePageTests
    {
        /// <summary>The "all files" name the page sends (ResetAllWebIgnItem, ResetAllWebInsulateItem, DeleteAllInsulateItem).</summary>
        static readonly byte[] All = "0xfff".ToCharArray().Select(A => Convert.ToByte(A)).ToArray();

        /// <summary>Runs one call and waits for its _end answer.</summary>
        static ECR Call(Action<Action<ECR, object>> call)
        {
            ECR result = null;
            var done = new ManualResetEventSlim();
            call((ecr, user_param) => { result = ecr; done.Set(); });
            Assert.True(done.Wait(5000));
            return result;
        }

        static uint LastResult(string[] hids, out List<WebScanResult2> found)
        {
            uint score = 0;
            var list = new List<WebScanResult2>();
            var scan = new WebScan();
            scan.get_last_scan_result2 += (s, ws, time, total, normal, ecr, p) => { score = s; list.AddRange(ws); };
            Call(end => { scan.get_last_scan_result2_end += new get_last_scan_result2_end_delegate(end); scan.call_get_last_scan_result2_async(hids); });
            found = list;
            return score;
        }

        static List<string> Files(string[] hids, bool isFixed)
        {
            var names = new List<string>();
            var scan = new WebScan();
            scan.ls_ignore2 += (items, ecr, p) => names.AddRange(items.Select(A => A.file_name.ConvertUTF8ToUnicode()));
            scan.ls_fixed2 += (items, ecr, p) => names.AddRange(items.Select(A => A.file_name.ConvertUTF8ToUnicode()));
            if (isFixed)
                Call(end => { scan.ls_fixed2_end += new ls_fixed2_end_delegate(end); scan.call_ls_fixed2_async(hids); });
            else
                Call(end => { scan.ls_ignore2_end += new ls_ignore2_end_delegate(end); scan.call_ls_ignore2_async(hids); });
            return names;
        }

        static SystemCheckResult[] LastCheck(string[] hids)
        {
            var list = new List<SystemCheckResult>();
            var chk = new SystemCheck();
            chk.get_last_check_result += (sr, ecr, p) => list.AddRange(sr);
            Call(end => { chk.get_last_check_result_end += new get_last_check_result_end_delegate(end); chk.call_get_last_check_result_async(hids); });
            return list.ToArray();
        }

        [Fact]
        public void LastResult_NotInspectedUntilAScanStoresItsScore()
        {
            string[] hids = TestServer.Select("home-last").hids;
            List<WebScanResult2> found;
            Assert.Equal(0xFFFFFFFEu, LastResult(hids, out found));

            var scanned = new List<WebScanResult2>();
            var scan = new WebScan();
            scan.start_scan2 += (so, ecr, p) => scanned.AddRange(so);
            Assert.True(Call(end => { scan.start_scan2_end += new start_scan2_end_delegate(end); scan.call_start_scan2_async(hids); }));
            Assert.True(Call(end => { scan.set_scan_result_end += new set_scan_result_end_delegate(end); scan.call_set_scan_result_async(hids, 75, 10, 3); }));

            Assert.Equal(75u, LastResult(hids, out found));
            Assert.Equal(scanned.Where(A => A.scan_result != (uint)WebType.WebSafe).Select(A => A.file_name.ConvertUTF8ToUnicode()),
                found.Select(A => A.file_name.ConvertUTF8ToUnicode()));
        }

        [Fact]
        public void WebFinding_FixedIsQuarantined_RestoreAllBringsBack_DeleteRemovesForGood()
        {
            string[] hids = TestServer.Select("home-fix").hids;
            List<WebScanResult2> found;
            LastResult(hids, out found);
            WebScanResult2 shell = found.First(A => A.scan_result == (uint)WebType.WebShell);
            string name = shell.file_name.ConvertUTF8ToUnicode();
            var scan = new WebScan();
            WebScanFileInfo2[] fixedFiles = null;
            scan.fix_items2 += (items, ecr, p) => fixedFiles = items;

            // FixWebItem: the finding's name and type.
            Assert.True(Call(end => { scan.fix_items2_end += new fix_items2_end_delegate(end); scan.call_fix_items2_async(hids, new[] { new WebScanFileInfo2 { file_name = shell.file_name, type = shell.scan_result } }); }));
            Assert.Equal(1u, fixedFiles.Single().type);
            Assert.Contains(name, Files(hids, true));
            LastResult(hids, out found);
            Assert.DoesNotContain(found, A => A.file_name.ConvertUTF8ToUnicode() == name);

            Assert.True(Call(end => { scan.restore2_end += new restore2_end_delegate(end); scan.call_restore2_async(hids, new[] { new WebScanFileInfo2 { file_name = All, type = 0xFFF } }); }));
            Assert.Empty(Files(hids, true));
            LastResult(hids, out found);
            Assert.Contains(found, A => A.file_name.ConvertUTF8ToUnicode() == name);

            scan = new WebScan();
            Call(end => { scan.fix_items2_end += new fix_items2_end_delegate(end); scan.call_fix_items2_async(hids, new[] { new WebScanFileInfo2 { file_name = shell.file_name, type = 1 } }); });
            Assert.True(Call(end => { scan.del_backup_item2_end += new del_backup_item2_end_delegate(end); scan.call_del_backup_item2_async(hids, new[] { new WebScanFileInfo2 { file_name = shell.file_name, type = 1 } }); }));
            Assert.DoesNotContain(name, Files(hids, true));
            LastResult(hids, out found);
            Assert.DoesNotContain(found, A => A.file_name.ConvertUTF8ToUnicode() == name);
        }

        [Fact]
        public void WebFinding_IgnoredIsListed_CancelAllBringsBack_UnknownFileNotFound()
        {
            string[] hids = TestServer.Select("home-ignore").hids;
            List<WebScanResult2> found;
            LastResult(hids, out found);
            WebScanResult2 risk = found.First(A => A.scan_result == (uint)WebType.WebAnti);
            var scan = new WebScan();

            // IgnWebItem: the ignored row keeps name and type, so it can be un-ignored.
            Assert.True(Call(end => { scan.ignore2_end += new ignore2_end_delegate(end); scan.call_ignore2_async(hids, new[] { new WebScanFileInfo2 { file_name = risk.file_name, type = risk.scan_result } }); }));
            Assert.Contains(risk.file_name.ConvertUTF8ToUnicode(), Files(hids, false));
            LastResult(hids, out found);
            Assert.DoesNotContain(found, A => A.scan_result == (uint)WebType.WebAnti);

            Assert.True(Call(end => { scan.cancel_ignore2_end += new cancel_ignore2_end_delegate(end); scan.call_cancel_ignore2_async(hids, new[] { new WebScanFileInfo2 { file_name = All } }); }));
            Assert.Empty(Files(hids, false));
            LastResult(hids, out found);
            Assert.Contains(found, A => A.scan_result == (uint)WebType.WebAnti);

            var unknown = Encoding.UTF8.GetBytes("D:\\web\\none.php");
            Assert.Equal(ec.E_NOT_FOUND, Call(end => { scan.restore2_end += new restore2_end_delegate(end); scan.call_restore2_async(hids, new[] { new WebScanFileInfo2 { file_name = unknown } }); }));
        }

        [Fact]
        public void TrustDomain_TheLinkDomainOfATrojanFindingIsTrusted()
        {
            string[] hids = TestServer.Select("home-trust").hids;
            List<WebScanResult2> found;
            LastResult(hids, out found);
            WebScanResult2 trojan = found.First(A => A.scan_result == (uint)WebType.WebTrojan);
            // AddWebTrojanItem puts type into the row's Desc; the trust button takes the domain from it.
            string domain = PublicResource.GetMatchDomain(trojan.type);
            Assert.Equal("ads.bad-links.example.net", domain);

            var scan = new WebScan();
            Assert.True(Call(end => { scan.add_white_domain_end += new add_white_domain_end_delegate(end); scan.call_add_white_domain(hids, new[] { domain }, false); }));
            LastResult(hids, out found);
            Assert.DoesNotContain(found, A => A.scan_result == (uint)WebType.WebTrojan);
        }

        [Fact]
        public void SystemItem_IgnoreAndCancel_CloneAccountFixedWithTheChosenWay()
        {
            string[] hids = TestServer.Select("home-sys").hids;
            // DisposeSysScanResult works on a JSON copy: the fields the fix sends must survive it.
            var items = JsonHelper.FromJsonString<List<SystemCheckResult>>(JsonHelper.ToJsonString(LastCheck(hids)));
            SystemCheckResult task = items.First(A => A.check_type == (uint)SystemType.eTaskScheduler);
            var chk = new SystemCheck();

            Assert.True(Call(end => { chk.ignore_end += new ignore_end_delegate(end); chk.call_ignore_async(hids, new[] { task }); }));
            Assert.DoesNotContain(LastCheck(hids), A => A.check_type == task.check_type);
            Assert.True(Call(end => { chk.cancel_ignore_end += new cancel_ignore_end_delegate(end); chk.call_cancel_ignore_async(hids, new[] { task }); }));
            Assert.Contains(LastCheck(hids), A => A.check_type == task.check_type && A.is_anomaly);

            // CloneAccountVM.Submit(true): reserve3 takes reserve1.
            SystemCheckResult clone = items.First(A => A.check_type == E_SYSTEMCHECKRESULT_TYPE.CLONE);
            Assert.False(string.IsNullOrEmpty(clone.reserve2));
            clone.reserve3 = clone.reserve1;
            Assert.True(Call(end => { chk.fix_items_end += new fix_items_end_delegate(end); chk.call_fix_items_async(hids, new[] { clone }, null); }));
            Assert.False(LastCheck(hids).Single(A => A.check_type == E_SYSTEMCHECKRESULT_TYPE.CLONE).is_anomaly);
        }

        [Fact]
        public void ScanItem_CloneKeepsKeysOfOneLevel_SoPagedRowsFindTheirGroup()
        {
            var group = new ScanItem { DisplayName = "网页木马", Type = (uint)WebType.WebShell };
            group.SubItems.Add(new ScanItem { ParentKey = group.Key, DisplayName = "a.php" });
            group.SubItems[0].SubItems.Add(new ScanItem());

            var copy = ScanItem.Clone(group);

            Assert.Equal(group.Key, copy.Key);
            Assert.NotSame(group.SubItems, copy.SubItems);
            Assert.Equal(group.SubItems[0].Key, copy.SubItems[0].Key);
            Assert.Equal(copy.Key, copy.SubItems[0].ParentKey);
            Assert.Empty(copy.SubItems[0].SubItems);
        }
    }
}
