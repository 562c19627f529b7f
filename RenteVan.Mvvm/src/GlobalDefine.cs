namespace RenteVan.Mvvm
{
    public enum SystemType
    {
        /// <summary>
        /// Values run on from 100, so eQuerySessions is 101 up to eCheckFileRights at 117;
        /// inserting a member shifts every later value.
        /// </summary>
        eTaskScheduler = 100, // 任务计划
        eQuerySessions,       // 后台管理员
        eFindCloneAccount,    // 管理员组的克隆账号
        eFindHideAccount,     // 隐藏账号
        eCheckSelfProtectZone,// 程序保护区域
        eCheckSystemProtectZone, // 系统重要文件区域
        eWebuploadProtectZone,  // 文件上传区域
        eWebAntiTamperZone,     // 反篡改
        eCheckWebCCProtect,     // cc防护
        eCheckWebExtSecureProtect,  // 扩展安全防护
        eCheckWebLeechProtect,      // 防盗链防护
        eCheckWebMultiDownProtect,  // 多线程下载防护
        eCheckWebRedirectProtect,   // 跳转防护
        eCheckWebSecureProtect,     // 安全防护
        eCheckWebSensitiveProtect,  // 过滤防护
        eCheckLoginRestrict,        // 登录防护
        eCheckFileRights,           // 危险权限
        /// <summary>
        /// Pinned at 120 so the two status values stay fixed after the gap left at 118 and 119;
        /// eCheckIgnore follows as 121.
        /// </summary>
        eCheckSafe = 120,           // 安全检测
        eCheckIgnore,               // 关闭检测
        // Linux checks the home page (RenteVan.HomePage) names; on Linux 108, 112 and 113 carry these.
        SysSSHPort = 108,           // SSH port
        SysRootLoginPwd = 112,      // root login by password
        SysRootLoginPublicKey = 113,// root login by public key
        SysHideFilesAndFiles = 118, // hidden files
        SysSSHTimeout = 119,        // SSH session timeout
        SysIdleTimeout = 122,       // idle session timeout
    }

    /// <summary>
    /// 事件类型
    /// </summary>
    public enum eNotifyType
    {
        /// <summary>
        /// Members take values from 0 by position; adding one in the middle renumbers everything
        /// after it.
        /// </summary>
        ProtectPowerChanged,
        ScanShowMask,
        ScanRemoveMask,
        ScanWebCancelIgnoreChange,
        ScanWebCancelFixedChange,
        ScanWebDelFixedChange,
        OnXmlDocumentChange,
        YSServerFilterChange,
        MultiDesktopLogin,
        LoginExist,
        SingleLoginFail,
        SingleLogin,
        SingleResetLoginFail,
        SingleResetLoginSuccess,
        SingleDisconnect,
        CloudConnectSuccess,
        CloudConnectFail,
        CloudResetConnectSuccess,
        CloudResetConnectFail,
        CloudDisconnect,
        CloudServerRegister,
        CloudServerUnRegister,
        CloudServerOnLine,
        CloudServerOffLine,
        CloudServerRestart,
        CloudServerDisconnect,
        CloudServerUpdt,
        OnSelectGroupChanged,
        OnProtectLevelChange,
        MultiOperateLogChange,
        OnNotifyChange,
        OnMultiMessageNotify,
        YSShowDialog,
        CloudServerRefresh,
    }

    public enum WebDenyLogType
    {
        /// <summary>
        /// Values count up from 0 by position, so new kinds belong at the end or every stored or
        /// received type number after them changes meaning.
        /// </summary>
        DENY_CC_BLACK_LIST = 0x00,  // 拒绝CC黑名单IP访问
        DENY_CC_ATTACK,             // 拒绝CC攻击的IP访问
        DENY_MALFORM_FILE,          // 拒绝畸形文件访问
        /// <summary>
        /// Kept beside DENY_MALFORM_FILE so that log entries written with this number still map to
        /// a type.
        /// </summary>
        DENY_FILE_PARSE_VUL,        // 针对文件解析漏洞形成的畸形文件的攻击访问(兼容旧版本的日志)
        DENY_LEECH,                 // 拒绝盗链外站的资源访问
        DENY_MULTI_DOWN,            // 拒绝多线程下载工具下载请求
        DENY_APPLICATION_VAL,       // 危险请求参数应用层验证，拒绝访问
        DENY_OVERFLOW,              // 拒绝访问形成缓冲区溢出错误的攻击请求的访问
        DENY_SQL_INJECT,            // 拒绝访问sql注入攻击类型的请求
        DENY_XSS_INJECT,            // 拒绝访问xss脚本注入攻击类型的请求
        DENY_FILE_DOWNLOAD,         // 拒绝文件下载或访问
        DENY_METHOD_PROTECT,        // 拒绝危险访问方式的访问(HTTP方法保护模块)
        DENY_SENSITIVE,             // 过滤机制拒绝访问
        DENY_BACKGROUND,            // 拒绝访问色情、反动等敏感数据的访问
        DENY_DANGEROUS_COMPONENT,   // 拒绝访问组件漏洞攻击请求
        DENY_CONNECT,               // 拒绝访问超出最大连接数范围的访问
        REPORT_SPIDERINFO,          // 报告spider客户端爬虫访问
        REPORT_CC_PROXY_SERVER,     // 有代理客户端访问
        DENY_CC_PROXY_SERVER_BLACK_LIST,    // 拒绝代理服务器加入CC黑名单
        ACTIVE_DEFENSE,             // 主动防御避免病毒蠕虫利用计算机中的系统漏洞实现快速的扩散和传播
        DENY_X_FORWARDED_FOR,       // 报告有使用代理上传X-Forwarded-For的告警日志
    }

    /// <summary>
    /// 告警方式类型
    /// </summary>
    public enum METHOD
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
        /// 弹窗
        /// </summary>
        eWARMING_METHOD_SUSPENSION_BOX = 0x04
    }

    /// <summary>
    /// 平台类型
    /// </summary>
    public enum OSType
    {
        ePLANTFORM_WINDOWS,     // windows
        ePLANTFORM_LINUX,       // linux
        ePLANTFORM_AIX,         // aix
        ePLANTFORM_SOLARIS,     // solaris
        ePLANTFORM_HPUX,        // hp unix
        ePLANTFORM_FREEBSD,     // freebsd
        /// <summary>
        /// None is last and equals 6, not 0, so a default OSType is ePLANTFORM_WINDOWS.
        /// </summary>
        None,
    }

    /// <summary>
    /// IP列表类型
    /// </summary>
    public enum IPListType
    {
        BlackList,      // 黑名单
        WhiteList,      // 白名单
    }

    /// <summary>
    /// 更新类型
    /// </summary>
    public enum eUpdateType
    {
        AutomaticUpdates,   // 自动更新
        ManuallyUpdate,     // 手动更新
    }

    /// <summary>
    /// 支持的快捷键列表
    /// </summary>
    public enum HotKeyFlags
    {
        /// <summary>
        /// 没有
        /// </summary>
        MOD_None = 0x00,
        /// <summary>
        /// Alt键
        /// </summary>
        MOD_ALT = 0x01,
        /// <summary>
        /// Ctrl键
        /// </summary>
        MOD_CONTROL = 0x02,
        /// <summary>
        /// Shift键
        /// </summary>
        MOD_SHIFT = 0x04,
        /// <summary>
        /// Win键
        /// </summary>
        MOD_WIN = 0x08
    }

    /// <summary>
    /// 登录验证码
    /// </summary>
    public enum LoginVerifyMode
    {
        /// <summary>
        /// None is 0, the default, meaning no extra login data was asked for.
        /// </summary>
        None,
        CD_NEED_MORE_DATA_IMAGE,                // 验证码
        CD_NEED_MORE_DATA_MAC,                  // Mac地址
        CD_NEED_MORE_DATA_PASSWORD              // 密码不正确
    }
    /// <summary>
    /// 主窗体类型（CommonResource.MainWindowType 的取值）
    /// </summary>
    public enum MainWindowType
    {
        ServerGroup = 0,    // 服务器端主窗体
        Server = 1,         // 单台服务器登录
        MultiUser = 2,      // 云账号多服务器
        MultiUserGroup = 3, // 云账号服务器分组
    }

    /// <summary>
    /// 巡检状态（MachineInfo.scanScore 的特殊值）
    /// </summary>
    public enum eSCAN_STATUS
    {
        ON_SCANING = -3,    // 正在巡检
        NOT_SCAN = -2,      // 未巡检
        FAILURE_SCAN = -1,  // 巡检中断
    }

    /// <summary>
    /// 服务器在线状态（MachineInfo.onlineStatus）
    /// </summary>
    public enum eSERVER_STATUS
    {
        OFF_LINE = 0,
        ON_LINE = 1,
    }
}
