using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RenteVan.Controls
{
    /// <summary>
    /// 登录锁定后的二次密码验证：输入密码点“验证”（或回车）时引发 OnVerifyPassword，
    /// sender 为输入的密码；验证结果由 LockMessage / MessageColor 显示
    /// </summary>
    public class JSudoVerify : UserControl
    {
        private readonly TextBlock txtMessage = new TextBlock { Margin = new Thickness(0, 0, 0, 5), TextWrapping = TextWrapping.Wrap };
        private readonly PasswordBox psd = new PasswordBox { Margin = new Thickness(0, 0, 0, 5) };

        public event EventHandler OnVerifyPassword;

        public Color MessageColor
        {
            get { return (txtMessage.Foreground as SolidColorBrush)?.Color ?? Colors.Black; }
            set { txtMessage.Foreground = new SolidColorBrush(value); }
        }

        public string LockMessage
        {
            get { return txtMessage.Text; }
            set { txtMessage.Text = value; }
        }

        public JSudoVerify()
        {
            var btn = new Button { Content = "验证", HorizontalAlignment = HorizontalAlignment.Right, Padding = new Thickness(15, 3, 15, 3) };
            btn.Click += (s, e) => Verify();
            psd.KeyDown += (s, e) => { if (e.Key == Key.Enter) { Verify(); } };

            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "请输入二次密码：", Margin = new Thickness(0, 0, 0, 5) });
            panel.Children.Add(psd);
            panel.Children.Add(txtMessage);
            panel.Children.Add(btn);
            Content = panel;
        }

        private void Verify()
        {
            if (string.IsNullOrEmpty(psd.Password) || OnVerifyPassword == null) { return; }
            OnVerifyPassword(psd.Password, EventArgs.Empty);
        }
    }
}
