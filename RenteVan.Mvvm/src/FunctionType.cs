namespace RenteVan.Mvvm
{
    /// <summary>
    /// 功能类型
    /// </summary>
    public enum FunctionType
    {
        /// <summary>
        /// Members take values from 0 by position; sub-areas follow their parent area, such as
        /// Web_Security after Web.
        /// </summary>
        HomePage,           // 首页
        Web,                // Web
        Web_Security,       // 安全防护
        Web_Components,     // 组件防护
        Web_Redirect,       // 域名跳转防护
        Web_Fileup,         // 文件上传防护
        Web_AntiTamper,     // 反篡改防护
        Web_WordFilter,     // 过滤防护
        /// <summary>
        /// Web_WordFilter_Header and Web_Flow_CC_Header sit ahead of Web_Flow, so any range check
        /// by value from Web to Web_Flow also takes them in.
        /// </summary>
        Web_WordFilter_Header,  //header防护
        Web_Flow_CC_Header,               // CC防护(Header防护)
        Web_Flow,           // 流量防护
        Web_Flow_CC,        // CC防护
        Web_Flow_Leech,     // 防盗链防护
        Web_Flow_MultiDown, // 多线程下载防护
        System,             // 系统
        System_Login,       // 登录防护
        System_RenteVan,      // 程序自身防护
        System_OS,          // 系统防护
        Optimization,       // 补丁优化
        Opt_System,         // 系统补丁
        Opt_ServerLeak,     // 服务器漏洞
        Monitor,            // 监控
        Monitor_System,     // 系统监控
        Monitor_System_CPU,     // cpu监控
        Monitor_System_Memory,  // 内存监控
        Monitor_System_Disk,    // 磁盘空间监控
        Monitor_System_Network, // 网络监控
        Monitor_Web,            // web服务监控
        Monitor_Web_IISSite,    // iis站点监控
        Monitor_Web_IISPool,    // iis应用池监控
        Monitor_Web_ApacheSite, // apache监控
        Monitor_Web_NginxSite,  // nginx监控
        Log,                // 日志
        Log_Protect,        // 安全日志
        Setting_Scan,       // 扫描设置
        Setting_Scan_Ignore,// 忽略设置
        Setting_Scan_Fixed, // 已处理设置
        Setting_Common,     // 常用设置
        Setting_ImportAndExport,// 备份和恢复
        Setting_Log,        // 日志设置
        Setting_IPBlackWhiteList, // IP黑白名单
        Setting_TrustedDomain,// 可信域名
        Multi_Manage,       // 批量处理
        AutoScan,           // 自动扫描
        UnLockSudo,         // 解锁sudo
        /// <summary>
        /// Distinct from Setting_IPBlackWhiteList even though both bear the same label, so the two
        /// are never interchangeable.
        /// </summary>
        IPBlackList,        // IP黑白名单
        OnServerOnLine,     // 服务器上线
        OnServerOffLine,    // 服务器下线
        OnServerUpdtNotify, // 服务器升级通知
        Other,              // 其它功能
        KeyStatus,          // Linux: root public-key login
        RootInvade,         // Linux: root password login
        FileMonitor,        // Linux: hidden files
        SshEnhance,         // Linux: SSH port
        SshTimeout,         // Linux: SSH timeout
        SystemReinfo,       // Linux: idle timeout
        /// <summary>
        /// None is last, not 0, so a default FunctionType is HomePage.
        /// </summary>
        None,
    }
}
