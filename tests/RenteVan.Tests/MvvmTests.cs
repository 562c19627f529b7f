using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RenteVan.Mvvm;
using Xunit;

// The view models keep the selected server in static state: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RenteVan.Tests
{
    /// <summary>Selects a server of the agent stand-in as a single-server login does.</summary>
    static class TestServer
    {
        public static MachineInfo Select(string ip, OSType os = OSType.ePLANTFORM_WINDOWS)
        {
            CommonResource.MainWindowType = (int)MainWindowType.Server;
            CommonResource.SelectServer = new MachineInfo { ip = ip, name = ip, newMachineId = ip, onlineStatus = 1, ServerOS = os };
            return CommonResource.SelectServer;
        }

        public static void Until(Func<bool> done, int milliseconds = 5000)
        {
            var end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>RenteVan.Mvvm: logins and the per-server view models, against the agent stand-in.</summary>
    public class MvvmTests
    {
        static ECR Login(string ip, string user, string password)
        {
            var login = new YSLogin();
            var done = new ManualResetEventSlim();
            bool ok = false;
            login.OnConnectSuccess += (s, e) => { ok = true; done.Set(); };
            login.OnConnectFail += (s, e) => done.Set();
            var account = JRpc.Agent.Template["account"];
            login.Connect(new[] { "tcp:" + ip + ":5555" }, user ?? (string)account["user"], password ?? (string)account["password"], "");
            Assert.True(done.Wait(5000));
            return ok ? new ECR(ECR.OK) : login.LoginError;
        }

        [Fact]
        public void Login_RightPasswordConnects_WrongOneFailsWithLoginError()
        {
            Assert.True(Login("login-server", null, null));
            Assert.Equal(ec.E_LOGIN_FAILED, Login("login-server", null, "wrong"));
        }

        [Fact]
        public void ClientConfig_DamagedFileIsReplacedByDefaults()
        {
            string file = PublicResource.GetFullPath(null, "YSClient.Config");
            FileOperate.Save(file, "damaged");
            ClientConfigOperate.ReadConfig();
            Assert.NotNull(ClientConfigOperate.CacheConfig);
            Assert.False(System.IO.File.Exists(file));
        }

        [Fact]
        public void XmlDocument_SavedChangeIsReadBack_UnchangedSaveRefused()
        {
            const string path = "script/rentevan_config_web_multi_down.xml";
            TestServer.Select("xml-doc");
            var vm = XmlDocumentViewModel.CreateInstance();
            var doc = vm.GetXmlDocument(path);
            var power = doc.SelectSingleNode("//config/config_power/@bool");
            string changed = power.Value == "1" ? "0" : "1";
            power.Value = changed;

            Assert.True(vm.SaveXmlDocument(path, doc));
            Assert.False(vm.SaveXmlDocument(path, doc));

            vm.ClearCahceXml();
            Assert.Equal(changed, vm.GetXmlDocument(path).SelectSingleNode("//config/config_power/@bool").Value);
            Assert.Null(vm.GetXmlDocument("script/no_such_config.xml"));
        }

        [Fact]
        public void ServerFilter_ReportsPluginsAndInstallsOne_RefusesAbsentServer()
        {
            var server = TestServer.Select("filter");
            var vm = ServerFilterViewModel.CreateInstance(server);
            vm.AsyncLoaded();
            // Each flag is answered after its version, so wait for the flags themselves.
            TestServer.Until(() => vm.IsIISFilter != null && vm.IsApacheFilter == true);
            Assert.False(vm.IsIISFilter);

            // The install answers on its own; each reload asks the agent again.
            vm.InstallIIS();
            TestServer.Until(() => { vm.AsyncLoaded(); TestServer.Until(() => vm.IsIISFilter != null); return vm.IsIISFilter == true; });

            JResult result = null;
            vm.InstallTengine(r => result = r);
            Assert.False(result.Result);
            Assert.Equal("Tengine未安装.", result.Message);
        }

        [Fact]
        public void ServerFilter_LinuxHostHasNoIis()
        {
            var vm = ServerFilterViewModel.CreateInstance(TestServer.Select("linux.example", OSType.ePLANTFORM_LINUX));
            vm.AsyncLoaded();
            // Answers come in order: each IIS step is answered before the same Apache step.
            TestServer.Until(() => vm.IsApacheFilter == true);
            Assert.Null(vm.IsIISFilter);
            Assert.Equal("", vm.IISVersion);
        }

        [Fact]
        public void WebSites_ListsTheSitesOfInstalledWebServers()
        {
            var server = TestServer.Select("sites");
            var filter = ServerFilterViewModel.CreateInstance(server);
            filter.AsyncLoaded();
            TestServer.Until(() => !string.IsNullOrEmpty(filter.IISVersion) && !string.IsNullOrEmpty(filter.NginxVersion));

            var vm = WebSiteViewModel.CreateInstance(server);
            TestServer.Until(() => vm.IsGetSitesAsync());

            Assert.Contains(vm.CacheWebSites, A => A.WebType == WebSiteType.IIS);
            Assert.Contains(vm.CacheWebSites, A => A.WebType == WebSiteType.Nginx);
            var site = vm.CacheWebSites.First();
            Assert.Same(site, vm.GetWebSiteByPath(site.Path));
            Assert.Null(vm.GetWebSiteByName("no.such.site"));
        }

        [Fact]
        public void WebSites_LinuxServerListsNoIisSites()
        {
            var server = TestServer.Select("sites-linux", OSType.ePLANTFORM_LINUX);
            var filter = ServerFilterViewModel.CreateInstance(server);
            filter.AsyncLoaded();
            TestServer.Until(() => !string.IsNullOrEmpty(filter.IISVersion) && !string.IsNullOrEmpty(filter.NginxVersion));

            var vm = WebSiteViewModel.CreateInstance(server);
            TestServer.Until(() => vm.IsGetSitesAsync() && vm.CacheWebSites.Count > 0);
            Assert.DoesNotContain(vm.CacheWebSites, A => A.WebType == WebSiteType.IIS);
        }

        [Fact]
        public void ComputeInfo_ShowsTheServersBaseInfo()
        {
            TestServer.Select("compute");
            var vm = ComputeInfoViewModel.CreateInstance();
            var info = JRpc.Agent.Template["base_info"];
            TestServer.Until(() => vm.Memory == "16.0 GB");
            Assert.Equal((string)info["cpu"], vm.CPU);
            Assert.Equal((string)info["os_version"], vm.OS);
            Assert.Null(ComputeInfoViewModel.CreateInstance(""));
        }

        [Fact]
        public void IPList_QueryAddDeleteClear()
        {
            var server = TestServer.Select("iplist");
            var vm = IPBlackListViewModel.CreateInstance(server.newMachineId);
            List<IpScopeEx> black = null, white = null;
            vm.call_query_ip_black_list_async((ok, lst) => black = lst);
            vm.call_query_ip_white_list_async((ok, lst) => white = lst);
            TestServer.Until(() => black != null && white != null);
            int blackCount = black.Count;
            Assert.NotEmpty(white);

            // A duplicate is answered at once, without a call to the agent.
            bool? duplicate = null;
            vm.call_add_ip_black_list_async(new List<string> { black[0].IPAddress }, ok => duplicate = ok);
            Assert.True(duplicate);

            vm.call_add_ip_black_list_async(new List<string> { "192.168.010.001-192.168.10.9" }, null);
            vm.call_delete_ip_black_list_async(new List<string> { black[0].IPAddress }, null);
            vm.call_clear_ip_white_list_async(null);

            // A second machine id on the same server reads the agent's lists afresh.
            TestServer.Until(() =>
            {
                server.newMachineId = Guid.NewGuid().ToString();
                var fresh = IPBlackListViewModel.CreateInstance(server.newMachineId);
                List<IpScopeEx> b = null, w = null;
                fresh.call_query_ip_black_list_async((ok, lst) => b = lst);
                fresh.call_query_ip_white_list_async((ok, lst) => w = lst);
                TestServer.Until(() => b != null && w != null);
                return w.Count == 0 && b.Count == blackCount
                    && b.Any(A => A.IPAddress == "192.168.10.1-192.168.10.9")
                    && b.All(A => A.IPAddress != black[0].IPAddress);
            });
        }

    }
}
