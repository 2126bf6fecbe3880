/*
 * A text block that shows a bold status message in green or red, keeps it fully visible for three
 * seconds, fades it out over 0.7 seconds and then collapses it.
 */
using Eldenix.utils;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Eldenix.views {

    public class AutoFaidingTextBlock : TextBlock {

        private DoubleAnimation fadeAnimation;

        public AutoFaidingTextBlock() {
            FontWeight = FontWeights.Bold;
            TextWrapping = TextWrapping.Wrap;
            fadeAnimation = new DoubleAnimation();
            fadeAnimation.From = 1.0;
            fadeAnimation.To = 0.0;
            fadeAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(700));
            fadeAnimation.BeginTime = TimeSpan.FromSeconds(3);
            fadeAnimation.Completed += fadeAnimation_Completed;
            // Stop returns Opacity to 1 when the animation ends, and the Completed handler
            // collapses the block so the next message starts fully opaque.
            fadeAnimation.FillBehavior = FillBehavior.Stop;
        }

        void fadeAnimation_Completed(object sender, EventArgs e) {
            this.Visibility = Visibility.Collapsed;
        }

        public void showErrorMessage(string _message) {
            showMessage(_message, DefaultBrushes.red);
        }

        public void showMessage(string _message) {
            showMessage(_message, DefaultBrushes.green);
        }

        private void showMessage(string _message, Brush _color) {
            this.Text = _message;
            this.Foreground = _color;
            this.Visibility = Visibility.Visible;
            // Starting the animation again replaces any running one, so each new message restarts
            // the three-second delay.
            this.BeginAnimation(UIElement.OpacityProperty, fadeAnimation);
        }

        /// <summary>
        /// A running fade is not stopped here, and its Completed handler will collapse the block
        /// again.
        /// </summary>
        public void hideMessage() {
            this.Visibility = Visibility.Collapsed;
        }

    }
}
