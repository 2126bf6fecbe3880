/*
 * Restricts a text box to a port number: typed text that does not match the digit pattern is
 * refused with a beep, and every non-empty change is clamped into 1 to 65535 and written back.
 * Port reads the current text as a number.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Eldenix.utils;
using System.Media;

namespace Eldenix.views
{
    /// <summary>
    /// user can enter port - useful for proxy port
    /// </summary>
    public class PortTextBox : TextBox
    {
        private const int MIN_PORT = 1;
        private const int MAX_PORT = 65535;

        /// <summary>
        /// port that user entered in range from @MIN_PORT to @MAX_PORT
        /// </summary>
        public int Port
        {
            get
            {
                int value = 0;
                // TryParse leaves 0 when the text is empty or not a number, so Port is 0 for an
                // empty box.
                int.TryParse(Text, out value);
                return value;
            }
        }

        public PortTextBox()
        {
            Width = 50;

            Height = 23;

            VerticalContentAlignment = VerticalAlignment.Center;
        }

        /// <summary>
        /// allow only numbers and do not allow letters, spaces, symbols etc 
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            if (!Regexes.DIGITS.IsMatch(e.Text))
            {
                e.Handled = true;
                SystemSounds.Beep.Play();
            }
        }

        protected override void OnTextChanged(System.Windows.Controls.TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // An empty box is left alone so the user can clear it before typing a new port.
            if (Text != String.Empty)
            {
                int value = 1;
                // A failed parse, such as a number too large for int, leaves 0, which is raised to
                // 1; "70000" becomes "65535" with a beep, and "007" becomes "7".
                int.TryParse(Text, out value);
                if (value < MIN_PORT)
                {
                    value = MIN_PORT;
                    SystemSounds.Beep.Play();
                }
                if (value > MAX_PORT)
                {
                    value = MAX_PORT;
                    SystemSounds.Beep.Play();
                }

                Text = value.ToString();
                // Replacing Text moves the caret, so it is put back at the end for continued
                // typing.
                this.Select(Text.Length, 0);
            }
        }
    }
}
