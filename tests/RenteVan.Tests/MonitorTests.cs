using RenteVan.MonitorSystem.ViewModel;
using RenteVan.MonitorWeb;
using RenteVan.MonitorWeb.ViewModel;
using Xunit;

namespace RenteVan.Tests
{
    /// <summary>System (RenteVan.MonitorSystem) and web server (RenteVan.MonitorWeb) monitoring: the alarm method mask the pages send.</summary>
    public class MonitorTests
    {
        [Fact]
        public void SystemAlarmMethods_ReadBackAsTheWebPagesReadThem()
        {
            // The CPU page builds its mask from AlarmType; every page reads 4 pop-up, 2 SMS, 1 mail.
            uint mask = (uint)(AlarmType.eWARMING_METHOD_SHOW_WINDOWS | AlarmType.eWARMING_METHOD_SMS);

            Assert.True(mask.IsAlarmBox());
            Assert.True(mask.IsAlarmSMS());
            Assert.False(mask.IsAlarmMail());
        }

        [Fact]
        public void SiteAlarmSettings_GiveTheMaskTheyAreReadFrom()
        {
            var pool = new IISPoolMonitor { WinAlarm = true, MailAlarm = true };

            uint mask = pool.GetMethodIntByMethod();

            Assert.Equal(5u, mask);
            Assert.True(mask.IsAlarmBox());
            Assert.False(mask.IsAlarmSMS());
            Assert.True(mask.IsAlarmMail());
        }
    }
}
