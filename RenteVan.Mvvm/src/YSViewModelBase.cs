using System;
using GalaSoft.MvvmLight;

namespace RenteVan.Mvvm
{
    //ViewModel层的基类
    public class YSViewModelBase : ViewModelBase, IDisposable
    {
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                FileOperate.ConsoleLog(ex);
            }
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
