/*
 * Shows a UI element as a modal dialog. Every overload funnels into the four-argument ShowDialog.
 * That method wraps the content in a themed border and hosts it in an MvvmModelDlg owned by the
 * given window, or by the application's main window. It announces the window through the MVVM
 * Light messenger and blocks until the dialog closes. It then hands the dialog result to the
 * optional callback.
 */
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using System.Windows.Controls;

namespace RenteVan.Mvvm
{
    public static class DialogHelper
    {

        #region ShowDialog
        /// <summary>
        /// 以模式窗口弹出UserControl控件
        /// </summary>
        public static void ShowDialog(this UIElement dialogContent)
        {
            // With a null view model the dialog window's DataContext is left unassigned, and with
            // no callback the result is dropped.
            ShowDialog(null, dialogContent, null, null);
        }

        /// <summary>
        /// 以模式窗口弹出UserControl控件
        /// </summary>
        public static void ShowDialogEx(this UIElement dialogContent, Window ownerWin, Action<bool?> callback = null)
        {
            ShowDialog(null, dialogContent, ownerWin, callback);
        }

        /// <summary>
        /// 以模式窗口弹出UserControl控件
        /// </summary>
        public static void ShowDialog(this UIElement dialogContent, object dialogViewModel)
        {
            ShowDialog(dialogViewModel, dialogContent, null, null);
        }

        /// <summary>
        /// 以模式窗口弹出VM，UC组合后的对象
        /// </summary>
        public static void ShowDialog(object dialogViewModel, object dialogContent, Action<bool?> callback = null)
        {
            ShowDialog(dialogViewModel, dialogContent, null, callback);
        }

        /// <summary>
        /// 以模式窗口弹出VM，UC组合后的对象
        /// </summary>
        /// <param name="dialogViewModel">数据模型</param>
        /// <param name="dialogContent">弹出对话框的内容</param>
        /// <param name="ownerWin">弹出窗口 </param>
        /// <param name="callback">回调结果</param>
        public static void ShowDialog(object dialogViewModel, object dialogContent, Window ownerWin, Action<bool?> callback)
        {
            //装饰窗体
            var border = new Border();
            border.HorizontalAlignment = HorizontalAlignment.Stretch;
            border.VerticalAlignment = VerticalAlignment.Stretch;
            border.Margin = new Thickness(0);
            border.BorderThickness = new Thickness(0d);
            border.CornerRadius = new CornerRadius(0, 0, 3, 3);
            // A resource reference, not a fixed brush, so the background follows later changes to
            // MainBgBrush.
            border.SetResourceReference(Border.BackgroundProperty, "MainBgBrush");
            // Content that is not a UIElement yields a null child and an empty border.
            border.Child = dialogContent as UIElement;

            var win = new MvvmModelDlg
            {
                Owner = (ownerWin == null) ? Application.Current.MainWindow : ownerWin
            };

            if (dialogViewModel != null) win.DataContext = dialogViewModel;

            win.Content = border;
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.SizeToContent = SizeToContent.WidthAndHeight;

            // Sent before ShowDialog because that call blocks. Recipients registered under the
            // YSShowDialog token receive the window before it is shown.
            Messenger.Default.Send(new NotificationMessage(win, null, string.Empty), eNotifyType.YSShowDialog.ToString());

            // Returns only after the window closes, giving its nullable DialogResult.
            var newResult = win.ShowDialog();

            if (callback != null)
            {
                // Runs on the calling thread after the dialog has closed.
                callback(newResult);
            }

        }
        #endregion
    }
}
