using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using JRpc;
using RenteVan.Mvvm;

namespace RenteVan.MonitorSystem.ViewModel
{
    /// <summary>
    /// Flag values are OR-combined into alarm_method. For example, mail plus popup is 5.
    /// </summary>
    public enum AlarmType
    {
        /// <summary>
        /// 邮件
        /// </summary>
        eWARMING_METHOD_MAIL = 0x01,

        /// <summary>
        /// 短信
        /// </summary>
        eWARMING_METHOD_SMS = 0x02,

        /// <summary>
        /// Windows弹窗
        /// </summary>
        eWARMING_METHOD_SHOW_WINDOWS = 0x04,
    }
}
