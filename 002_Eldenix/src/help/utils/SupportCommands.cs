/*
 * A support command handler takes the command's arguments and returns its text result.
 */
namespace Eldenix.help.utils
{
    public delegate string SupportCommandHandler(string[] _arguments);
}
