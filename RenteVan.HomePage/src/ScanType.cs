using System.Windows;
using System.Windows.Controls;

namespace RenteVan.HomePage
{
    /// <summary>
    /// Members take the default values 0 to 4 in declared order.
    /// </summary>
    public enum ScanType
    {
        Risk,//风险
        Ignore,//忽略
        Insulate,//隔离
        Prompt,//提示
        Safety,//安全
    }
    /// <summary>
    /// Values start at 1, so default(WebType) matches no member.
    /// </summary>
    public enum WebType
    {
        WebShell=1,//Webshell
        WebTrojan=2,//Web木马后门
        WebAnti=3,//检测到存在安全隐患
        WebSafe=4,//暂未检测到安全隐患
        WebAbnormal=5,//过多异常情况文件
        WebIgnore=6,//以忽略文件
        WebInsulate=7,//已隔离文件
    }
}
