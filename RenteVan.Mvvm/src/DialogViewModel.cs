/*
 * Base view model for dialogs tied to one server. It resolves the server from a machine key and
 * loads window data on a background worker when the view fires LoadCommand. It also reacts to XML
 * document change messages aimed at the same server and configuration section. The constructor
 * picks the machine key, captures the application dispatcher, hooks WPF command requery and
 * registers for messages. LoadCommand then registers the view and calls ReWindowLoad, which runs
 * the overridable WindowLoad off the UI thread and then sets HasAlreadyGetData. Dispose removes
 * the message registration.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using JRpc;
using System.Windows;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Data;
using System.Windows.Controls;


namespace RenteVan.Mvvm
{
    /// <summary>
    /// 基底模型
    /// </summary>
    public class DialogViewModel : YSViewModelBase
    {
        #region 字段
        /// <summary>
        /// 当前窗口父级ID
        /// </summary>
        protected uint SystemProtectID { get; set; }

        protected FrameworkElement ViewSource { get; set; }

        protected Dictionary<int, Control> DicFrames { get; set; }

        private string _xml_path = "";
        /// <summary>
        /// 当前窗体绑定的配置节
        /// </summary>
        public string xml_path
        {
            get { return _xml_path; }
            protected set
            {
                // Each settable property here follows one pattern: the field is written and
                // PropertyChanged raised only when the new value differs, so assigning the current
                // value again raises nothing.
                if (_xml_path != value)
                {
                    _xml_path = value;
                    RaisePropertyChanged(() => this.xml_path);
                }
            }
        }
        private XmlDocument baseDocument;
        public XmlDocument BaseDocument
        {
            get { return this.baseDocument; }
            protected set
            {
                if (this.baseDocument != value)
                {
                    this.baseDocument = value;
                    RaisePropertyChanged(() => this.BaseDocument);
                }
            }
        }

        private XmlDocumentViewModel baseXmlDocumentVM;
        public XmlDocumentViewModel BaseXmlDocumentVM
        {
            get { return this.baseXmlDocumentVM; }
            protected set
            {
                if (this.baseXmlDocumentVM != value)
                {
                    this.baseXmlDocumentVM = value;
                    RaisePropertyChanged(() => this.BaseXmlDocumentVM);
                }
            }
        }

        public MachineInfo Server { get; protected set; }

        protected Dispatcher Dispatcher { get; private set; }

        private bool hasAlreadyGetData = false;
        /// <summary>
        /// 是否已经取到数据
        /// </summary>
        public bool HasAlreadyGetData
        {
            get { return hasAlreadyGetData; }
            private set
            {
                if (hasAlreadyGetData != value)
                {
                    hasAlreadyGetData = value;
                    RaisePropertyChanged(() => this.HasAlreadyGetData);
                }
            }
        }

        private string _dlgtitle = "云锁";
        public string DlgTitle
        {
            get { return this._dlgtitle; }
            set
            {
                if (this._dlgtitle == value)
                    return;
                this._dlgtitle = value;
                this.RaisePropertyChanged(() => this.DlgTitle);
            }
        }

        /// <summary>
        /// 当前窗体关闭标识符
        /// </summary>
        private bool? _dialogResult = null;

        /// <summary>
        /// 当前窗体关闭
        /// </summary>
        public bool? DialogResult
        {
            get { return this._dialogResult; }
            set
            {
                // Close sets this to false; once it is false, a second Close changes nothing and
                // raises no notification.
                if (this._dialogResult == value)
                    return;
                this._dialogResult = value;
                this.RaisePropertyChanged(() => this.DialogResult);
            }
        }


        private bool showMask;
        /// <summary>
        /// 显示遮罩
        /// </summary>
        public bool ShowMask
        {
            get { return this.showMask; }
            set
            {
                if (this.showMask != value)
                {
                    this.showMask = value;
                    RaisePropertyChanged(() => this.ShowMask);
                }
            }
        }

        private Binding powerDateBinding;
        /// <summary>
        /// 费用日期绑定
        /// </summary>
        public Binding PowerDateBinding
        {
            get { return this.powerDateBinding; }
            set
            {
                if (this.powerDateBinding != value)
                {
                    this.powerDateBinding = value;
                    RaisePropertyChanged(() => this.PowerDateBinding);
                }
            }
        }

        /// <summary>
        /// 保存XML配置文档命令
        /// </summary>
        private RelayCommand<object> saveCommand;
        public RelayCommand<object> SaveCommand
        {
            get { return this.saveCommand; }
            set
            {
                if (this.saveCommand != value)
                {
                    this.saveCommand = value;
                    RaisePropertyChanged(() => this.SaveCommand);
                }
            }
        }

        /// <summary>
        /// 窗体关闭命令
        /// </summary>
        private RelayCommand<object> closeCommand;
        public RelayCommand<object> CloseCommand
        {
            get { return this.closeCommand; }
            set
            {
                if (this.closeCommand != value)
                {
                    this.closeCommand = value;
                    RaisePropertyChanged(() => this.CloseCommand);
                }
            }
        }

        private RelayCommand<object> _LoadCommand;
        public RelayCommand<object> LoadCommand
        {
            get { return this._LoadCommand; }
            set
            {
                if (this._LoadCommand == value)
                    return;
                this._LoadCommand = value;
                this.RaisePropertyChanged(() => this.LoadCommand);
            }
        }

        /// <summary>
        /// 数据初始化承载集合
        /// </summary>
        private static List<int> IsInitList = new List<int>();

        public delegate void VMEventHandler(object obj);
        public event VMEventHandler WindowLoaded;

        /// <summary>
        /// 主机机器码集合
        /// </summary>
        protected string[] hids { get; set; }
        protected string ServerKey { get; set; }
        #endregion

        /// <summary>
        /// Uses the selected server's machine id, or an empty string when no server is selected; in
        /// that case the other constructor skips OnSetMachine and ServerKey stays unset.
        /// </summary>
        public DialogViewModel()
            : this(CommonResource.SelectServer != null ? CommonResource.SelectServer.newMachineId : string.Empty) { }

        /// <summary>
        /// Kept here because CommandManager holds its handlers weakly.
        /// </summary>
        private EventHandler requerySuggested;

        /// <summary>
        /// Raises CanExecuteChanged on every RelayCommand property of the view model.
        /// </summary>
        private void RaiseCanExecuteChanged()
        {
            // GetProperties returns public properties only, so public RelayCommand properties
            // declared here or added by a subclass are reached, but protected ones are not.
            foreach (var property in this.GetType().GetProperties())
            {
                // A generic type's Name is "RelayCommand`1", so the prefix test matches
                // RelayCommand<object>. Indexers are skipped because GetValue without index
                // arguments fails for them.
                if (!property.PropertyType.Name.StartsWith("RelayCommand") || property.GetIndexParameters().Length > 0)
                    continue;
                var command = property.GetValue(this);
                // Unassigned commands are null and skipped; for the rest, RaiseCanExecuteChanged
                // is found and invoked by reflection because the exact type is known only at run
                // time.
                if (command != null)
                    property.PropertyType.GetMethod("RaiseCanExecuteChanged").Invoke(command, null);
            }
        }

        /// <summary>
        /// OnSetMachine runs before Dispatcher is captured, so an override must not use Dispatcher.
        /// Application.Current must exist here, since its dispatcher later posts WindowLoaded
        /// events and callbacks.
        /// </summary>
        public DialogViewModel(string machineId)
        {
            if (!string.IsNullOrEmpty(machineId))
            {
                OnSetMachine(machineId);
            }

            this.Dispatcher = Application.Current.Dispatcher;

            // The commands' CanExecute is asked again whenever WPF re-queries its own commands.
            this.requerySuggested = (s, e) => RaiseCanExecuteChanged();
            System.Windows.Input.CommandManager.RequerySuggested += this.requerySuggested;

            // The token is the enum's name, so only messages sent with that same token reach
            // OnXmlDocumentChange.
            Messenger.Default.Register<NotificationMessage>(this, eNotifyType.OnXmlDocumentChange.ToString(), OnXmlDocumentChange);
            this.HasAlreadyGetData = false;

            this.CloseCommand = new RelayCommand<object>((e) =>
            {
                this.Close();
            });
            this.LoadCommand = new RelayCommand<object>((e) =>
            {
                // The command parameter must be a RoutedEventArgs whose Source is the loaded view;
                // a view that is not a Control is stored as null.
                if (this.DicFrames == null) this.DicFrames = new Dictionary<int, Control>();
                this.ViewSource = (e as RoutedEventArgs).Source as FrameworkElement;
                // The key is the view's hash plus the server key's hash, with integer addition
                // that wraps unless overflow checking is enabled. The same view loaded for two
                // servers gets two entries, while a repeated Loaded event for the same view and
                // server returns early, so data is fetched once per pair.
                int iHashCode = this.ViewSource.GetHashCode();

                if (!string.IsNullOrEmpty(this.ServerKey))
                    iHashCode = iHashCode + this.ServerKey.GetHashCode();

                if (this.DicFrames.ContainsKey(iHashCode))
                    return;

                if (!this.DicFrames.ContainsKey(iHashCode))
                    this.DicFrames.Add(iHashCode, this.ViewSource as Control);
                ReWindowLoad(e);
            });
        }

        /// <summary>
        /// 窗体执行关闭
        /// </summary>
        /// <param name="para"></param>
        protected virtual void Close(object para = null)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 窗体首次加载
        /// </summary>
        /// <param name="e"></param>
        protected virtual void WindowLoad(object e)
        {
            // Runs on the BackgroundWorker thread started by ReWindowLoad, inside its lock;
            // overrides must call the base if WindowLoaded should still fire.
            this.WindowLoadedImpl();
        }

        public void WindowLoadedImpl()
        {
            // Posted with BeginInvoke to the dispatcher captured at construction, so handlers run
            // later on that dispatcher's thread and never on the worker thread.
            if (WindowLoaded != null)
                this.Dispatcher.BeginInvoke(new Action(() => { WindowLoaded(this); }));
        }

        /// <summary>
        /// 重载窗口
        /// </summary>
        public void ReWindowLoad(object sender = null)
        {
            // A sender whose text is "false" in any case clears HasAlreadyGetData first, for
            // example the boolean false, whose text is "False". A RoutedEventArgs from LoadCommand
            // prints its type name and leaves the flag unchanged.
            if (sender != null && sender.ToString().ToLower() == "false")
                this.HasAlreadyGetData = false;

            BackgroundWorker worker = new BackgroundWorker();
            // WindowLoad runs on a thread-pool thread, and the lock on this instance makes
            // overlapping reloads run one after another. HasAlreadyGetData becomes true only when
            // WindowLoad returns without throwing.
            worker.DoWork += (ws, we) =>
            {
                lock (this)
                {
                    this.WindowLoad(sender);
                    this.HasAlreadyGetData = true;
                }
            };
            // An exception from WindowLoad arrives here as we.Error and is passed to the log
            // rather than rethrown.
            worker.RunWorkerCompleted += (ws, we) =>
            {
                FileOperate.ConsoleLog(we.Error);
            };
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// 文档数据修改通知
        /// </summary>
        /// <param name="notify"></param>
        private void OnXmlDocumentChange(NotificationMessage notify)
        {
            // Acts only when this instance has a document, a server key and a section path, the
            // message's Target text equals ServerKey, and its Notification equals xml_path. For
            // example, Target "K1" with this xml_path reaches only views whose ServerKey is "K1".
            if (this.BaseXmlDocumentVM == null
                || string.IsNullOrEmpty(this.ServerKey)
                || string.IsNullOrEmpty(this.xml_path))
                return;

            if (notify == null
                || notify.Target == null
                || string.IsNullOrEmpty(notify.Notification))
                return;

            if (notify.Target.ToString() != this.ServerKey)
                return;

            if (notify.Notification != this.xml_path)
                return;

            if (this.BaseXmlDocumentVM == null || this.BaseDocument == null)
                return;

            OnXmlDocumentChange(true);
        }

        /// <summary>
        /// XML 数据发生修改
        /// </summary>
        /// <param name="isResetXml"></param>
        protected virtual void OnXmlDocumentChange(bool isResetXml = true)
        {
        }

        /// <summary>
        /// Looks up Server and hids again for the current ServerKey; nothing happens when no key
        /// was ever set.
        /// </summary>
        public void ResetMachine()
        {
            if (!string.IsNullOrEmpty(this.ServerKey))
            {
                OnSetMachine(this.ServerKey);
            }
        }

        protected virtual void OnSetMachine(string machineId)
        {
            // An empty id leaves the previous key, server and hids untouched; otherwise hids is
            // null whenever the key is not found.
            if (string.IsNullOrEmpty(machineId))
                return;
            this.ServerKey = machineId;
            this.Server = CommonResource.GetServer(this.ServerKey);
            this.hids = this.Server == null ? null : this.Server.hids;
        }

        protected override void Dispose(bool disposing)
        {
            // Uses the same token and handler as the constructor's registration, so exactly that
            // subscription is removed.
            Messenger.Default.Unregister<NotificationMessage>(this, eNotifyType.OnXmlDocumentChange.ToString(), OnXmlDocumentChange);
            base.Dispose(disposing);
        }
    }
}
