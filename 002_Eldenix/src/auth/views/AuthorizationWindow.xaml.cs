/*
 * Shows the sign-in pages in one shared window. The static open methods create the window if
 * needed, bring it forward and switch it to the start, login or register page. The window closes
 * itself when sign-in succeeds, and closing it while still signed out shuts down the application.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Eldenix.api;
using Eldenix.main;
using Eldenix.views;

namespace Eldenix.auth.views {
    public partial class AuthorizationWindow : BasePageHostWindow {

        private static AuthorizationWindow instance;

        public AuthorizationWindow() {
            InitializeComponent();
            AuthManager.Authorized += AuthManager_Authorized;
        }

        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            // Cleared so the next open call builds a fresh window, because a closed WPF window
            // cannot be shown again.
            instance = null;

            // Unsubscribing from the static event is required; otherwise the event keeps this
            // closed window referenced and keeps calling it.
            AuthManager.Authorized -= AuthManager_Authorized;
            
            if (!App.getAuthManager.IsAuthorized) {
                App.close();
            }
        }

        private void AuthManager_Authorized() {
            Close();
        }

        public static AuthorizationWindow openSingleInstance() {
            if (instance == null) {
                instance = new AuthorizationWindow();
            }
            instance.Show();
            instance.Activate();
            return instance;
        }

        public static void openStartPage() {
            openSingleInstance();
            instance.switchPage(new StartPage(instance));
        }

        public static void openLoginPage() {
            openSingleInstance();
            instance.switchPage(new LoginPage(instance));
        }

        public static void openRegisterPage() {
            openSingleInstance();
            instance.switchPage(new RegisterPage(instance));
        }
    }
}
