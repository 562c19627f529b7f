namespace RenteVan.Mvvm
{
    /// <summary>
    /// Plain data for a console login account. It raises no change notices, so bound UI does not
    /// see later edits.
    /// </summary>
    public class MultiUserInfo
    {
        /// <summary>
        /// 用户id
        /// </summary>
        public string userid { get; set; }
        /// <summary>
        /// 用户名称
        /// </summary>
        public string userName { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string password { get; set; }
        /// <summary>
        /// 登录token
        /// </summary>
        public string accessToken { get; set; }
        /// <summary>
        /// 登录ip地址
        /// </summary>
        public string ip { get; set; }
        /// <summary>
        /// 上次登录所用ip
        /// </summary>
        public string lastLoginIp { get; set; }
        /// <summary>
        /// 上次登录时间
        /// </summary>
        public string lastLoginTime { get; set; }
    }
}
