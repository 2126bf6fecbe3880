/*
 * Keeps the support chat, the online status of support, the FAQ list and ticket results for the
 * help views, and raises an event whenever one of them changes. Requests go out through
 * App.getApi, and their answers come back through the on… methods (onChatItemsReceived,
 * onSupportStatusUpdated, onFaq, onTicketSent), which update the shared state and raise the
 * matching event. A chat poll timer starts once the user is authorized. It ticks every 60 seconds,
 * or every 5 seconds while the chat page is open. The support status timer runs only while the
 * chat page is open. Chat messages are sent one at a time through a queue.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using Eldenix.auth;
using Eldenix.help.models;
using Eldenix.utils;
using Eldenix.views;
using Eldenix.help.views;
using System.Management;

namespace Eldenix.help
{
    public class HelpManager : IHelpManager
    {
        /// <summary>
        /// Number of polls after the chat page closes that still run at the 5-second interval; see
        /// checkForNewChatMessages.
        /// </summary>
        private const int CHECK_FOR_NEW_MESSAGE_COUNT_AFTER_CHAT_CLOSED = 6;

        public const int NO_ERROR = 0;
        public const int ERROR_EMAIL_MUST_BE_FILLED = 1;
        public const int ERROR_EMAIL_IS_NOT_VALID = 2;
        public const int ERROR_MESSAGE_IS_TOO_SHORT = 3;
        public const int ERROR_FAILED_TO_SEND_TICKET = 4;

        public List<ChatItem> getChatMessages { get { return chatItems; } }
        private List<ChatItem> chatItems;
        public int getNewChatItemsCount { get { return newChatItemsCount; } }
        private int newChatItemsCount;
        private readonly TimeSpan CHECK_FOR_NEW_MESSAGES_INTERVAL_IF_CHAT_OPENED = TimeSpan.FromSeconds(5);
        private readonly TimeSpan CHECK_FOR_NEW_MESSAGES_INTERVAL_IF_CHAT_CLOSED = TimeSpan.FromSeconds(60);
        private bool isChatPageOpened;
        private bool isChatPageActive;
        private DispatcherTimer newMessageCheckTimer;
        /// <summary>
        /// Set to -1 while the chat page is open and to
        /// CHECK_FOR_NEW_MESSAGE_COUNT_AFTER_CHAT_CLOSED when it closes; each poll decrements it.
        /// </summary>
        private int checkForNewMessagesCounter;
        /// <summary>
        /// Texts waiting to be sent. The first entry is the one in flight, and it is removed only
        /// when onChatMessageSent confirms it.
        /// </summary>
        private LinkedList<string> chatMessageSendingQueue;

        public bool? IsSupportOnline { get { return isSupportOnline; } }
        /// <summary>
        /// Null while a status request is pending, so listeners can show the status as unknown.
        /// </summary>
        private bool? isSupportOnline;
        private readonly TimeSpan SUPPORT_STATUS_CHECK_INTERVAL = TimeSpan.FromMinutes(5);
        private DispatcherTimer supportStatusCheckTimer;

        public List<FaqItem> getFaqItems { get { return faqItems; } }
        private List<FaqItem> faqItems;

        public event ChatItemReceivedHandler ChatItemReceived;
        public event VoidHandler NewChatItemsCountChanged;
        public event VoidHandler SupportStatusUpdated;
        public event VoidHandler FaqUpdated;
        public event VoidHandler FaqInvalidated;

        public event VoidHandler TicketSent;
        public event ErrorHandler TicketSendFailed;

        public HelpManager()
        {
            chatItems = new List<ChatItem>();

            newMessageCheckTimer = new DispatcherTimer();
            newMessageCheckTimer.Interval = CHECK_FOR_NEW_MESSAGES_INTERVAL_IF_CHAT_CLOSED;
            newMessageCheckTimer.Tick += delegate { checkForNewChatMessages(); };

            chatMessageSendingQueue = new LinkedList<string>();

            supportStatusCheckTimer = new DispatcherTimer();
            supportStatusCheckTimer.Interval = SUPPORT_STATUS_CHECK_INTERVAL;
            supportStatusCheckTimer.Tick += delegate { updateSupportStatus(); };

            // A language change drops the cached FAQ so it can be loaded again in the new
            // language.
            Lang.LanguageChanged += delegate { invalidateFaq(); };
            // Polling starts only after authorization, with one immediate check so messages show
            // up without waiting a full interval.
            AuthManager.Authorized += delegate {
                checkForNewChatMessages();
                newMessageCheckTimer.Start();
            };
        }

        public void updateSupportStatus()
        {
            // Cleared and announced before the request, so views show an unknown status until
            // onSupportStatusUpdated delivers the answer.
            isSupportOnline = null;
            if (SupportStatusUpdated != null) SupportStatusUpdated();
            App.getApi.rUpdateSupportStatus();
        }

        public void updateFaq()
        {
            // The list is cleared and FaqUpdated fires at once with null items; onFaq later stores
            // the received list and fires FaqUpdated again.
            faqItems = null;
            App.getApi.rFaq(getOsName(), App.VERSION);
            if (FaqUpdated != null) FaqUpdated();
        }

        private string getOsName()
        {
            string result = string.Empty;
            // Reads the OS caption through WMI and returns the value from the first row, or an
            // empty string if the query returns no rows.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Caption FROM Win32_OperatingSystem"))
            using (ManagementObjectCollection objects = searcher.Get())
            {
                foreach (ManagementObject os in objects)
                {
                    result = os["Caption"].ToString();
                    break;
                }
            }
            return result;
        }

        private void invalidateFaq()
        {
            faqItems = null;
            if (FaqInvalidated != null) FaqInvalidated();
        }

        public void checkForNewChatMessages()
        {
            App.getApi.rChatLoadMessages();

            // The post-decrement compares the old value. After the chat closes the counter is 6,
            // so polls see 6 down to 1 at the 5-second interval, and the seventh poll sees 0 and
            // switches back to 60 seconds. While the page is open the counter starts at -1 and
            // only moves further away from 0.
            if (checkForNewMessagesCounter-- == 0)
            {
                newMessageCheckTimer.Interval = CHECK_FOR_NEW_MESSAGES_INTERVAL_IF_CHAT_CLOSED;
            }
        }

        public void sendChatMessage(string _messageText)
        {
            // The user's message is shown right away, before the server confirms it.
            ChatItem userMessage = new UserMessage(_messageText);
            onNewChatItem(userMessage);

            lock (chatMessageSendingQueue)
            {
                chatMessageSendingQueue.AddLast(_messageText);
                // Only a message that finds the queue empty is sent here; later ones wait until
                // onChatMessageSent sends them in order. Example: A is sent and B is queued, and
                // when A is confirmed, B goes out.
                if (chatMessageSendingQueue.Count == 1) App.getApi.rChatSendMessage(_messageText);
            }
        }

        private void onNewChatItem(ChatItem _chatItem)
        {
            // An item counts as read only when the chat page is both open and active. Otherwise it
            // raises the unread count and, for support messages and commands, shows a taskbar
            // notice that opens the chat page.
            if (isChatPageOpened && isChatPageActive)
            {
                _chatItem.IsNew = false;
            }
            else
            {
                _chatItem.IsNew = true;
                newChatItemsCount += 1;
                if (NewChatItemsCountChanged != null) NewChatItemsCountChanged();

                switch (_chatItem.Type)
                {
                    case ChatItemTypes.SUPPORT_COMMAND:
                        App.getTaskbar.showNotify(NotifyType.INFO, string.Format("{0}", Lang.current.new_incoming_message), HelpWindow.openChatPage, false);
                        break;
                    case ChatItemTypes.SUPPORT_MESSAGE:
                        SupportMessage supportMessage = _chatItem as SupportMessage;
                        App.getTaskbar.showNotify(NotifyType.INFO, string.Format("{0}\n{1}", Lang.current.new_incoming_message, supportMessage.Message), HelpWindow.openChatPage, false);
                        break;
                }
            }

            if (chatItems.Count > 0)
            {
                ChatItem previousChatItem = chatItems[chatItems.Count - 1];
                // Consecutive items of the same type form a group, so only the first item of a run
                // keeps its head flag. This code only clears the flag and never sets it.
                if (_chatItem.Type == previousChatItem.Type)
                {
                    _chatItem.IsGroupHeadMessage = false;
                }
            }
            chatItems.Add(_chatItem);
            if (ChatItemReceived != null) ChatItemReceived(_chatItem);
        }

        public void processSupportCommand(SupportCommand _supportCommand)
        {
            // Marks the command allowed, runs it unless it already ran, and uploads its processing
            // log.
            _supportCommand.IsAllowed = true;
            if (!_supportCommand.IsProcessed) _supportCommand.process();
            Console.WriteLine(">processSupportCommand, log=\n" + _supportCommand.ProcessingLog);
            App.getApi.rUploadLog(_supportCommand.ProcessingLog);
        }

        public void disallowSupportCommand(SupportCommand _supportCommand)
        {
            _supportCommand.IsAllowed = false;
            Console.WriteLine(">disallowSupportCommand");
            // Uploads a note naming the refused command in place of a processing log.
            App.getApi.rUploadLog("User do not allow to process \"" + _supportCommand.Command + "\" command");
        }

        public void sendTicket(string _email, string _message)
        {
            // The result arrives through onTicketSent or onTicketSendFailed.
            App.getApi.rSendTicket(_email, _message);
        }

        public void onChatPageOpened()
        {
            isChatPageOpened = true;
            // -1 keeps the fast interval while the page stays open; see checkForNewChatMessages.
            checkForNewMessagesCounter = -1;
            newMessageCheckTimer.Interval = CHECK_FOR_NEW_MESSAGES_INTERVAL_IF_CHAT_OPENED;
            supportStatusCheckTimer.Start();
            updateNewMessageCount();
            // Loads messages at once instead of waiting for the next tick.
            App.getApi.rChatLoadMessages();
        }

        public void onChatPageClosed()
        {
            isChatPageOpened = false;
            // Fast polling continues for six more checks after the page closes.
            checkForNewMessagesCounter = CHECK_FOR_NEW_MESSAGE_COUNT_AFTER_CHAT_CLOSED;
            supportStatusCheckTimer.Stop();
        }

        public void onChatPageActivated()
        {
            isChatPageActive = true;
            updateNewMessageCount();
        }

        public void onChatPageDeactivated()
        {
            isChatPageActive = false;
        }

        private void updateNewMessageCount()
        {
            if (isChatPageOpened && isChatPageActive)
            {
                // Reset only when the page is both open and active, so a page opened behind
                // another window keeps the unread count.
                newChatItemsCount = 0;
                if (NewChatItemsCountChanged != null) NewChatItemsCountChanged();
            }
        }

        public void onChatItemsReceived(List<ChatItem> _chatItems)
        {
            foreach (ChatItem chatItem in _chatItems)
            {
                onNewChatItem(chatItem);
            }
        }

        public void onChatMessageSent()
        {
            lock (chatMessageSendingQueue)
            {
                // Drops the confirmed message and sends the next queued one. Must be called once
                // per sent message; on an empty queue, RemoveFirst throws
                // InvalidOperationException.
                chatMessageSendingQueue.RemoveFirst();
                if (chatMessageSendingQueue.Count > 0) App.getApi.rChatSendMessage(chatMessageSendingQueue.First.Value);
            }
        }

        public void onChatMessageSendFailed()
        {

        }

        public void onSupportStatusUpdated(bool _isSupportOnline)
        {
            this.isSupportOnline = _isSupportOnline;
            // Restarting an enabled timer makes the next check come a full five minutes after this
            // answer, rather than on the old schedule.
            if (supportStatusCheckTimer.IsEnabled)
            {
                supportStatusCheckTimer.Stop();
                supportStatusCheckTimer.Start();
            }
            if (SupportStatusUpdated != null) SupportStatusUpdated();
        }

        public void onFaq(List<FaqItem> _faqItems)
        {
            faqItems = _faqItems;
            if (FaqUpdated != null) FaqUpdated();
        }

        public void onTicketSent()
        {
            if (TicketSent != null) TicketSent();
        }

        public void onTicketSendFailed(int _ticketSendErrorId)
        {
            if (TicketSendFailed != null) TicketSendFailed(_ticketSendErrorId);
        }

    }
}
