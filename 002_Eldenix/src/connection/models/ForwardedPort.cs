
/*
 * Holds a port mapping for an IP address; the text form shows only the two ports, so inPort "8080"
 * and outPort "80" give "8080→80".
 */
namespace Eldenix.connection.models
{
    public class ForwardedPort
    {
        public readonly string ip;
        public readonly string inPort;
        public readonly string outPort;

        public ForwardedPort(string _ip, string _inPort, string _outPort)
        {
            ip = _ip;
            inPort = _inPort;
            outPort = _outPort;
        }

        public override string ToString()
        {
            return string.Format("{0}→{1}", inPort, outPort);
        }
    }
}
