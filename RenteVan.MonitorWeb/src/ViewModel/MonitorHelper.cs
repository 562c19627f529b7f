/*
 * Tests single alarm flag bits in a uint: 1 for mail, 2 for SMS, 4 for box.
 */
using RenteVan.Mvvm;

namespace RenteVan.MonitorWeb.ViewModel
{
    public static class MonitorHelper
    {
        public static bool IsAlarmBox(this uint para)
        {
            // Flags combine independently, so 5 reports both box and mail.
            return (para & 0x00000004) == 0x00000004;
        }

        public static bool IsAlarmSMS(this uint para)
        {
            return (para & 0x00000002) == 0x00000002;
        }

        public static bool IsAlarmMail(this uint para)
        {
            return (para & 0x00000001) == 0x00000001;
        }
    }
}
