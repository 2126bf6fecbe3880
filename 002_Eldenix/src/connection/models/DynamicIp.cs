
/*
 * Holds an IP address with a type label; its text form is the address followed by the type in
 * parentheses.
 */
namespace Eldenix.connection.models
{
    public class DynamicIp
    {
        public readonly string ip;
        public readonly string type;
        
        public DynamicIp(string _ip, string _type)
        {
            ip = _ip;
            type = _type;
        }

        public override string ToString()
        {
            return string.Format("{0} ({1})", ip, type);
        }
    }
}
