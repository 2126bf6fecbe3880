/*
 * The user's own chat message, marked as not new at creation, since the base constructor flags
 * every item as new.
 */
namespace Eldenix.help.models
{
    /// <summary>
    /// Сообщение, отправленное пользователем.
    /// </summary>
    public class UserMessage : ChatItem
    {
        public string Message
        {
            get
            {
                return Content;
            }
        }

        public UserMessage(string _text)
            : base(ChatItemTypes.USER_MESSAGE, _text)
        {
            IsNew = false;
        }
    }
}
