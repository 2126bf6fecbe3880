/*
 * Pairs an incoming and an outgoing port as strings. Both are set once at construction and are not
 * checked here.
 */
namespace Eldenix.settings.models
{
    public class PortForwarding
    {
        public string InPort { get; private set; }
        public string OutPort { get; private set; }

        public PortForwarding(string _inPort, string _outPort)
        {
            InPort = _inPort;
            OutPort = _outPort;
        }
    }
}
