using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JRpc.WebScan;
using RenteVan.HomePage;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// RenteVan.HomePage: what the home page's jobs rest on that loads without WPF (its view model needs WPF).
    /// </summary>
    public class HomePageTests
    {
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
