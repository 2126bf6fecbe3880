/*
 * Support chat message that carries the sender's name alongside the text; the text is kept as base
 * content and read back through Message.
 */
namespace Eldenix.help.models
{
    /// <summary>
    /// Сообщение от техподдержки.
    /// </summary>
    public class SupportMessage : ChatItem
    {
        public string SupportName { get; private set; }
        public string Message
        {
            get
            {
                return Content;
            }
        }

        public SupportMessage(string _supportName, string _text)
            : base(ChatItemTypes.SUPPORT_MESSAGE, _text)
        {
            SupportName = _supportName;
        }
    }
}
