/*
 * Base class for the application's windows. The constructor sets the icon and the default font.
 * Loaded and Unloaded tie the window to language changes so that subclasses can re-apply their
 * text in Localize. Ctrl+Alt hotkeys open the diagnostic log views, and Show is hidden so that it
 * also restores and focuses the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Eldenix.Logs;

namespace Eldenix.Utils {
    public class BaseWindow : Window {

        public BaseWindow() {
            // Major version 5, or major 6 with minor 0, gets the separate XP icon; every other
            // version gets icon.ico, using the first decoded frame.
            bool isWindowsXp = Environment.OSVersion.Version.Major == 5;
            bool isWindowsVista = Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0;
            Icon = isWindowsXp || isWindowsVista ? new IconBitmapDecoder(new Uri("pack://application:,,,/resources/icons/icon_xp.ico"), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0] : new IconBitmapDecoder(new Uri("pack://application:,,,/resources/icons/icon.ico"), BitmapCreateOptions.None, BitmapCacheOption.Default).Frames[0];
            this.FontFamily = new FontFamily("Arial");
            this.FontSize = 11;
            Loaded += BaseWindow_Loaded;
            Unloaded += BaseWindow_Unloaded;
        }

        private void BaseWindow_Loaded(object sender, RoutedEventArgs e) {
            // Calling Localize right after subscribing sets the text before first display;
            // removing the handler on Unloaded stops a closed window from getting later changes.
            Lang.LanguageChanged += Localize;
            Localize();
        }

        private void BaseWindow_Unloaded(object sender, RoutedEventArgs e) {
            Lang.LanguageChanged -= Localize;
        }

        /// <summary>
        /// Empty by default; subclasses override it to set their localized text.
        /// </summary>
        protected virtual void Localize() {
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);
            // Only the Ctrl and Alt bits are tested, so the hotkeys still fire if Shift is also
            // held.
            if ((Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control)) == (ModifierKeys.Alt | ModifierKeys.Control)) {
                switch (e.Key) {
                    case Key.W:
                        Log.openWorkDirectory();
                        break;
                    case Key.L:
                        Log.openLogFile();
                        break;
                    case Key.D:
                        Log.openLogWindow();
                        break;
                }
            }
        }

        /// <summary>
        /// Declared with new, so it runs only through a BaseWindow-typed reference.
        /// </summary>
        public new void Show() {
            base.Show();
            this.WindowState = WindowState.Normal;
            this.Activate();
        }

    }
}
