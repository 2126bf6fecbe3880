/*
 * Describes one server call by its type, HTTP method, numeric id and name. The instances are built
 * once, in ApiConstants.
 */
namespace Eldenix.api {
    internal class Command {
        public readonly CommandType type;
        public readonly CommandMethod method;
        public readonly int id;
        public readonly string name;

        /// <summary>
        /// False for GET commands, so only POST commands are eligible for resending.
        /// </summary>
        public bool isAbleToResend {
            get { return (method != CommandMethod.GET); }
        }

        public Command(CommandType _type, CommandMethod _method, int _id, string _name) {
            type = _type;
            method = _method;
            id = _id;
            name = _name;
        }
    }
}
