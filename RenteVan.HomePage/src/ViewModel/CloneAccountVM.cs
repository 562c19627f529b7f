/*
 * Dialog view model that removes one cloned account found by a system check. Source holds the
 * result to act on and must be set before SubmitCommand runs. Submit copies one of two reserve
 * fields into reserve3, then sends the result to an asynchronous fix call. The completion callback
 * is moved onto the dispatcher: a failure shows an error message, and success closes the dialog
 * through DialogResult.
 */
using System;
using GalaSoft.MvvmLight.Command;
using JRpc.SystemCheck;
namespace RenteVan.HomePage.ViewModel
{
    public class CloneAccountVM : RenteVan.Mvvm.DialogViewModel
    {
        #region 

        private SystemCheckResult source;
        public SystemCheckResult Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    RaisePropertyChanged("Source");
                }
            }
        }

        public RelayCommand<object> SubmitCommand { private set; get; }

        #endregion

        #region 构造/初始化函数

        /// <summary>
        /// The machine id goes through OnSetMachine before the commands are created; Submit later
        /// passes this.hids to the fix call.
        /// </summary>
        public CloneAccountVM(string machineId)
        {
            OnSetMachine(machineId);
            this.DlgTitle = "清理克隆账户";
            SubmitCommand = new RelayCommand<object>(Submit);
            CloseCommand = new RelayCommand<object>(Close);
        }

        #endregion

        #region 操作处理

        private void Submit(object para)
        {
            // The command parameter must be a bool, because a direct cast fails on null or on any
            // other type: true selects reserve1 and false selects reserve2.
            Source.reserve3 = (bool)para ? Source.reserve1 : Source.reserve2;

            SystemCheck client = new SystemCheck();
            // The handler is attached before the async call starts, so the completion event cannot
            // be missed.
            client.fix_items_end += (ECR ec, object user_param) =>
                {
                    // The callback may run off the UI thread, so it is marshalled through the
                    // Dispatcher before it touches the message box or DialogResult.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (!ec)
                        {
                            RenteVan.Mvvm.MessageBox.Show(RenteVan.Mvvm.PublicResource.GetBaseWindow(this.ViewSource), "克隆账户删除失败：" + ec.Desc());
                        }
                        else
                        {
                            this.DialogResult = true;
                        }
                    }));
                };
            client.call_fix_items_async(this.hids, new JRpc.SystemCheck.SystemCheckResult[] { Source }, null);
        }

        #endregion
    }
}
