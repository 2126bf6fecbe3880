/*
 * Keeps only the id and name of a network interface, copied by from. ToString returns the name, so
 * lists and combo boxes that show items through ToString display the name.
 */
using System.Net.NetworkInformation;

namespace Eldenix.settings.models
{
    public class SuperficialNetworkInterface
    {
        public string id { get; private set; }
        public string name { get; private set; }

        public SuperficialNetworkInterface(string _id, string _name)
        {
            id = _id;
            name = _name;
        }

        public override string ToString()
        {
            return name;
        }

        public static SuperficialNetworkInterface from(NetworkInterface _networkInterface)
        {
            return new SuperficialNetworkInterface(_networkInterface.Id, _networkInterface.Name);
        }
    }
}
