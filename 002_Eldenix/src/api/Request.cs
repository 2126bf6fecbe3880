/*
 * Pairs a Command with the string arguments to send with it.
 */
namespace Eldenix.api {
    internal class Request {
        public readonly Command command;
        public readonly string[] args;

        public Request(Command _command, string[] _args) {
            command = _command;
            args = _args;
        }
    }
}
