/*
 * Lists FAQ entries from the application's help manager and routes the user to live chat or to a
 * ticket form. While open, the page subscribes to the manager's events, asks for data it lacks,
 * and rebuilds the list whenever the FAQ or the support status arrives. It stays blocked with a
 * loading message until both are known.
 */
using Eldenix.help.models;
using Eldenix.log;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;

namespace Eldenix.help.views
{
    public partial class FaqPage  : BasePage
    {
        public FaqPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override void OnOpened()
        {
            // Handlers are attached here and detached in OnClosed; both places must change
            // together, or a closed page would keep receiving manager events.
            App.getHelpManager.FaqUpdated += HelpManager_FaqUpdated;
            App.getHelpManager.FaqInvalidated += HelpManager_FaqInvalidated;
            App.getHelpManager.SupportStatusUpdated += HelpManager_SupportStatusUpdated;

            // The FAQ is fetched only when none is cached, while the support status is refreshed
            // on every open.
            if (App.getHelpManager.getFaqItems == null)
            {
                App.getHelpManager.updateFaq();
            }

            App.getHelpManager.updateSupportStatus();
        }

        public override void OnClosed()
        {
            App.getHelpManager.FaqUpdated -= HelpManager_FaqUpdated;
            App.getHelpManager.FaqInvalidated -= HelpManager_FaqInvalidated;
            App.getHelpManager.SupportStatusUpdated -= HelpManager_SupportStatusUpdated;
        }

        public override string getTitle()
        {
            return Lang.current.popular_questions;
        }

        public override string getBlockReason()
        {
            return Lang.current.loading;
        }

        private void HelpManager_FaqUpdated()
        {
            update();
        }

        private void HelpManager_FaqInvalidated()
        {
            // After invalidation, a new fetch starts only if the cached items were actually
            // dropped.
            if (App.getHelpManager.getFaqItems == null)
            {
                App.getHelpManager.updateFaq();
            }
        }

        private void HelpManager_SupportStatusUpdated()
        {
            update();
        }

        private void listBoxFaqItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Every entry except the selected one is collapsed, so at most the selected entry
            // stays expanded.
            foreach(FaqItemView itemView in listBoxFaqItems.Items)
            {
                if (itemView != listBoxFaqItems.SelectedItem)
                {
                    itemView.collapse();
                }
            }
        }

        private void buttonTechsupport_Click(object sender, RoutedEventArgs e)
        {
            // Online support opens the chat; otherwise the user goes to the ticket form.
            if (App.getHelpManager.IsSupportOnline.Value)
            {
                switchPage(new ChatPage(hostWindow));
            }
            else
            {
                switchPage(new TicketPage(hostWindow));
            }
        }

        private void update()
        {
            var faqItems = App.getHelpManager.getFaqItems;

            // Both the FAQ and the online status are needed, so the page stays blocked until the
            // later of the two arrives. The list is cleared before refilling, so repeated events
            // do not duplicate entries.
            if (faqItems == null || App.getHelpManager.IsSupportOnline == null)
            {
                block(Lang.current.loading);
                return;
            }

            unblock();
            listBoxFaqItems.Items.Clear();
            foreach(var item in faqItems)
            {
                listBoxFaqItems.Items.Add(new FaqItemView(item));
            }
        }

        protected override void OnLocalized()
        {
            checkBoxAnswerNotFound.Content = Lang.current.answer_not_found;
            buttonTechsupport.Content = Lang.current.technical_support;
        }
    }
}
