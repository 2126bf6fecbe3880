/*
 * Shows a support command to the user and asks for consent to run it, or, once it has been
 * processed, to upload its processing log, which is then shown below the question. Either answer
 * is reported to the help manager, and then the page switches to the chat page.
 */
using Eldenix.help.models;
using Eldenix.utils;
using Eldenix.views;
using System.Windows;

namespace Eldenix.help.views
{
    public partial class CommandPage : BasePage
    {
        SupportCommand supportCommand;

        public CommandPage(BasePageHostWindow _parentWindow, SupportCommand _supportCommand) : base(_parentWindow)
        {
            InitializeComponent();
            supportCommand = _supportCommand;
            // When the command is not processed, the log text and its caption are hidden rather
            // than collapsed, so the layout keeps their space.
            if (supportCommand.IsProcessed)
            {
                textReportContent.Visibility = Visibility.Visible;
                txtReportContent.Visibility = Visibility.Visible;
                txtReportContent.Text = supportCommand.ProcessingLog;
            }
            else
            {
                textReportContent.Visibility = Visibility.Hidden;
                txtReportContent.Visibility = Visibility.Hidden;
            }
        }

        public override string getTitle()
        {
            return Lang.current.command_dialog_title;
        }

        private void buttonYes_Click(object sender, RoutedEventArgs e)
        {
            App.getHelpManager.processSupportCommand(supportCommand);
            switchPage(new ChatPage(hostWindow));
        }

        private void buttonNo_Click(object sender, RoutedEventArgs e)
        {
            App.getHelpManager.disallowSupportCommand(supportCommand);
            switchPage(new ChatPage(hostWindow));
        }

        protected override void OnLocalized()
        {
            // The question wording follows the same IsProcessed check as the constructor, with the
            // command text placed into the localized template.
            if (supportCommand.IsProcessed)
            {
                textHeader.Text = string.Format(Lang.current.ask_to_upload_log, supportCommand.Command);
            }
            else
            {
                textHeader.Text = string.Format(Lang.current.ask_to_process_command, supportCommand.Command);
            }
            
            buttonYes.Content = Lang.current.yes;
            buttonNo.Content = Lang.current.no;
        }
    }
}
