/*
 * Base for the program's windows. It subscribes each window to language-change notifications while
 * it is loaded, and adds Ctrl+Alt shortcuts that open the log window, the log file or the work
 * folder.
 */
using System.Windows;
using System.Windows.Input;
using Eldenix.utils;
using Eldenix.log.views;

namespace Eldenix.views {
    public abstract class BaseWindow : Window {

        public BaseWindow() {
            Loaded += BaseWindow_Loaded;
            Unloaded += BaseWindow_Unloaded;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
            // Subscribing on Loaded and unsubscribing on Unloaded stops the static event from
            // holding unloaded windows. The direct call applies the current language at once.
            Lang.LanguageChanged += OnLocalized;
            OnLocalized();
        }

        private void BaseWindow_Unloaded(object sender, RoutedEventArgs e) {
            Lang.LanguageChanged -= OnLocalized;
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);

            // Both Alt and Control must be held. Other modifiers are not checked, so
            // Ctrl+Alt+Shift+D also opens the log window.
            if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control)) {
                switch (e.Key) {
                    case Key.D:
                        LogWindow.openSingleInstance();
                        break;
                    case Key.L:
                        Paths.openPathIgnoringErrors(Paths.LOG_FILE);
                        break;
                    case Key.W:
                        Paths.openPathIgnoringErrors(Paths.WORK_DIR);
                        break;
                }
            }
        }

        protected virtual void OnLocalized() { }
    }
}
