using System.Collections.Generic;
using System.Collections.ObjectModel;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>
    /// Multi-server console (RenteVan.Mvvm). MultiServerMainViewModel reads Application.Current when it is
    /// created, ScanViewModel's score setter and NotifyViewModel's fields are WPF: under Mono only
    /// the per-server update view model and the alert payload load.
    /// </summary>
    public class MultiServerTests
    {
        [Fact]
        public void CheckVersion_FindsTheNewerAgent_UpdateMakesItCurrent()
        {
            var server = TestServer.Select("updt");
            var vm = UpdtViewModel.CreateInstance(server.newMachineId);

            UpdtViewModel checkedVm = null;
            vm.AsyncGetServerNewVersion(r => checkedVm = r);
            TestServer.Until(() => checkedVm != null);
            Assert.True(vm.ExistUpdt);
            Assert.Equal("3.1.2", vm.NewVersion);

            JResult updated = null;
            vm.AsyncUpdtServer(r => updated = r);
            TestServer.Until(() => updated != null);
            Assert.True(updated.Result);

            checkedVm = null;
            vm.AsyncGetServerNewVersion(r => checkedVm = r);
            TestServer.Until(() => checkedVm != null);
            Assert.False(vm.ExistUpdt);
            Assert.Equal("3.1.2", vm.NowVersion);
        }

        [Fact]
        public void Update_WithoutAVersionCheck_IsRefused()
        {
            var server = TestServer.Select("updt-unchecked");
            JResult updated = null;
            UpdtViewModel.CreateInstance(server.newMachineId).AsyncUpdtServer(r => updated = r);
            Assert.False(updated.Result);
        }

        [Fact]
        public void CloudAlert_CarriesItsServerThroughTheMessengerEncoding()
        {
            var server = TestServer.Select("alert");
            server.ServerUpdt = UpdtViewModel.CreateInstance(server.newMachineId);
            var sent = new List<WarningWindowEx> { new WarningWindowEx { type = "服务器下线通知", desc = "alert 已下线", Server = server } };

            var shown = JsonHelper.Decrypt<List<WarningWindowEx>>(JsonHelper.Encrypt(sent));

            Assert.Equal("alert 已下线", shown[0].desc);
            Assert.Equal("alert", shown[0].Server.newMachineId);
        }
    }
}
