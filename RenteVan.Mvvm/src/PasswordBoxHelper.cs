/*
 * Lets a PasswordBox's password take part in data binding through an attached Password property.
 * Setting Attach to true subscribes PasswordChanged, which copies each typed password into the
 * attached property. A change coming from the binding is written into the box only when the
 * private IsUpdating flag is off. The flag is on only while PasswordChanged itself is pushing the
 * typed value, so the box is not written back from its own edit.
 */
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.Mvvm
{
    public static class PasswordBoxHelper
    {
        /// <summary>
        /// PasswordBox绑定属性
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached(
                "Password",
                typeof(string),
                typeof(PasswordBoxHelper),
                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));


        /// <summary>
        /// Switching Attach from true to false detaches the PasswordChanged handler, and switching
        /// from false to true attaches it.
        /// </summary>
        public static readonly DependencyProperty AttachProperty =
            DependencyProperty.RegisterAttached(
                "Attach",
                typeof(bool),
                typeof(PasswordBoxHelper),
                new PropertyMetadata(false, Attach));

        /// <summary>
        /// 是否在相应通知改变的属性时更新回去
        /// </summary>
        private static readonly DependencyProperty IsUpdatingProperty =
           DependencyProperty.RegisterAttached("IsUpdating", typeof(bool), typeof(PasswordBoxHelper));


        //提供设置Attach属性的静态方法
        public static void SetAttach(DependencyObject dp, bool value)
        {
            dp.SetValue(AttachProperty, value);
        }

        //提供获取Attach属性的静态方法
        public static bool GetAttach(DependencyObject dp)
        {
            return (bool)dp.GetValue(AttachProperty);
        }

        //提供获取PasswordBox绑定属性的静态方法
        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        //提供设置PasswordBox绑定属性的静态方法
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);

        }

        //获取IsUpdating属性
        private static bool GetIsUpdating(DependencyObject dp)
        {
            return (bool)dp.GetValue(IsUpdatingProperty);
        }

        private static void SetIsUpdating(DependencyObject dp, bool value)
        {
            dp.SetValue(IsUpdatingProperty, value);
        }

        /// <summary>
        /// 处理当PasswordBox附加属性改变时的行为
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            // The handler is removed while Password is assigned so that the assignment does not
            // raise PasswordChanged back into this class. Removing it first also avoids
            // subscribing twice. It is re-added afterward whether or not Attach is set.
            passwordBox.PasswordChanged -= PasswordChanged;

            // When the change came from the user's typing, the box already holds this value, so it
            // is not assigned again.
            if (!(bool)GetIsUpdating(passwordBox))
            {
                passwordBox.Password = (string)e.NewValue;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void Attach(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;

            if (passwordBox == null)
                return;

            if ((bool)e.OldValue)
            {
                passwordBox.PasswordChanged -= PasswordChanged;
            }

            if ((bool)e.NewValue)
            {
                passwordBox.PasswordChanged += PasswordChanged;
            }
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox = sender as PasswordBox;
            // The flag brackets the write so that OnPasswordPropertyChanged, called synchronously
            // by SetPassword, skips copying the value back into the box.
            SetIsUpdating(passwordBox, true);
            SetPassword(passwordBox, passwordBox.Password);
            SetIsUpdating(passwordBox, false);
        }
    }
}
