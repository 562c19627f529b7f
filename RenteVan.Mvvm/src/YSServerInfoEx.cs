/*
 * Extends LoginServerInfo with eight bindable server fields. These hold the health score, its
 * protection days, intrusion counts, IIS and Apache presence, and external and internal IP. Each
 * setter stores the value and raises OnPropertyChanged only when the value actually changes.
 * Assigning an equal value therefore sends no notification, which avoids needless binding
 * refreshes.
 */
namespace RenteVan.Mvvm
{
    /// <summary>
    /// 管理服务器信息扩展类
    /// </summary>
    public class YSServerInfoEx : LoginServerInfo
    {
        #region -------- 公共属性 ------------
        /// <summary>
        /// 获得/设置 服务器体检分数
        /// </summary>
        public int Score
        {
            get
            {
                return score;
            }

            set
            {
                // The guard skips notification when the value is unchanged. For example, setting
                // Score to 80 twice raises the event only the first time.
                if (score != value)
                {
                    score = value;
                    // The name passed must match the property name exactly, because listeners find
                    // the changed property by this string.
                    OnPropertyChanged("Score");
                }
            }
        }
        /// <summary>
        /// 获得/设置 服务器体检分数保护天数
        /// </summary>
        public int ProtectDays
        {
            get
            {
                return protectDays;
            }

            set
            {
                if (protectDays != value)
                {
                    protectDays = value;
                    OnPropertyChanged("ProtectDays");
                }
            }
        }
        /// <summary>
        /// 获得/设置 服务器入侵事件总次数
        /// </summary>
        public int InterceptCount
        {
            get
            {
                return interceptCount;
            }

            set
            {
                if (interceptCount != value)
                {
                    interceptCount = value;
                    OnPropertyChanged("InterceptCount");
                }
            }
        }
        /// <summary>
        /// 获得/设置 最近5天内入侵次数
        /// </summary>
        public int InterceptDayCount
        {
            get
            {
                return interceptDayCount;
            }

            set
            {
                if (interceptDayCount != value)
                {
                    interceptDayCount = value;
                    OnPropertyChanged("InterceptDayCount");
                }
            }
        }
        /// <summary>
        /// 获得/设置 服务器是否存在IIS
        /// </summary>
        public bool ExistIIS
        {
            get
            {
                return existIIS;
            }

            set
            {
                if (existIIS != value)
                {
                    existIIS = value;
                    OnPropertyChanged("ExistIIS");
                }
            }
        }
        /// <summary>
        /// 获得/设置 服务器是否存在Apache
        /// </summary>
        public bool ExistApache
        {
            get
            {
                return existApache;
            }

            set
            {
                if (existApache != value)
                {
                    existApache = value;
                    OnPropertyChanged("ExistApache");
                }
            }
        }
        /// <summary>
        /// 获得/设置 外网IP
        /// </summary>
        public string ExtranetIP
        {
            get
            {
                return extranetIP;
            }

            set
            {
                // String inequality compares contents, so assigning an equal IP string held in a
                // different instance does not raise a notification.
                if (extranetIP != value)
                {
                    extranetIP = value;
                    OnPropertyChanged("ExtranetIP");
                }
            }
        }
        /// <summary>
        /// 获得/设置 服务内网IP
        /// </summary>
        public string IntranetIP
        {
            get
            {
                return intranetIP;
            }

            set
            {
                if (intranetIP != value)
                {
                    intranetIP = value;
                    OnPropertyChanged("IntranetIP");
                }
            }
        }
        #endregion

        #region -------- 私有变量 -------------
        /// <summary>
        /// Backing fields start as 0, false or null. Until a setter runs, the properties return
        /// those defaults.
        /// </summary>
        private int score;
        private int protectDays;
        private int interceptCount;
        private int interceptDayCount;
        private bool existIIS;
        private bool existApache;
        private string extranetIP;
        private string intranetIP;
        #endregion
    }
}
