namespace RenteVan.Mvvm
{
    /// <summary>
    /// 代理端版本信息
    /// </summary>
    public class ServerVer
    {
        public string ServerKey { get; set; }

        public string CurrentVersion { get; set; }

        public string NewVerson { get; set; }
    }
}
