/*
 * Confirms that a support ticket was sent and offers a way back to the FAQ page.
 */
using Eldenix.log;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;

namespace Eldenix.help.views
{
    public partial class TicketCreatedPage  : BasePage
    {
        public TicketCreatedPage(BasePageHostWindow _parentWindow) : base(_parentWindow)
        {
            InitializeComponent();
        }

        public override string getTitle()
        {
            return Lang.current.technical_support;
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            // Going back creates a new FAQ page instead of returning to an earlier instance.
            switchPage(new FaqPage(hostWindow));
        }

        protected override void OnLocalized()
        {
            textMessage.Text = Lang.current.message_sent;
            buttonBack.Content = Lang.current.back;
        }
    }
}
