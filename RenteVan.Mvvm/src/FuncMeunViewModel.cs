using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using GalaSoft.MvvmLight.Command;
using System.Windows.Media.Imaging;

using RenteVan.OptView;
using System.Windows;

namespace RenteVan.Mvvm
{
    public class FuncMeunViewModel : YSViewModelBase
    {
        /// <summary>
        /// Created lazily on first CreateInstance and shared across all servers.
        /// </summary>
        private static List<FuncMeunViewModel> CacheInstance = null;

        private List<FunctionInfo> cacheMenu;

        public string machineId { get; private set; }

        public List<FunctionInfo> CacheMenu 
        {
            get { return this.cacheMenu; }
            private set {
                this.cacheMenu = value;
                this.RaisePropertyChanged("CacheMenu");
            }
        }

        private List<FunctionInfo> CacheLstMenu { get; set; }

        /// <summary>
        /// Builds the template list first, because CreateMeun and GetMeun read from CacheLstMenu.
        /// When SystemVer is "1" the full menu is not built here and CacheMenu stays empty until
        /// CreateGovMeun is called. A null server returns early and leaves both lists null.
        /// </summary>
        private FuncMeunViewModel(MachineInfo tmp_server)
        {
            if (tmp_server == null)
                return;
            if (this.CacheMenu == null)
                this.CacheMenu = new List<FunctionInfo>();
            if (this.CacheLstMenu == null)
                this.CacheLstMenu = new List<FunctionInfo>();
            this.machineId = tmp_server.newMachineId;
            this.CreateMeunEx();
            if(PublicResource.SystemVer != "1")
                this.CreateMeun();
        }

        public static FuncMeunViewModel CreateInstance()
        {
            // Uses the currently selected server key.
            return FuncMeunViewModel.CreateInstance(CommonResource.ServerKey);
        }
        public static FuncMeunViewModel CreateInstance(string machineId)
        {
            // A null or empty id returns null without touching the cache.
            if (string.IsNullOrEmpty(machineId))  return null;
            MachineInfo tmp_server = CommonResource.GetServer(machineId);
            return FuncMeunViewModel.CreateInstance(tmp_server);
        }
        public static FuncMeunViewModel CreateInstance(MachineInfo tmp_server)
        {
            // A server with no newMachineId or no hids gets no instance. Callers must handle a
            // null result.
            if (tmp_server == null || string.IsNullOrEmpty(tmp_server.newMachineId) || tmp_server.hids == null) return null;
            if (FuncMeunViewModel.CacheInstance == null)
                FuncMeunViewModel.CacheInstance = new List<FuncMeunViewModel>();
            // One cached instance exists per machine id. A later call with the same id returns the
            // existing menu even if the server's OS or driver state has changed since then.
            FuncMeunViewModel _meunItem = FuncMeunViewModel.CacheInstance
                .Where(A => A.machineId == tmp_server.newMachineId)
                .FirstOrDefault();
            if (_meunItem == null)
            {
                _meunItem = new FuncMeunViewModel(tmp_server);
                FuncMeunViewModel.CacheInstance.Add(_meunItem);
            }
            return _meunItem;
        }

        public List<FunctionInfo> CreateMeun()
        {
            MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
            if (tmp_server == null)
                return null;
            ServerFilterViewModel sfvm = ServerFilterViewModel.CreateInstance(tmp_server);
            List<FunctionInfo> tmp_meun = new List<FunctionInfo>();
            FunctionInfo meun_web = null;
            FunctionInfo tmpMeun = null;

            tmpMeun = this.GetMeun(FunctionType.HomePage);
            tmp_meun.Add(tmpMeun);

            meun_web = this.GetMeun(FunctionType.Web);
            tmpMeun = this.GetMeun(FunctionType.Web_Security);
            meun_web.SubItems.Add(tmpMeun);
            tmpMeun = this.GetMeun(FunctionType.Web_Redirect);
            meun_web.SubItems.Add(tmpMeun);
            // File upload and anti-tamper protection are listed only once the server's driver is
            // initialised.
            if (sfvm.IsInitDrive)
            {
                tmpMeun = this.GetMeun(FunctionType.Web_Fileup);
                meun_web.SubItems.Add(tmpMeun);
                tmpMeun = this.GetMeun(FunctionType.Web_AntiTamper);
                meun_web.SubItems.Add(tmpMeun);
            }
            tmpMeun = this.GetMeun(FunctionType.Web_WordFilter);
            meun_web.SubItems.Add(tmpMeun);
            tmp_meun.Add(meun_web);

            meun_web = this.GetMeun(FunctionType.Web_Flow);
            tmpMeun = this.GetMeun(FunctionType.Web_Flow_CC);
            meun_web.SubItems.Add(tmpMeun);
            tmpMeun = this.GetMeun(FunctionType.Web_Flow_Leech);
            meun_web.SubItems.Add(tmpMeun);
            tmpMeun = this.GetMeun(FunctionType.Web_Flow_MultiDown);
            meun_web.SubItems.Add(tmpMeun);
            tmp_meun.Add(meun_web);

            meun_web = this.GetMeun(FunctionType.System);
            tmpMeun = this.GetMeun(FunctionType.System_Login);
            meun_web.SubItems.Add(tmpMeun);
            tmp_meun.Add(meun_web);

            meun_web = this.GetMeun(FunctionType.Optimization);
            tmpMeun = this.GetMeun(FunctionType.Opt_System);
            meun_web.SubItems.Add(tmpMeun);
            // Vulnerability repair is offered only for Windows servers.
            if (tmp_server.ServerOS == OSType.ePLANTFORM_WINDOWS)
            {
                tmpMeun = this.GetMeun(FunctionType.Opt_ServerLeak);
                meun_web.SubItems.Add(tmpMeun);
            }
            tmp_meun.Add(meun_web);

            meun_web = this.GetMeun(FunctionType.Monitor);
            tmpMeun = this.GetMeun(FunctionType.Monitor_System);
            meun_web.SubItems.Add(tmpMeun);
            tmpMeun = this.GetMeun(FunctionType.Monitor_Web);
            meun_web.SubItems.Add(tmpMeun);
            tmp_meun.Add(meun_web);

            // The log section appears only when MainWindowType is 1. The same rule applies in
            // CreateGovMeun.
            if (CommonResource.MainWindowType == 1)
            {
                meun_web = this.GetMeun(FunctionType.Log);
                tmpMeun = this.GetMeun(FunctionType.Log_Protect);
                meun_web.SubItems.Add(tmpMeun);
                tmp_meun.Add(meun_web);
            }

            if (this.CacheMenu == null)
                this.CacheMenu = new List<FunctionInfo>();
            // The old list is emptied before being replaced, so any holder of the previous
            // reference now sees an empty list. Assigning the new list goes through the setter and
            // raises "CacheMenu".
            this.CacheMenu.Clear();
            this.CacheMenu = tmp_meun;
            return this.CacheMenu;
        }

        public List<FunctionInfo> CreateGovMeun(int level = 3)
        {
            MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
            if (tmp_server == null)
                return null;
            // Clamps level to the range 1..3. For example, 0 or -2 becomes 1 and 5 becomes 3. Only
            // level 3 adds the sections between the home page and the log.
            level = level <= 0 ? 1 : level;
            level = level > 3 ? 3 : level;
            ServerFilterViewModel sfvm = ServerFilterViewModel.CreateInstance(tmp_server);
            List<FunctionInfo> tmp_meun = new List<FunctionInfo>();
            FunctionInfo meun_web = null;
            FunctionInfo tmpMeun = null;

            tmpMeun = this.GetMeun(FunctionType.HomePage);
            tmp_meun.Add(tmpMeun);

            if (level > 2)
            {
                meun_web = this.GetMeun(FunctionType.Web);
                tmpMeun = this.GetMeun(FunctionType.Web_Security);
                meun_web.SubItems.Add(tmpMeun);
                tmpMeun = this.GetMeun(FunctionType.Web_Redirect);
                meun_web.SubItems.Add(tmpMeun);
                // The same driver condition as the full menu applies here.
                if (sfvm.IsInitDrive)
                {
                    tmpMeun = this.GetMeun(FunctionType.Web_Fileup);
                    meun_web.SubItems.Add(tmpMeun);
                    tmpMeun = this.GetMeun(FunctionType.Web_AntiTamper);
                    meun_web.SubItems.Add(tmpMeun);
                }
                tmp_meun.Add(meun_web);
            }
            // Word filter and CC protection appear here as separate top-level headers with one
            // child each. The full menu nests them under Web and Web_Flow.
            if (level > 2)
            {
                meun_web = this.GetMeun(FunctionType.Web_WordFilter_Header);
                tmpMeun = this.GetMeun(FunctionType.Web_WordFilter);
                meun_web.SubItems.Add(tmpMeun);
                tmp_meun.Add(meun_web);
            }

            if (level > 2)
            {
                meun_web = this.GetMeun(FunctionType.Web_Flow_CC_Header);
                tmpMeun = this.GetMeun(FunctionType.Web_Flow_CC);
                meun_web.SubItems.Add(tmpMeun);
                tmp_meun.Add(meun_web);
            }

            if (level > 2)
            {
                meun_web = this.GetMeun(FunctionType.System);
                tmpMeun = this.GetMeun(FunctionType.System_Login);
                meun_web.SubItems.Add(tmpMeun);
                tmp_meun.Add(meun_web);
            }
            if (CommonResource.MainWindowType == 1)
            {
                meun_web = this.GetMeun(FunctionType.Log);
                tmpMeun = this.GetMeun(FunctionType.Log_Protect);
                meun_web.SubItems.Add(tmpMeun);
                tmp_meun.Add(meun_web);
            }

            if (this.CacheMenu == null)
                this.CacheMenu = new List<FunctionInfo>();
            this.CacheMenu.Clear();

            // CreateGovMeun fills the existing CacheMenu instance in place, so the setter does not
            // run and no "CacheMenu" change notification is raised. Anything already holding this
            // list sees the new items directly.
            tmp_meun.ForEach(new System.Action<FunctionInfo>((FunctionInfo A) => { this.CacheMenu.Add(A); }));

            return this.CacheMenu;
        }

        public FunctionInfo GetMeun(FunctionType fType)
        {
            // Lookup is by FType, not Key, so an entry whose Key differs from its enum name (such
            // as "ComponentsWeb") is still found. A type with no template entry yields null.
            FunctionInfo meun = this.CacheLstMenu
                .Where(A => A.FType == fType)
                .FirstOrDefault();
            if (meun != null)
            {
                // The template is copied and given a fresh SubItems collection. Children added by
                // a menu build therefore land on the copy, and the template never piles up
                // sub-items across rebuilds.
                meun = meun.Copy(meun);
                meun.SubItems = new ObservableCollection<FunctionInfo>();
            }
            return meun;
        }

        private void CreateMeunEx()
        {
            MachineInfo tmp_server = CommonResource.GetServer(this.machineId);
            if (this.CacheLstMenu == null)
                this.CacheLstMenu = new List<FunctionInfo>();
            this.CacheLstMenu.Clear();
            // The home icon comes from an absolute OEM-configured URI. All other icons use
            // relative pack URIs into this assembly.
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.HomePage.ToString(),
                FuncName = "首页",
                FType = FunctionType.HomePage,
                ImgSource = new BitmapImage(new System.Uri(PublicResource.JClientOEM.HomeImgUrl)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web.ToString(),
                FuncName = "网站防护",
                FType = FunctionType.Web,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/web.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Security.ToString(),
                FuncName = "网站漏洞防护",
                FuncDesc = "防止黑客通过Web服务器或Web应用程序的漏洞入侵服务器",
                FType = FunctionType.Web_Security,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/loudongfanghu.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_secure.xml",
                SystemTypeValue = (int)VSystemType.Web_Vuldefense
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = "ComponentsWeb",
                FuncName = "网站权限控制",
                FuncDesc = "限制Web服务器对系统资源的访问能力，降低网页木马（WebShell）带来的威胁",
                FType = FunctionType.Web_Components,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/anquanshaxiang.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.Web_Authstrictor
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Redirect.ToString(),
                FuncName = "网站后台防护",
                FuncDesc = "防止黑客暴力猜测网站后台，网站的运营或运维人员可以通过自定义的后台地址访问网站后台，直接访问原始后台地址将被禁止",
                FType = FunctionType.Web_Redirect,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/houtaifanghu.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_redirect.xml",
                SystemTypeValue = (int)VSystemType.Web_Redirect
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Fileup.ToString(),
                FuncName = "文件上传防护",
                FuncDesc = "只允许网站用户将指定类型的文件上传到网站服务器",
                FType = FunctionType.Web_Fileup,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/shangchuanfanghu.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.Web_Fileup
            });
            // The display name depends on SystemVer, while the key and type stay the same, so
            // lookups are unaffected.
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_AntiTamper.ToString(),
                FuncName = PublicResource.SystemVer == "1" ? "文件防篡改" : "暗链挂马防护",
                FuncDesc = "驱动级网页防篡改，保护网站目录下的文件不被修改",
                FType = FunctionType.Web_AntiTamper,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/guamafanghu.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.Web_AntiTamper
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_WordFilter_Header.ToString(),
                FuncName = "敏感词过滤",
                FType = FunctionType.Web_WordFilter_Header,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/web_wordfilter.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_WordFilter.ToString(),
                FuncName = "敏感词过滤",
                FuncDesc = "防止用户提交或浏览色情、反动、暴力等敏感词汇，避免法律风险",
                FType = FunctionType.Web_WordFilter,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/WebPage/neirongguolv.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_sensitive.xml",
                SystemTypeValue = (int)VSystemType.Web_Sensitive
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Flow.ToString(),
                FuncName = "流量防护",
                FType = FunctionType.Web_Flow,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/flow.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Flow_CC_Header.ToString() ,
                FuncName = "抗CC攻击",
                FType = FunctionType.Web_Flow_CC_Header,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/web_cc.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Flow_CC.ToString() ,
                FuncName = "抗CC攻击",
                FuncDesc = "智能检测并防御CC攻击，保证网站正常服务能力",
                FType = FunctionType.Web_Flow_CC,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/FlowPage/CC.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_cc.xml",
                SystemTypeValue = (int)VSystemType.Web_NetCC
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Flow_Leech.ToString() ,
                FuncName = "网站防盗链",
                FuncDesc = "禁止网站的图片、视频资源等内容被非法盗用，保护网站资源及带宽",
                FType = FunctionType.Web_Flow_Leech,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/FlowPage/fangdaolian.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_leech.xml",
                SystemTypeValue = (int)VSystemType.Web_Leech
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Web_Flow_MultiDown.ToString() ,
                FuncName = "多线程下载",
                FuncDesc = "防止迅雷等多线程下载工具采用多线程机制下载网站资源，避免单个用户占用过多带宽资源",
                FType = FunctionType.Web_Flow_MultiDown,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/FlowPage/duoxianchen.png", System.UriKind.Relative)),
                XmlPath = @"script/rentevan_config_web_multi_down.xml",
                SystemTypeValue = (int)VSystemType.Web_MultiDown
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.System.ToString() ,
                FuncName = "登录防护",
                FType = FunctionType.System,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/loginProtect.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            // When the server lookup returns null, the description falls back to the Windows
            // wording.
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.System_Login.ToString(),
                FuncName = "登录防护",
                FuncDesc = string.Format("通过增强{0}远程桌面的登录认证方式来防止非法用户入侵服务器", tmp_server==null || tmp_server.ServerOS== OSType.ePLANTFORM_WINDOWS ? "Windows":"Linux"),
                FType = FunctionType.System_Login,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/SystemPage/denglufanghu.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.LoginDefense
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.System_RenteVan.ToString(),
                FuncName = "云锁自身防护",
                FType = FunctionType.System_RenteVan,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/SystemPage/denglufanghu.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.SystemItself
            });
            // The description depends on SystemVer and the server OS. When SystemVer is "1" it is
            // plain text with CRLF breaks. Otherwise it is FlowDocument XAML markup so the view
            // can render the bold red word. The XML namespaces are required for that markup to
            // load.
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.System_OS.ToString(),
                FuncName = "操作系统加固",
                FuncDesc = PublicResource.SystemVer == "1" ? 
                (tmp_server == null || tmp_server.ServerOS == OSType.ePLANTFORM_WINDOWS ? "操作系统加固开启后，将禁止以下操作：\r\n(1)将非管理员组账户添加到管理员组;\r\n(2)在系统目录下对可执行类型文件进行写操作;\r\n(3)修改host文件;\r\n(4)添加启动项;\r\n(5)加载没有数字签名的驱动;\r\n如果您有以上需求，可暂时关闭操作系统加固。" : 
                "操作系统加固后，将禁止以下操作:\r\n(1)修改passwd及shadow文件;\r\n(2)添加系统自启动项;\r\n(3)在系统目录下创建及修改可执行文件;\r\n(4)临时目录执行脚本及二进制文件;\r\n如果您有以上需求，可暂时关闭操作系统加固。") : 
                (tmp_server == null || tmp_server.ServerOS == OSType.ePLANTFORM_WINDOWS ? "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"><Paragraph>操作系统加固开启后，将<Bold Foreground=\"Red\">禁止</Bold>以下操作：<LineBreak/>(1)将非管理员组账户添加到管理员组;<LineBreak/>(2)在系统目录下对可执行类型文件进行写操作;<LineBreak/>(3)修改host文件;<LineBreak/>(4)添加启动项;<LineBreak/>(5)加载没有数字签名的驱动;<LineBreak/>如果您有以上需求，可暂时关闭操作系统加固。</Paragraph></FlowDocument>"
                  : "<FlowDocument xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"><Paragraph>操作系统加固后，将<Bold Foreground=\"Red\">禁止</Bold>以下操作：<LineBreak/>(1)修改passwd及shadow文件;<LineBreak/>(2)添加系统自启动项;<LineBreak/>(3)在系统目录下创建及修改可执行文件;<LineBreak/>(4)临时目录执行脚本及二进制文件;<LineBreak/>如果您有以上需求，可暂时关闭操作系统加固。</Paragraph></FlowDocument>"
                  ),
                FType = FunctionType.System_OS,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/SystemPage/caozuoxitongfanghu.png", System.UriKind.Relative)),
                SystemTypeValue = (int)VSystemType.Firewall
            });
            
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Optimization.ToString() ,
                FuncName = "系统优化",
                FType = FunctionType.Optimization,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/opt.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Opt_System.ToString() ,
                FuncName = "服务器优化",
                FuncDesc = "智能分析您的服务器，提高系统安全及性能",
                FType = FunctionType.Opt_System,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/anquanyouhua.png", System.UriKind.Relative))
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Opt_ServerLeak.ToString(),
                FuncName = "服务器漏洞修复",
                FuncDesc = "漏洞是指操作系统或软件中存在的缺陷，安装补丁可以有效防止他人利用漏洞入侵您的服务器。",
                FType = FunctionType.Opt_ServerLeak,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/anquanyouhua.png", System.UriKind.Relative))
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Monitor.ToString() ,
                FuncName = "安全监控",
                FType = FunctionType.Monitor,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/monitor.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Monitor_System.ToString() ,
                FuncName = "系统资源监控",
                FuncDesc = "实时展示并监控系统CPU、内存、磁盘、网络IO等资源的状态值，并在超过指定阀值时报警",
                FType = FunctionType.Monitor_System,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/MonitorPage/system.png", System.UriKind.Relative))
            });
            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Monitor_Web.ToString(),
                FuncName = "网站性能监控",
                FuncDesc = "实时展示并监控WEB服务器的CPU及使用情况、以及网络的并发连接数、吞吐量、并在超过指定阀值时警报",
                FType = FunctionType.Monitor_Web,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/MonitorPage/web.png", System.UriKind.Relative))
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Log.ToString() ,
                FuncName = "安全日志",
                FuncDesc = "安全日志查询",
                FType = FunctionType.Log,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/Menu/log.png", System.UriKind.Relative)),
                SubItems = new ObservableCollection<FunctionInfo>()
            });

            this.CacheLstMenu.Add(new FunctionInfo
            {
                ServerKey = this.machineId,
                Key = FunctionType.Log_Protect.ToString(),
                FuncName = "防护日志",
                FuncDesc = "防护日志查询",
                FType = FunctionType.Log_Protect,
                ImgSource = new BitmapImage(new System.Uri("/RenteVan;component/Image/AuditPage/fanghu.png", System.UriKind.Relative))
            });

        }

        /// <summary>
        /// Both lists are cleared and dropped before the base dispose runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this.CacheMenu != null) { this.CacheMenu.Clear(); this.CacheMenu = null; }
            if (this.CacheLstMenu != null) { this.CacheLstMenu.Clear(); this.CacheLstMenu = null; }
            base.Dispose(disposing);
        }

        public static void Remove(string machineId = "")
        {
            if (FuncMeunViewModel.CacheInstance == null || FuncMeunViewModel.CacheInstance.Count == 0) return;
            if (string.IsNullOrEmpty(machineId))
            {
                // Walks backwards, disposing each instance and nulling its slot, then clears the
                // list. An empty machineId removes every cached menu.
                for (int i = FuncMeunViewModel.CacheInstance.Count - 1; i >= 0; i--)
                {
                    FuncMeunViewModel item = FuncMeunViewModel.CacheInstance[i];
                    item.Dispose();
                    FuncMeunViewModel.CacheInstance[i] = null;
                }
                FuncMeunViewModel.CacheInstance.Clear();
                return;
            }
            FuncMeunViewModel info = FuncMeunViewModel.CacheInstance
                .Where(A => string.IsNullOrEmpty(A.machineId) || A.machineId == machineId)
                .FirstOrDefault();
            // The instance is disposed and removed, so the next CreateInstance for that id builds
            // a fresh menu.
            if (info != null)
            {
                info.Dispose();
                FuncMeunViewModel.CacheInstance.Remove(info);
            }
        }

    }
}
