/*
 * Runs a load hook for every control and keeps its labels current: on Loaded it calls OnLoaded,
 * subscribes OnLocalized to language changes and applies the current language at once, and
 * Unloaded removes that subscription.
 */
using System.Windows.Controls;
using System.Windows;
using Eldenix.utils;

namespace Eldenix.views
{
    public class BaseUserControl : UserControl
    {
        public BaseUserControl()
        {
            Loaded += BaseUserControl_Loaded;
            Unloaded += BaseUserControl_Unloaded;
        }

        void BaseUserControl_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoaded();
            
            Lang.LanguageChanged += OnLocalized;
            OnLocalized();
        }

        void BaseUserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            Lang.LanguageChanged -= OnLocalized;
        }

        protected virtual void OnLoaded(){ }
        protected virtual void OnLocalized(){ }
    }
}
