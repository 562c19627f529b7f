using System;

namespace RenteVan.Login.ViewModel
{
    /// <summary>
    /// A remembered login: a server address with its account (IsMultiUser false) or a cloud
    /// account (IsMultiUser true); saved in config\UserLogin.ini.
    /// </summary>
    public class UserInfo
    {
        public string Ip { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string PassWordAgin { get; set; }
        public string[] hids { get; set; }
        public bool IsMemoryPassWord { get; set; }
        public bool IsMultiUser { get; set; }
        public DateTime Time { get; set; }
    }
}
