/*
 * Registers system-wide hotkeys against one WPF window's handle through user32, keeps them in a
 * static list, and raises OnHotKey with the matching HotKeyVO when a WM_HOTKEY message arrives. A
 * single cached instance is built from a window. RegisterHotKey registers the combination with the
 * OS, attaches the message hook once, and then records the entry. HotKeyHook later finds that
 * entry by the id carried in wParam. Separately, the class loads and saves a HotKeyConfig in a
 * file through JsonHelper, falling back to a Ctrl+Alt+D default.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.IO;
using System.Windows.Input;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 全局热键类
    /// </summary>
    public class HotKey
    {
        [DllImport("user32", EntryPoint = "RegisterHotKey")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint controlKey, uint virtualKey);

        [DllImport("user32", EntryPoint = "UnregisterHotKey")]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Message id the hook reacts to; the hook ignores every other window message.
        /// </summary>
        private const int WM_HOTKEY = 0x0312;
        private const string HOTKEY_PATH = "HOTKEY.CONFIG";
        /// <summary>
        /// Shared instance returned by both CreateInstance overloads; the static HotKeyHook invokes
        /// this instance's handler.
        /// </summary>
        private static HotKey CacheHotKey;

        /// <summary>
        /// Static and shared by all callers; it is created lazily by the first RegisterHotKey, so
        /// it stays null until then.
        /// </summary>
        private static List<HotKeyVO> LstHotKeys;
        /// <summary>
        /// Set once the hook is attached, so later registrations do not add the same hook to the
        /// window again.
        /// </summary>
        private static bool InstallSucceed = false;

        private OnHotKeyEventHandler hotKeyHandler;
        /// <summary>
        /// 热键被按下时触发的事件
        /// </summary>
        public event OnHotKeyEventHandler OnHotKey
        {
            // The accessors forward to a private delegate so the static hook can invoke it
            // directly through CacheHotKey.
            add { hotKeyHandler += value; }
            remove { hotKeyHandler -= value; }
        }

        public HotKeyConfig CacheHotKeyConfig { get; set; }
        private Window Window;
        private IntPtr Handle;

        private HotKey(Window win)
        {
            // In WPF this handle is IntPtr.Zero if the window has no HWND yet, and
            // InstallHotKeyHook then returns false.
            Handle = new WindowInteropHelper(win).Handle;
            Window = win;
        }

        /// <summary>
        /// Returns null until CreateInstance(Window) has run at least once.
        /// </summary>
        public static HotKey CreateInstance()
        {
            if (CacheHotKey != null)
                return CacheHotKey;
            return null;
        }

        /// <summary>
        /// 创建实例
        /// </summary>
        /// <param name="win"></param>
        /// <returns></returns>
        public static HotKey CreateInstance(Window win)
        {
            // After the first call, the window argument is ignored and the existing instance is
            // returned.
            if (CacheHotKey != null)
                return CacheHotKey;

            return CacheHotKey = new HotKey(win);
        }

        /// <summary>
        /// 注册热键
        /// </summary>
        /// <param name="controlKeys">控制键:如果不使用控制键，请设置为 HotKeyFlags.MOD_NONE</param>
        /// <param name="primaryKey">热键的值或枚举，如 Keys.E 或 (int)Keys.E (69) 或 字符 'E'</param>
        /// <example>以下实例为按 Ctrl + E 触发事件的代码
        ///     HotKey hotKey = HotKey.CreateInstance(window);
        ///     hotKey.RegisterHotKey(HotKey.HotKeyFlags.MOD_CONTROL, Keys.E);
        ///     hotKey.RegisterHotKey(HotKey.HotKeyFlags.MOD_CONTROL, (Keys)((int)'E'));
        ///     hotKey.RegisterHotKey(HotKey.HotKeyFlags.MOD_CONTROL, (Keys)69);
        /// </example>
        /// <remarks>提示：必须添加引用using System.Windows.Forms;，在解决方案管理器中添加System.Windows.Forms.dll的引用</remarks>
        public void RegisterHotKey(HotKeyFlags controlKeys, System.Windows.Forms.Keys primaryKey)
        {
            if (LstHotKeys == null)
                LstHotKeys = new List<HotKeyVO>();

            HotKeyVO tmp_vo = new HotKeyVO();
            tmp_vo.Control = controlKeys;
            tmp_vo.ControlKey = (uint)controlKeys;
            tmp_vo.PrimaryKey = primaryKey;
            tmp_vo.PrimaryKeyId = (uint)primaryKey;

            // With Keys.E (69), the id is the control flag value plus 690. UnRegisterHotHey
            // recomputes the same formula to find the entry.
            tmp_vo.HotId = ((int)controlKeys) + ((int)primaryKey) * 10;

            // A combination already in the list is a silent no-op, and no second OS registration
            // is made.
            var tmp_info = LstHotKeys.FirstOrDefault(A => A.HotId == tmp_vo.HotId);
            if (tmp_info != null)
                return;

            //注册全局热键
            if (!RegisterHotKey(Handle, tmp_vo.HotId, tmp_vo.ControlKey, tmp_vo.PrimaryKeyId))
                throw new Exception("热键注册失败，可能已被其他应用程序注册.");

            //安装消息挂钩
            if (!InstallSucceed && !InstallHotKeyHook(this))
                throw new Exception("消息挂钩连接失败，可能已被其他应用程序注册.");

            //添加进注册集合中
            LstHotKeys.Add(tmp_vo);
        }

        /// <summary>
        /// 安装热键钩子
        /// </summary>
        /// <returns></returns>
        private static bool InstallHotKeyHook(HotKey hk)
        {
            // Without a window or a real HWND there is nothing to hook.
            if (hk.Window == null || hk.Handle == IntPtr.Zero)
                return false;

            HwndSource hs = HwndSource.FromHwnd(hk.Handle);
            if (hs == null)
                return false;

            // From here on, every message sent to this window passes through HotKeyHook.
            hs.AddHook(HotKeyHook);
            InstallSucceed = true;
            return true;
        }

        /// <summary>
        /// 消息挂钩回调函数，监听热键被触发
        /// </summary>
        /// <param name="hwnd"></param>
        /// <param name="msg"></param>
        /// <param name="wParam"></param>
        /// <param name="lParam"></param>
        /// <param name="handled"></param>
        /// <returns></returns>
        private static IntPtr HotKeyHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The hook always returns IntPtr.Zero and never sets handled, so other hooks still see
            // the message.
            if (msg != WM_HOTKEY)
                return IntPtr.Zero;

            // For WM_HOTKEY, wParam holds the id given to RegisterHotKey, which is the entry's
            // HotId.
            var tmp_info = LstHotKeys.FirstOrDefault(A => A.HotId == wParam.ToInt32());
            if (tmp_info == null)
                return IntPtr.Zero;

            if (CacheHotKey.hotKeyHandler == null)
                return IntPtr.Zero;

            CacheHotKey.hotKeyHandler(tmp_info);
            return IntPtr.Zero;
        }

        /// <summary>
        /// 反注册热键
        /// </summary>
        /// <param name="controlKeys">控制键:如果不使用控制键，请设置为 HotKeyFlags.MOD_NONE</param>
        /// <param name="primaryKey">热键的值或枚举，如 Keys.E 或 (int)Keys.E (69) 或 字符 'E'</param>
        public void UnRegisterHotHey(HotKeyFlags controlKeys, System.Windows.Forms.Keys primaryKey)
        {
            if (LstHotKeys == null || LstHotKeys.Count == 0)
                return;

            int tmp_keyId = ((int)controlKeys) + ((int)primaryKey) * 10;
            var tmp_vo = LstHotKeys.FirstOrDefault(A => A.HotId == tmp_keyId);
            if (tmp_vo == null)
                return;

            // The result of UnregisterHotKey is not checked; the list entry is removed either way.
            UnregisterHotKey(Handle, tmp_vo.HotId);
            LstHotKeys.Remove(tmp_vo);
        }

        /// <summary>
        /// 注销所有注册过的热键
        /// </summary>
        public void UnRegisterAllHotHey()
        {
            if (LstHotKeys == null || LstHotKeys.Count == 0)
                return;

            // The loop walks backwards so that RemoveAt never shifts an index not yet visited.
            for (int i = LstHotKeys.Count - 1; i >= 0; i--)
            {
                UnregisterHotKey(Handle, LstHotKeys[i].HotId);
                LstHotKeys.RemoveAt(i);
            }
        }

        /// <summary>
        /// Reads the config file from the multi-user folder. A missing file, empty text, or a null
        /// decode result each leave CacheHotKeyConfig at the default instead.
        /// </summary>
        public void GetHotKeyConfig()
        {
            string tmp_path = PublicResource.GetFullPath(CommonResource.MultiUserFolder, HOTKEY_PATH);
            if (!File.Exists(tmp_path))
            {
                SetDefaultConfig();
                return;
            }

            string tmp_json = FileOperate.Read(tmp_path);
            if (string.IsNullOrEmpty(tmp_json))
            {
                SetDefaultConfig();
                return;
            }

            var tmp_config = JsonHelper.Decrypt<HotKeyConfig>(tmp_json);
            if (tmp_config == null)
            {
                SetDefaultConfig();
                return;
            }

            this.CacheHotKeyConfig = tmp_config;
        }

        public void SetHotKeyConfig()
        {
            string tmp_path = PublicResource.GetFullPath(CommonResource.MultiUserFolder, HOTKEY_PATH);

            // Any existing file is deleted before the encoded config is saved in its place.
            if (File.Exists(tmp_path))
                File.Delete(tmp_path);

            string tmp_json = JsonHelper.Encrypt(CacheHotKeyConfig);
            FileOperate.Save(tmp_path, tmp_json);
        }

        private void SetDefaultConfig()
        {
            // The default is Ctrl+Alt+D without Shift, with a fresh ID from GetNewGuid.
            CacheHotKeyConfig = new HotKeyConfig()
                {
                    ID = PublicResource.GetNewGuid(),
                    IsAltKey = true,
                    IsCtrlKey = true,
                    IsShiftKey = false,
                    PrimaryKey = Key.D
                };
        }

        /// <summary>
        /// 类析构时反注册热键
        /// </summary>
        ~HotKey()
        {
            // The finalizer releases every OS registration still in the shared list, using this
            // instance's Handle.
            UnRegisterAllHotHey();
        }
    }

    /// <summary>
    /// One entry per registered combination, passed to OnHotKey handlers. It keeps both the enum
    /// and the uint forms of each key.
    /// </summary>
    public class HotKeyVO
    {
        /// <summary>
        /// Id from the formula in RegisterHotKey; it is used both for the Win32 registration and
        /// for lookups.
        /// </summary>
        public int HotId { get; set; }

        /// <summary>
        /// 控制键
        /// </summary>
        public HotKeyFlags Control { get; set; }

        /// <summary>
        /// 控制键Key值
        /// </summary>
        public uint ControlKey { get; set; }

        /// <summary>
        /// 热键的值或枚举，如 Keys.E 或 (int)Keys.E (69) 或 字符 'E'
        /// </summary>
        public System.Windows.Forms.Keys PrimaryKey { get; set; }

        /// <summary>
        /// 热键的值或枚举，如 Keys.E 或 (int)Keys.E (69) 或 字符 'E' 转换为Uint
        /// </summary>
        public uint PrimaryKeyId { get; set; }
    }

}
