/*
 * Typed text is dropped by marking the input handled, and pasted text is cancelled unless every
 * character is a digit.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ValviTor
{
    /// <summary>
    /// A TextBox that takes digits only, typed or pasted.
    /// </summary>
    public class NumberTextBox : TextBox
    {
        public NumberTextBox()
        {
            DataObject.AddPastingHandler(this, (s, e) =>
            {
                string text = e.DataObject.GetData(typeof(string)) as string;
                // Paste data with no string form, or with any non-digit, is refused whole, not
                // filtered.
                if (text == null || !text.All(Char.IsDigit))
                    e.CancelCommand();
            });
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            e.Handled = !e.Text.All(Char.IsDigit);
            base.OnPreviewTextInput(e);
        }
    }
}
