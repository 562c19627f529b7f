using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RenteVan.Controls
{
    /// <summary>
    /// 数字输入框：只接受数字；编辑结束（失去焦点）且内容有改变时引发 OnTextChangedEx，
    /// 内容为空时恢复为编辑前的值
    /// </summary>
    public class CheckTextBox : TextBox
    {
        public event EventHandler OnTextChangedEx;

        private string oldText;

        public CheckTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) =>
            {
                var text = e.DataObject.GetData(typeof(string)) as string;
                if (text == null || !text.All(char.IsDigit)) { e.CancelCommand(); }
            });
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(char.IsDigit);
            base.OnPreviewTextInput(e);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            oldText = Text;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            if (Text.Trim().Length == 0) { Text = oldText; }
            base.OnLostKeyboardFocus(e);
            if (Text == oldText) { return; }
            // The bound value is written first, so handlers read the new value.
            GetBindingExpression(TextProperty)?.UpdateSource();
            oldText = Text;
            if (OnTextChangedEx != null) { OnTextChangedEx(this, EventArgs.Empty); }
        }
    }
}
