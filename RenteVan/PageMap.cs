using System.Windows.Controls;
using RenteVan.Mvvm;

namespace RenteVan
{
    /// <summary>
    /// The one place that maps a menu FunctionType to its page. A type with no page here
    /// (Log_Protect: its page is not part of this code) shows nothing.
    /// </summary>
    public static class PageMap
    {
        public static UserControl CreatePage(FunctionType type)
        {
            switch (type)
            {
                case FunctionType.Opt_System: return new RenteVan.Optimization.OptimizationUI();
                case FunctionType.Opt_ServerLeak: return new RenteVan.Optimization.SystemLeak.SystemLeakUI();
                case FunctionType.Web_Fileup: return new RenteVan.Web.Fileup.FileupUI();
                case FunctionType.Web_AntiTamper: return new RenteVan.Web.AntiTamper.AntiTamperUI();
                case FunctionType.HomePage: return new RenteVan.HomePage.HomePageUI();
                case FunctionType.Monitor_System: return new RenteVan.MonitorSystem.MonitorSystemUI();
                case FunctionType.Monitor_Web: return new RenteVan.MonitorWeb.MonitorWebUI();
                case FunctionType.Web_WordFilter: return new RenteVan.Web.WordFilter.WordFilterUI();
                case FunctionType.Web_Flow_CC: return new RenteVan.Web.Collapsar.CollapsarUI();
                case FunctionType.Web_Flow_MultiDown: return new RenteVan.Web.MultiDown.MultiDownUI();
                case FunctionType.Web_Flow_Leech: return new RenteVan.Web.Leech.LeechUI();
                case FunctionType.Web_Redirect: return new RenteVan.Web.Redirect.RedirectUI();
                case FunctionType.Web_Security: return new RenteVan.Web.Security.SecurityUI();
                case FunctionType.System_Login: return new RenteVan.LoginRestrict_.LoginRestrictUI();
                default:
                    return null;
            }
        }
    }
}
