using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JRpc.LoginRestrict;
using RenteVan.LoginRestrict.Model;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>RenteVan.LoginRestrict: login restriction rules between the RPC form and the page's rows.</summary>
    public class LoginRestrictTests
    {
        [Fact]
        public void RpcToLocal_ReadsIpPairsTimeQuadsAndPcNames()
        {
            var row = UserRestrictInfo_UI.RpcToLocal(new UserRestrictInfo_V2
            {
                uid = "1001",
                uname = "webadmin",
                uips = new uint[] { 0xC0000201, 0xC0000209, 0x0A000001 },
                utimespans = new uint[] { 8, 5, 17, 30, 22, 0 },
                pc_names = new[] { "OFFICE-PC", "OFFICE-PC" }
            });

            // The odd trailing IP and the partial time group are dropped; times are zero-padded.
            Assert.True(row.IpRuleEnable);
            Assert.Equal(new[] { "192.0.2.1 - 192.0.2.9" }, row.IPAddress);
            Assert.Equal(new[] { "08:05 - 17:30" }, row.Times);
            Assert.Equal(new[] { "OFFICE-PC", "OFFICE-PC" }, row.PCNames);
            Assert.True(row.ComputerNameEnable);
        }

        [Fact]
        public void RpcToLocal_EmptyArraysLeaveTheKindsOff()
        {
            var row = UserRestrictInfo_UI.RpcToLocal(new UserRestrictInfo_V2 { uid = "-1", uips = new uint[0], pc_names = new string[0] });

            Assert.False(row.IpRuleEnable);
            Assert.False(row.TimeRuleEnable);
            Assert.False(row.ComputerNameEnable);
        }

        [Fact]
        public void LocalToRpc_SendsOnlyEnabledKinds()
        {
            var row = new UserRestrictInfo_UI { uid = "500", uname = "Administrator", alarm_method = 4, IpRuleEnable = true, TimeRuleEnable = true };
            row.IPAddress.Add("192.0.2.9 - 192.0.2.10");
            row.Times.Add("08:05 - 17:30");
            row.PCNames.Add("OFFICE-PC");

            UserRestrictInfo_V2 rule = UserRestrictInfo_UI.LocalToRpc(row);

            Assert.Equal(new uint[] { 0xC0000209, 0xC000020A }, rule.uips);
            Assert.Equal(new uint[] { 8, 5, 17, 30 }, rule.utimespans);
            Assert.Empty(rule.pc_names);
            Assert.Equal(4u, rule.alarm_method);
            Assert.True(rule.is_restrict);
        }

        [Fact]
        public void AddedRule_LoadsBackAsTheSameRow()
        {
            string[] hids = TestServer.Select("login-restrict-add").hids;
            var row = new UserRestrictInfo_UI { uid = "1001", uname = "webadmin", alarm_method = 4, IpRuleEnable = true, ComputerNameEnable = true };
            row.IPAddress.Add("198.51.100.1 - 198.51.100.20");
            row.PCNames.Add("OFFICE-PC");

            var api = new JRpc.LoginRestrict.LoginRestrict();
            var done = new ManualResetEventSlim();
            ECR result = null;
            api.set_user_restrict_v2_end += (ec, p) => { result = ec; done.Set(); };
            UserRestrictInfo_V2 sent = UserRestrictInfo_UI.LocalToRpc(row);
            api.call_set_user_restrict_v2_async(hids, sent.uid, sent);
            Assert.True(done.Wait(5000));
            Assert.True(result);

            var rules = new List<UserRestrictInfo_V2>();
            api.call_get_all_restrict_infos_v2(hids, rules, true);
            var loaded = UserRestrictInfo_UI.RpcToLocal(rules.Single(A => A.uid == "1001"));

            Assert.Equal(row.IPAddress, loaded.IPAddress);
            Assert.Equal(row.PCNames, loaded.PCNames);
            Assert.False(loaded.TimeRuleEnable);
        }

        [Fact]
        public void EditingTheClone_LeavesTheRowUnchanged()
        {
            var row = new UserRestrictInfo_UI { uid = "500", IpRuleEnable = true };
            row.IPAddress.Add("192.0.2.1 - 192.0.2.9");

            // The rule editor works on a clone; on Cancel the clone is dropped.
            UserRestrictInfo_UI clone = row.GetClone();
            clone.IPAddress.Clear();
            clone.Times.Add("08:00 - 09:00");

            Assert.Equal(new[] { "192.0.2.1 - 192.0.2.9" }, row.IPAddress);
            Assert.Empty(row.Times);
        }

        [Fact]
        public void IpRangeEnds_CompareAsNumbersNotText()
        {
            // The IP range editor refuses a begin above the end by these values; a blank end is 0.
            Assert.True(PublicResource.ConvertIPToInt("192.0.2.9") < PublicResource.ConvertIPToInt("192.0.2.10"));
            Assert.Equal(0, PublicResource.ConvertIPToInt("0.0.0.0"));
        }
    }
}
