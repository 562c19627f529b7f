using System;
using System.Windows.Controls;

namespace RenteVan.Controls
{
    /// <summary>
    /// 文本框：文本改变时引发 OnTextChangedEx
    /// </summary>
    public class CheckTextBox : TextBox
    {
        public event EventHandler OnTextChangedEx;

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (OnTextChangedEx != null) { OnTextChangedEx(this, EventArgs.Empty); }
        }
    }
}
