
/*
 * Groups four strings for a preshared connection setup (key, ifconfig value, remote host and
 * port), all fixed once constructed.
 */
namespace Eldenix.connection.models
{
    public class PresharedConfig
    {
        public readonly string key;
        public readonly string ifconfig;
        public readonly string remote;
        public readonly string port;

        public PresharedConfig(string _key, string _ifconfig, string _remote, string _port)
        {
            key = _key;
            ifconfig = _ifconfig;
            remote = _remote;
            port = _port;
        }
    }
}
