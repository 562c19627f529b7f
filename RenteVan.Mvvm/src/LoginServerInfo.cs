using System.ComponentModel;

namespace RenteVan.Mvvm
{
    /// <summary>
    /// 登录服务器信息基类（属性变更通知）
    /// </summary>
    public class LoginServerInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
