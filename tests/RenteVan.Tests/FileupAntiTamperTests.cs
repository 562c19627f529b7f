using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using JRpc.AsveSecModelControl;
using RenteVan.Mvvm;
using RenteVan.Web.AntiTamper;
using RenteVan.Web.Fileup.Model;
using Xunit;
using Rpc = JRpc.AsveSecModelControl;

namespace RenteVan.Tests
{
    /// <summary>Upload protection (RenteVan.Web.Fileup) and anti-tamper (RenteVan.Web.AntiTamper) rules as their pages send and read them.</summary>
    public class FileupAntiTamperTests
    {
        // Runs an async call and waits for its _end event.
        static ECR Await(Action<Action<ECR, object>> subscribe, Action call)
        {
            ECR result = ec.E_FAILED;
            using (var done = new ManualResetEventSlim())
            {
                subscribe((e, p) => { result = e; done.Set(); });
                call();
                Assert.True(done.Wait(5000));
            }
            return result;
        }

        static List<WebAntiFileUpInfo_UI> FileupRules(string[] hids)
        {
            var lst = new List<Rpc.WebAntiFileUpInfo>();
            new AsveSecModelControl().call_query_all_anti_fileup_info(hids, lst, true, null);
            return lst.Select(A => PubliResource.Convert(A)).ToList();
        }

        [Fact]
        public void Fileup_AddedRuleIsListedThenDeleted()
        {
            var hids = TestServer.Select("fileup-add").hids;
            var item = new WebAntiFileUpInfo_UI { path = @"D:\www\upload", filt_ext = new[] { "asp", "php" } };
            var ap = new AsveSecModelControl();
            Assert.True(Await(h => ap.set_anti_fileup_rule_end += h, () => ap.call_set_anti_fileup_rule_async(hids, PubliResource.Convert(item), null)));

            var row = Assert.Single(FileupRules(hids));
            Assert.Equal(@"D:\www\upload", row.path);
            Assert.Equal(new[] { "asp", "php" }, row.filt_ext);

            // Deleting the listed row by its path; a second delete fails, so the page keeps its row.
            Assert.True(Await(h => ap.del_anti_fileup_rule_end += h, () => ap.call_del_anti_fileup_rule_async(hids, row.path, null)));
            Assert.Empty(FileupRules(hids));
            Assert.False(Await(h => ap.del_anti_fileup_rule_end += h, () => ap.call_del_anti_fileup_rule_async(hids, row.path, null)));
        }

        [Fact]
        public void Fileup_EditSendsCopyAndReplacesRuleOnSamePath()
        {
            var hids = TestServer.Select("fileup-edit").hids;
            var row = new WebAntiFileUpInfo_UI { path = @"D:\www\up", filt_ext = new[] { "asp" } };
            var ap = new AsveSecModelControl();
            Await(h => ap.set_anti_fileup_rule_end += h, () => ap.call_set_anti_fileup_rule_async(hids, PubliResource.Convert(row), null));

            var copy = row.GetClone();
            copy.filt_ext = new[] { "asp", "jsp" };
            ap = new AsveSecModelControl();
            Assert.True(Await(h => ap.set_anti_fileup_rule_end += h, () => ap.call_set_anti_fileup_rule_async(hids, PubliResource.Convert(copy), null)));

            Assert.Equal(new[] { "asp" }, row.filt_ext);
            Assert.Equal(new[] { "asp", "jsp" }, Assert.Single(FileupRules(hids)).filt_ext);
        }

        [Fact]
        public void AntiTamper_EditedExclusionsReplaceRuleThenDeleteAll()
        {
            var hids = TestServer.Select("tamper-edit").hids;
            var sub = new SubWebAnti { AllowCreate = true, IsFolder = true, WebAntiPath = @"D:\site\*", SubItems = new ObservableCollection<string> { @"D:\site\cache\*" } };
            var control = new AsveSecModelControl();
            Await(h => control.add_anti_tamper_rule2_end += h, () => control.call_add_anti_tamper_rule2_async(hids,
                new Rpc.WebAntiTamperInfoEx { is_allow_create = sub.AllowCreate, protect_path = sub.WebAntiPath, except_path = sub.SubItems.ToArray() }));

            // The edit dialog works on a JSON copy, as SelectSubItem makes it.
            SubWebAnti copy = sub.ToJsonString().FromJsonString<SubWebAnti>();
            copy.SubItems.Add(@"D:\site\upload\*");
            Assert.Single(sub.SubItems);
            Assert.True(Await(h => control.add_anti_tamper_rule2_end += h, () => control.call_add_anti_tamper_rule2_async(hids,
                new Rpc.WebAntiTamperInfoEx { is_allow_create = copy.AllowCreate, protect_path = copy.WebAntiPath, except_path = copy.SubItems.ToArray() })));

            var rules = new List<Rpc.WebAntiTamperInfoEx>();
            Assert.True(control.call_get_anti_tamper_rules2(hids, rules));
            var rule = Assert.Single(rules);
            Assert.True(rule.is_allow_create);
            Assert.Equal(new[] { @"D:\site\cache\*", @"D:\site\upload\*" }, rule.except_path);

            // Delete all sends "*".
            Assert.True(Await(h => control.del_anti_tamper_rule_end += h, () => control.call_del_anti_tamper_rule_async(hids, "*")));
            rules.Clear();
            control.call_get_anti_tamper_rules2(hids, rules);
            Assert.Empty(rules);
        }
    }
}
