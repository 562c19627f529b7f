using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight.Messaging;
using JRpc;
using RenteVan.Login.ViewModel;
using RenteVan.Mvvm;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>The server login (RenteVan.Login) as the login window runs it, against the agent stand-in.</summary>
    public class LoginTests
    {
        static MainViewModel LoadedViewModel()
        {
            var vm = new MainViewModel();
            vm.LoadedCommand.Execute(null);
            return vm;
        }

        // Signs in to host with the stand-in's account and waits until the server is selected.
        static void SignIn(MainViewModel vm, string host, bool remember)
        {
            vm.SingleSelectUser.Ip = host;
            vm.SingleSelectUser.UserName = (string)Agent.Template["account"]["user"];
            vm.SingleSelectUser.PassWord = (string)Agent.Template["account"]["password"];
            vm.SingleSelectUser.IsMemoryPassWord = remember;
            vm.SingleLoginCommand.Execute(null);
            Assert.True(SpinWait.SpinUntil(() => CommonResource.SelectServer != null && CommonResource.SelectServer.ip == host + ":5555", 5000));
        }

        [Fact]
        public void SingleLogin_SelectsTheServerAndHoldsItsAddress()
        {
            SignIn(LoadedViewModel(), "login-select.test", false);
            // Remember-password is off, so the users file holds no password for it.
            string file = PublicResource.GetCurrentDirectory() + @"\config" + @"\UserLogin.ini";
            Assert.Equal(string.Empty, JsonHelper.Decrypt<List<UserInfo>>(FileOperate.Read(file)).Single(A => A.Ip == "login-select.test").PassWord);

            Assert.Equal(1, CommonResource.MainWindowType);
            Assert.False(string.IsNullOrEmpty(CommonResource.ServerKey));
            Assert.Equal(new[] { "tcp:login-select.test:5555" }, CommonResource.hids);

            // The address stays taken: a second login to it is refused.
            string refused = null;
            var recipient = new object();
            Messenger.Default.Register<NotificationMessage>(recipient, eNotifyType.LoginExist.ToString(), A => refused = A.Notification);
            var again = LoadedViewModel();
            again.SingleSelectUser.Ip = "login-select.test";
            again.SingleLoginCommand.Execute(null);
            Messenger.Default.Unregister(recipient);
            Assert.False(string.IsNullOrEmpty(refused));
        }

        [Fact]
        public void RememberedUser_IsReadBackNewestFirst()
        {
            SignIn(LoadedViewModel(), "login-remember.test", true);

            var next = LoadedViewModel();
            Assert.Equal("login-remember.test", next.SingleSelectUser.Ip);
            UserInfo user = next.SingleUsers.Single(A => A.Ip == "login-remember.test");
            Assert.Equal((string)Agent.Template["account"]["password"], user.PassWord);
            Assert.DoesNotContain(next.MultiUsers, A => A.Ip == "login-remember.test");
        }
    }
}
