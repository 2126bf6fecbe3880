/*
 * Lists the callbacks the support area receives: arriving chat items, a chat message sent or
 * failed, support going online or offline, FAQ items, and a ticket sent or failed with an error
 * id.
 */
using Eldenix.api;
using Eldenix.help.models;
using System.Collections.Generic;

namespace Eldenix.help
{
    public delegate void ChatItemReceivedHandler(ChatItem _chatItem);

    public interface IHelpManager
    {
        void onChatItemsReceived(List<ChatItem> _chatItems);

        void onChatMessageSent();

        void onChatMessageSendFailed();

        void onSupportStatusUpdated(bool _isSupportOnline);

        void onFaq(List<FaqItem> _faqItems);

        void onTicketSent();

        void onTicketSendFailed(int _errorId);
    }
}
