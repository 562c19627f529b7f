namespace RenteVan.OptView
{
    /// <summary>
    /// 功能所属的防护系统（FunctionInfo.SystemTypeValue）
    /// </summary>
    public enum VSystemType
    {
        Web_Vuldefense,     // 网站漏洞防护
        Web_Authstrictor,   // 网站后台保护
        Web_Redirect,       // 后台路径重定向
        Web_Fileup,         // 上传防护
        Web_AntiTamper,     // 防篡改
        Web_Sensitive,      // 敏感词过滤
        Web_NetCC,          // 防CC攻击
        Web_Leech,          // 防盗链
        Web_MultiDown,      // 防多线程下载
        LoginDefense,       // 登录防护
        SystemItself,       // 系统自身防护
        Firewall,           // 防火墙
    }
}
