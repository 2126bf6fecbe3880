/*
 * Base for support chat entries: records the kind and creation time, and keeps the text for
 * subclasses to expose under their own names. Every item starts flagged as new and as a group
 * head; subclasses and callers may change both flags.
 */
using System;

namespace Eldenix.help.models
{
    /// <summary>
    /// Элемент в чате техподдержки.
    ///</summary>
    public abstract class ChatItem
    {
        public ChatItemTypes Type { get; private set; }
        public DateTime Timestamp { get; private set; }
        public bool IsGroupHeadMessage { get; set; }
        public bool IsNew { get; set; }
        protected string Content { get; private set; }

        public ChatItem(ChatItemTypes _type, string _content)
        {
            Type = _type;
            Timestamp = DateTime.Now;

            IsGroupHeadMessage = true;
            IsNew = true;

            Content = _content;
        }
    }
}
