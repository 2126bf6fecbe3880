/*
 * Support chat page hosted in a page-host window: it renders chat items into one rich text box and
 * sends typed messages through the help manager. OnOpened subscribes to the manager's status and
 * item events, resets insertion state and replays the stored chat history; OnClosed unsubscribes,
 * so events reach the page only while it is open. Each item is written as an optional bold,
 * colored header, a gray time and black message text, with a line break before each new group. A
 * support command still awaiting a decision is not written; instead the page switches to the
 * command page.
 */
using Eldenix.views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Eldenix.utils;
using Eldenix.help.models;

namespace Eldenix.help.views
{
    /// <summary>
    /// Interaction logic for ChatPage.xaml
    /// </summary>
    public partial class ChatPage : BasePage
    {
        /// <summary>
        /// Marks where the next styled run begins; each add method sets and styles the range from
        /// here to the document end, then moves the pointer to the current end.
        /// </summary>
        private TextPointer pointer;
        /// <summary>
        /// True from opening until the first item is written, so no separating line break precedes
        /// the very first group.
        /// </summary>
        private bool isMessageFirst;

        public ChatPage(BasePageHostWindow _parentWindow)
            : base(_parentWindow)
        {
            InitializeComponent();
        }

        protected override void OnLoaded()
        {
            richTextBoxLog.ScrollToEnd();
        }

        public override void OnOpened()
        {
            App.getHelpManager.onChatPageOpened();
            App.getHelpManager.SupportStatusUpdated += HelpManager_SupportStatusUpdated;
            App.getHelpManager.ChatItemReceived += HelpManager_ChatItemReceived;

            // Status is requested only while it is still unknown; updateSupportStatus then shows
            // the progress bar until the status event arrives.
            if (App.getHelpManager.IsSupportOnline == null)
            {
                App.getHelpManager.updateSupportStatus();
            }

            updateSupportStatus();

            // Replay starts with the pointer at the document start and with no separator before
            // the first item.
            pointer = richTextBoxLog.Document.ContentStart;
            isMessageFirst = true;
            foreach (ChatItem _chatItem in App.getHelpManager.getChatMessages)
            {
                addChatItemToLog(_chatItem);
            }
        }

        public override void OnClosed()
        {
            App.getHelpManager.onChatPageClosed();
            App.getHelpManager.SupportStatusUpdated -= HelpManager_SupportStatusUpdated;
            App.getHelpManager.ChatItemReceived -= HelpManager_ChatItemReceived;
        }

        /// <summary>
        /// Window activation and deactivation are only forwarded to the help manager.
        /// </summary>
        public override void OnWindowActivated()
        {
            App.getHelpManager.onChatPageActivated();
        }

        public override void OnWindowDeactivated()
        {
            App.getHelpManager.onChatPageDeactivated();
        }

        public override string getTitle()
        {
            return Lang.current.chat_title;
        }

        private void HelpManager_SupportStatusUpdated()
        {
            updateSupportStatus();
        }

        private void HelpManager_ChatItemReceived(ChatItem _chatItem)
        {
            addChatItemToLog(_chatItem);
        }

        private void buttonBack_Click(object sender, RoutedEventArgs e)
        {
            // Each press builds a new FaqPage rather than returning to an earlier one.
            switchPage(new FaqPage(hostWindow));
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            send();
        }

        /// <summary>
        /// Enter with non-blank text sends the message; Ctrl+Enter, with Control as the only
        /// modifier, adds a line break and moves the caret to the end instead. The key is marked
        /// handled in both cases so the text box adds no newline of its own. Enter on blank text is
        /// left unhandled.
        /// </summary>
        private void txtMessage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return && txtMessage.Text.Trim() != string.Empty)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    txtMessage.Text = txtMessage.Text + Environment.NewLine;
                    txtMessage.Select(txtMessage.Text.Length, 0);
                }
                else
                {
                    txtMessage.Text = txtMessage.Text.TrimEnd('\n', '\r');
                    send();
                }

                e.Handled = true;
            }
        }

        #region FUNCTIONS

        /// <summary>
        /// Null means the status is unknown: the progress bar shows, and the text is hidden but
        /// keeps its layout space. True shows green online text, false shows red offline text.
        /// </summary>
        private void updateSupportStatus()
        {
            bool? isOnline = App.getHelpManager.IsSupportOnline;

            if (isOnline == null)
            {
                lineProgressBarSupportStatus.Visibility = Visibility.Visible;
                textSupportStatus.Visibility = Visibility.Hidden;
            }
            else
            {
                lineProgressBarSupportStatus.Visibility = Visibility.Hidden;
                textSupportStatus.Visibility = Visibility.Visible;

                if ((bool)isOnline)
                {
                    textSupportStatus.Text = Lang.current.chat_online;
                    textSupportStatus.Foreground = DefaultBrushes.green;
                }
                else
                {
                    textSupportStatus.Text = Lang.current.chat_offline;
                    textSupportStatus.Foreground = DefaultBrushes.red;
                }
            }
        }

        /// <summary>
        /// A line break goes before every group head except the first item since opening; items
        /// that are not group heads continue the previous block. Dispatch is by Type, and each cast
        /// requires the item's class to match it. An unknown type writes nothing but still scrolls
        /// and clears isMessageFirst.
        /// </summary>
        private void addChatItemToLog(ChatItem _chatItem)
        {
            if (_chatItem.IsGroupHeadMessage && !isMessageFirst)
            {
                richTextBoxLog.AppendText(Environment.NewLine);
            }

            switch (_chatItem.Type)
            {
                case ChatItemTypes.SUPPORT_COMMAND:
                    addSupportCommandToLog((SupportCommand)_chatItem);
                    break;
                case ChatItemTypes.SUPPORT_MESSAGE:
                    addSupportMessageToLog((SupportMessage)_chatItem);
                    break;
                case ChatItemTypes.USER_MESSAGE:
                    addUserMessageToLog((UserMessage)_chatItem);
                    break;
            }

            richTextBoxLog.ScrollToEnd();

            isMessageFirst = false;
        }

        /// <summary>
        /// A null IsAllowed means no decision yet, so the command is handed to CommandPage and
        /// nothing is written. Once it is allowed or denied, the command is shown with a red
        /// header, its time and its text.
        /// </summary>
        private void addSupportCommandToLog(SupportCommand _supportCommand)
        {
            if (_supportCommand.IsAllowed == null)
            {
                switchPage(new CommandPage(hostWindow, _supportCommand));
            }
            else
            {
                if (_supportCommand.IsGroupHeadMessage)
                {
                    addHeaderTextToLog(Lang.current.command, DefaultBrushes.red);
                }

                addTimeTextToLog(_supportCommand);

                addMessageTextToLog(_supportCommand.Command);
            }
        }

        private void addSupportMessageToLog(SupportMessage _supportMessage)
        {
            if (_supportMessage.IsGroupHeadMessage)
            {
                // The header is the localized support label followed by the sender's name in
                // parentheses, for example "Support (X)" for name X.
                addHeaderTextToLog(String.Format("{0} ({1})", Lang.current.support, _supportMessage.SupportName), DefaultBrushes.green);
            }

            addTimeTextToLog(_supportMessage);

            addMessageTextToLog(_supportMessage.Message);
        }

        private void addUserMessageToLog(UserMessage _userMessage)
        {
            if (_userMessage.IsGroupHeadMessage)
            {
                addHeaderTextToLog(Lang.current.you, DefaultBrushes.blue);
            }

            addTimeTextToLog(_userMessage);

            addMessageTextToLog(_userMessage.Message);
        }

        /// <summary>
        /// Writes a bold, colored header and ends it with a line break, so the time starts on the
        /// next line.
        /// </summary>
        private void addHeaderTextToLog(string _text, Brush _brush)
        {
            TextRange _range = new TextRange(pointer, richTextBoxLog.Document.ContentEnd);
            _range.Text = _text;
            _range.ApplyPropertyValue(TextElement.ForegroundProperty, _brush);
            _range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);

            richTextBoxLog.AppendText(Environment.NewLine);
            pointer = richTextBoxLog.Document.ContentEnd;
        }

        /// <summary>
        /// Writes the short time in the current culture, in gray with weight set explicitly to
        /// normal, unlike the bold header. The trailing space keeps the message on the same line as
        /// the time.
        /// </summary>
        private void addTimeTextToLog(ChatItem _chatItem)
        {
            TextRange _range = new TextRange(pointer, richTextBoxLog.Document.ContentEnd);
            _range.Text = _chatItem.Timestamp.ToShortTimeString();
            _range.ApplyPropertyValue(TextElement.ForegroundProperty, DefaultBrushes.gray);
            _range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);

            richTextBoxLog.AppendText(" ");
            pointer = richTextBoxLog.Document.ContentEnd;
        }

        /// <summary>
        /// Only the color is set here; the line break ends the item.
        /// </summary>
        private void addMessageTextToLog(string _text)
        {
            TextRange _range = new TextRange(pointer, richTextBoxLog.Document.ContentEnd);
            _range.Text = _text;
            _range.ApplyPropertyValue(TextElement.ForegroundProperty, DefaultBrushes.black);

            richTextBoxLog.AppendText(Environment.NewLine);
            pointer = richTextBoxLog.Document.ContentEnd;
        }

        /// <summary>
        /// Whitespace-only input is not sent. The box is cleared before the message goes to the
        /// manager, and focus returns to the box in either case.
        /// </summary>
        private void send()
        {
            string _message = txtMessage.Text.Trim();
            if (_message != string.Empty)
            {
                txtMessage.Text = string.Empty;
                App.getHelpManager.sendChatMessage(_message);
            }

            txtMessage.Focus();
        }

        #endregion

        /// <summary>
        /// Re-runs updateSupportStatus so the online or offline text switches language.
        /// </summary>
        protected override void OnLocalized()
        {
            textOperator.Text = Lang.current.chat_operator;
            updateSupportStatus();

            buttonBack.Content = Lang.current.back;
            textHint.Text = Lang.current.chat_keys_hint;
            buttonSend.Content = Lang.current.send;
        }
    }
}
