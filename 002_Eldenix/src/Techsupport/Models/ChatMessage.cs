/*
 * Chat message with a type, nick and text. The nick-and-Base64 constructor marks a support message
 * and decodes its text. The other constructor takes plain text with an empty nick and defaults to
 * a user message.
 */
using Eldenix.Utils;

namespace Eldenix.Techsupport.Models {
    public class ChatMessage {
        public readonly ChatMessageTypes type;
        public readonly string nick;
        public readonly string text;

        public ChatMessage(string _nick, string _textBase64) {
            type = ChatMessageTypes.SUPPORT_MESSAGE;
            this.nick = _nick;
            this.text = Eldenix.utils.Base64.decode(_textBase64);
        }

        public ChatMessage(string _text, ChatMessageTypes _type = ChatMessageTypes.USER_MESSAGE) {
            type = _type;
            this.nick = string.Empty;
            this.text = _text;
        }

    }
}
