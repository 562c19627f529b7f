/*
 * Holds branding and link settings as bindable properties: display strings such as titles and
 * image or page addresses, plus boolean flags that switch buttons on or off. Every setter stores a
 * new value only when it differs from the current one, then calls OnPropertyChanged with the
 * property's own name, so a bound view refreshes just the field that changed. String settings
 * start as null and every flag starts as true, so an unset configuration shows all optional
 * buttons but carries no addresses. Nothing here loads or validates values, and callers may assign
 * them in any order.
 */
namespace RenteVan.Mvvm
{
    /// <summary>
    /// OEM配置文件
    /// </summary>
    public class OEMConfig : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Title; like every string setting in this class it stays null until
        /// assigned.
        /// </summary>
        private string title;

        /// <summary>
        /// 默认标题
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                // String inequality compares contents, so assigning an equal string, or null over
                // null, raises no event; only a real change reaches listeners.
                if (title != value)
                {
                    title = value;
                    // The literal name must match the property name exactly; if the property is
                    // renamed and this string is not, bound views keep showing the old value.
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Kept as whatever text the caller supplies; no check is made that it is a reachable or
        /// well-formed address.
        /// </summary>
        private string titleImageUrl;
        /// <summary>
        /// 标题栏图标，菜单栏图标，网页图标等
        /// </summary>
        public string TitleImageUrl
        {
            get { return titleImageUrl; }
            set
            {
                if (titleImageUrl != value)
                {
                    titleImageUrl = value;
                    OnPropertyChanged("TitleImageUrl");
                }
            }
        }

        private string loginBgUrl;

        /// <summary>
        /// 登陆界面背景图片URL
        /// </summary>
        public string LoginBgUrl
        {
            get { return loginBgUrl; }
            set
            {
                if (loginBgUrl != value)
                {
                    loginBgUrl = value;
                    OnPropertyChanged("LoginBgUrl");
                }
            }
        }
        private string homeImgUrl;
        /// <summary>
        /// 首页广告图片URL
        /// </summary>
        public string HomeImgUrl
        {
            get { return homeImgUrl; }
            set
            {
                if (homeImgUrl != value)
                {
                    homeImgUrl = value;
                    OnPropertyChanged("HomeImgUrl");
                }
            }
        }
        private string registerUrl;
        /// <summary>
        /// 注册页面URL
        /// </summary>
        public string RegisterUrl
        {
            get { return registerUrl; }
            set
            {
                if (registerUrl != value)
                {
                    registerUrl = value;
                    OnPropertyChanged("RegisterUrl");
                }
            }
        }

        /// <summary>
        /// Flags default to true, so the login and register buttons count as shown unless a
        /// configuration explicitly sets false.
        /// </summary>
        private bool showLoginRegister = true;
        /// <summary>
        /// 显示登陆注册按钮
        /// </summary>
        public bool ShowLoginRegister
        {
            get { return showLoginRegister; }
            set
            {
                // Setting false twice in a row raises one notification, for the first assignment
                // only, because the second finds the field already equal.
                if (showLoginRegister != value)
                {
                    showLoginRegister = value;
                    OnPropertyChanged("ShowLoginRegister");
                }
            }
        }

        private string forgetPasswordUrl;
        /// <summary>
        /// 忘记密码页面URL
        /// </summary>
        public string ForgetPasswordUrl
        {
            get { return forgetPasswordUrl; }
            set
            {
                if (forgetPasswordUrl != value)
                {
                    forgetPasswordUrl = value;
                    OnPropertyChanged("ForgetPasswordUrl");
                }
            }
        }
        /// <summary>
        /// Assigning an empty string over null counts as a change and notifies, since the two
        /// values differ.
        /// </summary>
        private string rebackAPIUrl;
        /// <summary>
        /// 意见反馈服务器
        /// </summary>
        public string RebackAPIUrl
        {
            get { return rebackAPIUrl; }
            set
            {
                if (rebackAPIUrl != value)
                {
                    rebackAPIUrl = value;
                    OnPropertyChanged("RebackAPIUrl");
                }
            }
        }
        /// <summary>
        /// Starts true like every flag in this class; it changes independently of RebackAPIUrl, so
        /// it can be true while no address is set.
        /// </summary>
        private bool showReback = true;
        /// <summary>
        /// 显示意见反馈按钮
        /// </summary>
        public bool ShowReback
        {
            get { return showReback; }
            set
            {
                if (showReback != value)
                {
                    showReback = value;
                    OnPropertyChanged("ShowReback");
                }
            }
        }
        private string helpCenterUrl;
        /// <summary>
        /// 帮助中心
        /// </summary>
        public string HelpCenterUrl
        {
            get { return helpCenterUrl; }
            set
            {
                if (helpCenterUrl != value)
                {
                    helpCenterUrl = value;
                    OnPropertyChanged("HelpCenterUrl");
                }
            }
        }
        private string userCenterUrl;
        /// <summary>
        /// 用户中心
        /// </summary>
        public string UserCenterUrl
        {
            get { return userCenterUrl; }
            set
            {
                if (userCenterUrl != value)
                {
                    userCenterUrl = value;
                    OnPropertyChanged("UserCenterUrl");
                }
            }
        }

        private string helpQQUrl;
        /// <summary>
        /// QQ联系
        /// </summary>
        public string HelpQQUrl
        {
            get { return helpQQUrl; }
            set
            {
                if (helpQQUrl != value)
                {
                    helpQQUrl = value;
                    OnPropertyChanged("HelpQQUrl");
                }
            }
        }

        /// <summary>
        /// Independent of HelpQQUrl: hiding the button leaves the stored address untouched, and
        /// clearing the address leaves this flag as it is.
        /// </summary>
        private bool showHelpQQ = true;
        /// <summary>
        /// 显示帮助图片按钮
        /// </summary>
        public bool ShowHelpQQ
        {
            get { return showHelpQQ; }
            set
            {
                if (showHelpQQ != value)
                {
                    showHelpQQ = value;
                    OnPropertyChanged("ShowHelpQQ");
                }
            }
        }
        private string weiBoUrl;
        /// <summary>
        /// 官方微博
        /// </summary>
        public string WeiBoUrl
        {
            get { return weiBoUrl; }
            set
            {
                if (weiBoUrl != value)
                {
                    weiBoUrl = value;
                    OnPropertyChanged("WeiBoUrl");
                }
            }
        }
        private bool showWeibo = true;
        /// <summary>
        /// 显示微博按钮
        /// </summary>
        public bool ShowWeibo
        {
            get { return showWeibo; }
            set
            {
                if (showWeibo != value)
                {
                    showWeibo = value;
                    OnPropertyChanged("ShowWeibo");
                }
            }
        }
        private string weiXinUrl;
        /// <summary>
        /// 官方微信
        /// </summary>
        public string WeiXinUrl
        {
            get { return weiXinUrl; }
            set
            {
                if (weiXinUrl != value)
                {
                    weiXinUrl = value;
                    OnPropertyChanged("WeiXinUrl");
                }
            }
        }
        private bool showWeiXin = true;
        /// <summary>
        /// 显示微信按钮
        /// </summary>
        public bool ShowWeiXin
        {
            get { return showWeiXin; }
            set
            {
                if (showWeiXin != value)
                {
                    showWeiXin = value;
                    OnPropertyChanged("ShowWeiXin");
                }
            }
        }
        /// <summary>
        /// The boolean is passed to listeners unchanged; any conversion to a visibility value
        /// happens in whatever binds to it.
        /// </summary>
        private bool isAboutShow = true;
        /// <summary>
        /// 隐藏visible
        /// </summary>
        public bool IsAboutShow
        {
            get { return isAboutShow; }
            set
            {
                if (isAboutShow != value)
                {
                    isAboutShow = value;
                    OnPropertyChanged("IsAboutShow");
                }
            }
        }

        /// <summary>
        /// No code in this class ties this flag to ShowHelpQQ, ShowWeibo, ShowWeiXin or any other
        /// flag; each one changes and notifies on its own, so keeping them in step is up to
        /// callers.
        /// </summary>
        private bool showHelpCenter = true;
        /// <summary>
        /// 与上面的四个联系方式同时显示
        /// </summary>
        public bool ShowHelpCenter
        {
            get { return showHelpCenter; }
            set
            {
                if (showHelpCenter != value)
                {
                    showHelpCenter = value;
                    OnPropertyChanged("ShowHelpCenter");
                }
            }
        }

        /// <summary>
        /// 帐号设置界面标题栏右侧图片
        /// </summary>
        private string multiHomeImgUrl;
        /// <summary>
        /// Same compare, store, then notify order as the other setters; the event reports the name
        /// MultiHomeImgUrl.
        /// </summary>
        public string MultiHomeImgUrl
        {
            get { return multiHomeImgUrl; }
            set
            {
                if (multiHomeImgUrl != value)
                {
                    multiHomeImgUrl = value;
                    OnPropertyChanged("MultiHomeImgUrl");
                }
            }
        }

        /// <summary>
        /// 帐号设置界面左侧菜单栏顶部植入图片
        /// </summary>
        private string multiHomeMeunImgUrl;
        /// <summary>
        /// The name used in the notification keeps the spelling MultiHomeMeunImgUrl, matching the
        /// property name exactly.
        /// </summary>
        public string MultiHomeMeunImgUrl
        {
            get { return multiHomeMeunImgUrl; }
            set
            {
                if (multiHomeMeunImgUrl != value)
                {
                    multiHomeMeunImgUrl = value;
                    OnPropertyChanged("MultiHomeMeunImgUrl");
                }
            }
        }

        #region INotifyPropertyChanged 成员

        /// <summary>
        /// Bindings and other listeners subscribe here; the event is null while nobody is
        /// subscribed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so code outside the setters can raise a notification for any name, even one
        /// matching no property; each setter calls it only after the field is updated, so handlers
        /// that read the property see the new value.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                // Handlers run synchronously on the calling thread with this object as sender, so
                // a setter returns only after every handler finishes.
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

    }
}
