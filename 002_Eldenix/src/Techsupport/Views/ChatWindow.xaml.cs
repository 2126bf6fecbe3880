/*
 * Shows a support chat. The constructor replays cached messages into a RichTextBox and then
 * subscribes to TechsupportController's static events, so new messages and changes in the
 * operator's state update the window until it closes. addMessage builds the history as formatted
 * text ranges, grouping consecutive messages of the same type under one bold coloured header, and
 * tracks where to write next in pointer. Typed text leaves through send, from either the button or
 * the Return key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System;

using Eldenix.RPC;
using Eldenix.Utils;
using Eldenix.Techsupport.Models;
using Eldenix.Preferences;

namespace Eldenix.Techsupport.Views
{
    public partial class ChatWindow : BaseWindow
    {
        /// <summary>
        /// Brushes for header, time and message text. They are applied by field name in addMessage.
        /// </summary>
        private SolidColorBrush red = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D6001A"));
        private SolidColorBrush green = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#007CB1"));
        private SolidColorBrush blue = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0AAB11"));
        private SolidColorBrush black = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#4D4D4D"));
        private SolidColorBrush gray = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C7C7C7"));

        /// <summary>
        /// Marks where the next formatted range starts, so each TextRange covers only newly written
        /// text and earlier formatting stays unchanged.
        /// </summary>
        private TextPointer pointer;
        /// <summary>
        /// The previous message's type decides whether a new header is needed. Null means the
        /// history is still empty.
        /// </summary>
        private ChatMessage lastMessage = null;

        // contructor
        public ChatWindow(List<ChatMessage> _messageCache)
        {
            InitializeComponent();

            // pointer must be set before replaying the cache, because addMessage builds every
            // range from it.
            this.pointer = this.rtb_history.Document.ContentStart;
            foreach (ChatMessage message in _messageCache)
            {
                this.addMessage(message);
            }

            // These are static events and are detached in OnClosed. Otherwise messages would keep
            // arriving at a closed window.
            TechsupportController.OperatorStateChanged += refreshSupportState;
            TechsupportController.NewMessageReceived += addMessage;
            TechsupportController.updateOperatorState();
            // Shows the current state straight away. While OperatorState is still null, this shows
            // the blocker.
            refreshSupportState();
        }


        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            TechsupportController.OperatorStateChanged -= refreshSupportState;
            TechsupportController.NewMessageReceived -= addMessage;
        }

        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            this.send();
        }

        private void txt_message_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Return with only whitespace in the box does nothing.
            if (e.Key == Key.Return && txt_msg.Text.Trim() != "")
            {
                // Ctrl+Return inserts a line break and moves the caret to the end instead of
                // sending.
                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    txt_msg.Text += System.Environment.NewLine;
                    txt_msg.Select(txt_msg.Text.Length, 0);
                    return;
                }

                // Drops trailing line breaks before send trims and sends the text.
                txt_msg.Text = txt_msg.Text.TrimEnd('\r','\n');
                this.send();
            }
        }

        private void refreshSupportState()
        {
            // A null state shows the blocker in place of the status text. true shows the online
            // text and false the offline text, each with its DefaultBrushes colour.
            if (TechsupportController.OperatorState == null)
            {
                this.blocker_state.Visibility = Visibility.Visible;
                this.txt_state.Visibility = Visibility.Collapsed;
                return;
            }

            this.blocker_state.Visibility = Visibility.Collapsed;
            this.txt_state.Visibility = Visibility.Visible;

            if (TechsupportController.OperatorState.Value)
            {
                this.txt_state.Text = Lang.current.chat_online;
                this.txt_state.Foreground = DefaultBrushes.green;
                return;
            }

            this.txt_state.Text = Lang.current.chat_offline;
            this.txt_state.Foreground = DefaultBrushes.red;
        }

        private void addMessage(ChatMessage _message)
        {
            // параграф и его имя
            if (this.lastMessage == null || this.lastMessage.type != _message.type)
            {
                if (this.lastMessage != null)
                {
                    // A blank line separates groups, but not before the very first header.
                    this.rtb_history.AppendText(Environment.NewLine);
                }
                
                TextRange range = new TextRange(this.pointer, this.rtb_history.Document.ContentEnd);
                // For a type not listed here, no header text is written, but the line break after
                // it is still added.
                switch (_message.type)
                {
                    case ChatMessageTypes.USER_MESSAGE:
                        {
                            range.Text = Lang.current.you;
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, this.blue);
                            break;
                        }
                    case ChatMessageTypes.SUPPORT_MESSAGE:
                        {
                            range.Text = string.Format("{0} ({1})", Lang.current.support, _message.nick);
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, this.green);
                            break;
                        }
                    case ChatMessageTypes.COMMAND:
                        {
                            range.Text = Lang.current.command;
                            range.ApplyPropertyValue(TextElement.ForegroundProperty, this.red);
                            break;
                        }
                }

                range.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Bold);
                this.pointer = this.rtb_history.Document.ContentEnd;
                this.rtb_history.AppendText(Environment.NewLine);
            }

            // дата
            TextRange dateRange = new TextRange(this.pointer, this.rtb_history.Document.ContentEnd);
            // The time shown is when the message is added, so cached messages replayed in the
            // constructor all show the window's opening time.
            dateRange.Text = DateTime.Now.ToShortTimeString();
            dateRange.ApplyPropertyValue(TextElement.ForegroundProperty, this.gray);
            dateRange.ApplyPropertyValue(TextElement.FontWeightProperty, FontWeights.Normal);

            // сообщение
            this.rtb_history.AppendText(" ");
            // pointer is moved past the time and space so the black colour applies only to the
            // message text.
            this.pointer = this.rtb_history.Document.ContentEnd;
            TextRange messageRange = new TextRange(this.pointer, this.rtb_history.Document.ContentEnd);
            messageRange.Text = _message.text;
            messageRange.ApplyPropertyValue(TextElement.ForegroundProperty, this.black);
            this.rtb_history.AppendText(Environment.NewLine);
            
            // Leaves pointer at the end for the next call.
            this.pointer = this.rtb_history.Document.ContentEnd;
            this.rtb_history.ScrollToEnd();
            // Recorded after writing so the next call can compare types.
            this.lastMessage = _message;
        }

        private void send()
        {
            string mesg = txt_msg.Text.Trim();
            // Empty input only puts focus back and sends nothing.
            if (mesg == string.Empty)
            {
                txt_msg.Focus();
                return;
            }

            // The box is cleared before the controller call.
            txt_msg.Text = string.Empty;
            txt_msg.Focus();

            TechsupportController.send(mesg);
        }

        protected override void Localize()
        {
            this.Title = Lang.current.chat_title;
            this.text_operator.Text = Lang.current.chat_operator;

            // Re-runs the state display so the online or offline text follows a language change.
            this.refreshSupportState();

            this.btn_send.Content = Lang.current.send;
            this.text_hint.Text = Lang.current.chat_keys_hint;
        }
    }
}
