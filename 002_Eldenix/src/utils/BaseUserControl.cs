/*
 * Base for controls that follow the current language: Localize runs on load and on each
 * Lang.LanguageChanged while loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Eldenix.Utils
{
    public class BaseUserControl : UserControl
    {
        public BaseUserControl()
        {
            // Subscribing on load and unsubscribing on unload keeps the static event from holding
            // removed controls.
            this.Loaded += this.BaseUserControl_Loaded;
            this.Unloaded += this.BaseUserControl_Unloaded;

            this.FontFamily = new FontFamily("Arial");
            this.FontSize = 11;
        }

        private void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Lang.LanguageChanged += this.Localize;
            this.Localize();
        }

        private void BaseUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Lang.LanguageChanged -= this.Localize;
        }

        protected virtual void Localize() { }
    }
}
