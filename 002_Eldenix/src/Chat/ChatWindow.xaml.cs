/*
 * Runs a support chat window that shows the conversation in a Windows Forms rich text log and
 * colors each entry's nick, time and body. The constructor subscribes to App.chat's state and
 * message events, then replays App.chat.Cache as support messages. Typed text reaches send from
 * the button or the Enter key; send forwards it to App.chat and echoes it locally. addMsg keeps a
 * running character offset in pointer so each appended segment can be selected and colored, and
 * ApplyLang refreshes captions and the status line.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using System.Windows.Forms;
using System.Drawing;
using Eldenix.Utils;

namespace Eldenix.Chat
{
    public partial class ChatWindow
    {
        #region Declarations

        private Color red = Color.FromArgb(214, 0, 26);
        private Color blue = Color.FromArgb(0, 124, 177);
        private Color green = Color.FromArgb(10, 171, 17);
        private Color black = Color.FromArgb(77, 77, 77);
        private Color gray = Color.FromArgb(199, 199, 199);

        /// <summary>
        /// Character offset in rtb_log where the next appended segment starts. The rich text
        /// control stores each line break as one character, so this offset counts them that way.
        /// </summary>
        private int pointer;

        #endregion

        public ChatWindow()
        {
            // Initialize
            InitializeComponent();

            // Connect to Helpdesk
            App.chat.eState += chat_eState;
            App.chat.eMsg += chat_eMsg;

            // Add messages from Cache to log
            foreach (ChatMsg m in App.chat.Cache)
                addMsg(m.text, TypeMsg.support, m.nick);
        }

        #region Events

        // Status change
        void chat_eState(bool _value)
        {
            changeState(_value);
        }

        // New Message
        void chat_eMsg(string _nick, string _text)
        {
            addMsg(_text, TypeMsg.support, _nick);
        }

        // Send message to support via button
        private void btn_send_Click(object sender, RoutedEventArgs e)
        {
            send();
        }

        // Click on link
        private void rtb_log_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(e.LinkText, UriKind.Absolute, out uri))
                    Uri.TryCreate("http://" + e.LinkText, UriKind.Absolute, out uri);

                // Only http, https and mailto links are opened; any other scheme is ignored, and
                // errors from starting the process are swallowed by the empty catch.
                if (uri != null &&
                    (uri.Scheme == Uri.UriSchemeHttp ||
                     uri.Scheme == Uri.UriSchemeHttps ||
                     uri.Scheme == Uri.UriSchemeMailto))
                    Process.Start(uri.AbsoluteUri);
            }
            catch { }
        }

        // Send message to support via key down
        private void txt_message_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // With an empty or whitespace-only box, Enter does nothing, even with Ctrl held.
                if (txt_msg.Text.Trim() == "")
                    return;

                // Ctrl+Enter adds a line break and moves the caret to the end instead of sending.
                if (System.Windows.Input.Keyboard.Modifiers == ModifierKeys.Control)
                {
                    txt_msg.Text += Environment.NewLine;
                    txt_msg.Select(txt_msg.Text.Length, 0);
                    return;
                }

                // Trailing line breaks are removed so the message does not end with blank lines.
                txt_msg.Text = txt_msg.Text.TrimEnd('\r', '\n');

                send();
            }
        }

        // Button Close
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion

        #region Methods

        private void addMsg(string _msg, TypeMsg _type, string _nick = "")
        {
            string nick = string.Empty;
            string time = DateTime.Now.ToShortTimeString();
            Color color;

            // User entries get "You" in blue, support entries get "Support (nick)" in green, and
            // any other type keeps an empty nick and uses red.
            switch (_type)
            {
                case TypeMsg.user:
                    nick = "You";
                    color = blue;
                    break;
                case TypeMsg.support:
                    nick = "Support (" + _nick + ")";
                    color = green;
                    break;
                default:
                    color = red;
                    break;
            }

            // Add Nick
            rtb_log.AppendText(nick);
            rtb_log.Select(pointer, nick.Length);
            rtb_log.SelectionColor = color;
            rtb_log.AppendText(" ");
            // The extra 1 is the space appended after the nick.
            pointer += nick.Length + 1;

            // Add Time
            rtb_log.AppendText(time);
            rtb_log.Select(pointer, time.Length);
            rtb_log.SelectionColor = gray;
            rtb_log.AppendText(Environment.NewLine);
            // The extra 1 is the line break after the time, which the control stores as one
            // character.
            pointer += time.Length + 1;

            // Add Message
            _msg += Environment.NewLine;

            // Each "\r\n" is two characters in _msg but one in the control. For example,
            // "hi\r\nthere" plus NewLine has 11 characters and 2 '\r', so pointer moves 11 and
            // then back 2, which is the 9 characters stored.
            int n = 0;
            foreach (var c in _msg)
                if (c == '\r')
                    n++;

            rtb_log.AppendText(_msg);
            rtb_log.Select(pointer, _msg.Length);
            rtb_log.SelectionColor = black;
            pointer += _msg.Length;
            pointer -= n;

            rtb_log.ScrollToCaret();

            txt_msg.Focus();
        }

        private void send()
        {
            string _msg = txt_msg.Text.Trim();
            if (_msg == string.Empty)
                return;

            // The message is handed to App.chat before it is echoed into the log as the user's own
            // entry.
            App.chat.send(_msg);
            addMsg(_msg, TypeMsg.user);

            txt_msg.Text = string.Empty;
            txt_msg.Focus();
        }

        private void changeState(bool _state)
        {
            if (_state)
            {
                txt_state.Text = l.state_online;
                txt_state.Foreground = App.green;
            }
            else
            {
                txt_state.Text = l.state_offline;
                txt_state.Foreground = App.red;
            }
        }

        #endregion

        #region Language

        protected override void ApplyLang()
        {
            Title = l.chat_title;
            text_operator.Text = l.operator_state;
            // Re-applies the current state so the status text picks up the new language strings.
            changeState(App.chat.State);

            btn_send.Content = l.send;
            text_hint.Text = l.send_enter;

            btn_close.Content = l.close;
        }

        #endregion
    }
}
