/*
 * Names where a chat entry comes from: a support command, a support message or a user message.
 */
using Newtonsoft.Json;

namespace Eldenix.help.models
{
    public enum ChatItemTypes
    {
        SUPPORT_COMMAND, SUPPORT_MESSAGE, USER_MESSAGE
    }
}
