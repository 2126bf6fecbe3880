/*
 * Chat message categories and a command callback that returns a string; if several methods
 * subscribe, invoking it yields only the last one's result.
 */
using Eldenix.Logs;
using Eldenix.RPC;
using Eldenix.RPC.Models;
using Eldenix.Techsupport.Models;

namespace Eldenix.Techsupport
{
    public enum ChatMessageTypes
    {
        USER_MESSAGE,
        SUPPORT_MESSAGE,
        COMMAND
    }
    
    public delegate string SupportCommandHandler(string[] _arguments);
}
