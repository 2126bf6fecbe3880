/*
 * Holds the result of an IP lookup: the address, a country code with its name resolved through
 * CountryNameDecoder at construction, a city and a VPN flag; only ip can change afterwards.
 */
using Eldenix.utils;

namespace Eldenix.connection.models
{
    public class IpDetails
    {
        public string ip { get; set; }
        public readonly string countryCode;
        public readonly string countryName;
        public readonly string city;
        public readonly bool isVpnEnabled;

        public IpDetails(string _ip, string _countryCode, string _city, bool _isVpnEnabled)
        {
            this.ip = _ip;
            this.countryCode = _countryCode;
            this.countryName = CountryNameDecoder.getName(_countryCode);
            this.city = _city;
            this.isVpnEnabled = _isVpnEnabled;
        }
    }
}
