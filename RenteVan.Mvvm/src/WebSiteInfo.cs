namespace RenteVan.Mvvm
{
    /// <summary>
    /// 网站站点信息
    /// </summary>
    public class WebSiteInfo
    {
        public string ServerKey { get; set; }

        public string SiteName { get; set; }

        public string Host { get; set; }

        public string IP { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// 网站根目录
        /// </summary>
        public string Path { get; set; }

        public WebSiteType WebType { get; set; }

        public string State { get; set; }
    }
}
