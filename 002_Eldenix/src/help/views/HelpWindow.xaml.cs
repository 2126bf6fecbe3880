/*
 * Reuses one help window through a static reference: openSingleInstance creates the window when
 * none exists, then shows and activates it, and closing clears the reference so the next call
 * builds a new one. openChatPage and openFaqPage load a newly created page into that window on
 * each call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Eldenix.views;
using Eldenix.help.models;

namespace Eldenix.help.views
{
    public partial class HelpWindow : BasePageHostWindow
    {
        private static HelpWindow instance = null;

        public HelpWindow()
        {
            InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            instance = null;
        }

        public static HelpWindow openSingleInstance()
        {
            if (instance == null)
            {
                instance = new HelpWindow();
            }

            instance.Show();
            instance.Activate();

            return instance;
        }

        public static void openChatPage()
        {
            openSingleInstance();

            instance.switchPage(new ChatPage(instance));
        }

        public static void openFaqPage()
        {
            openSingleInstance();

            instance.switchPage(new FaqPage(instance));
        }
    }
}
