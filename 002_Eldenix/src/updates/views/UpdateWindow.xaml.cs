/*
 * Hosts the update pages, one window at a time: the menu opens it on the checking page, and the
 * update manager's automatic check opens it on the page that offers the new version. Every open
 * call reuses the open window and replaces its page.
 */
using System;
using Eldenix.utils;
using Eldenix.views;

namespace Eldenix.updates.views
{
    public partial class UpdateWindow : BasePageHostWindow
    {
        private static UpdateWindow instance = null;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            instance = null;
        }

        public override string getTitle()
        {
            return Lang.current.updating_eldenix;
        }

        private static void openSingleInstance()
        {
            if (instance == null)
            {
                instance = new UpdateWindow();
            }

            instance.Show();
            instance.Activate();
        }

        public static void openCheckingForUpdatesPage()
        {
            openSingleInstance();

            instance.switchPage(new CheckingForUpdatesPage(instance));
        }

        public static void openUpdatePage()
        {
            openSingleInstance();

            instance.switchPage(new UpdatePage(instance));
        }
    }
}
