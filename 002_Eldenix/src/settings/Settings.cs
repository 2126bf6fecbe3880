/*
 * Holds the application's persisted preferences as static fields. They are loaded once from an
 * encrypted XML file and written back by save. The file holds the DPAPI-protected bytes of a flat
 * XML document, with one element per setting under a settings root. Load and save must agree on
 * element names, entropy and protection scope so each can read what the other writes. Values
 * missing from the file fall back to per-field defaults, and any failure while reading hands over
 * to setSettingsToDefault.
 */
using Eldenix.utils;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Xml;

namespace Eldenix.settings
{
    public static class Settings
    {
        public static string username;
        public static string password;
        public static string paycode;

        public static ProxyState proxyState;
        public static string proxyHost;
        public static string proxyPort;
        public static string proxyUsername;
        public static string proxyPassword;

        public static string lang;
        public static bool autorun;
        public static bool autoconnect;
        public static string openvpn;
        public static string selectedCountry;
        public static string selectedServer;

        public static bool showMainOnStart;
        public static bool showNotifications;

        public static Protocols protocol;

        public static bool shutdownInterface;
        public static string shutdownInterfaceId;

        public static bool useAntiDPI;

        public static bool disableDnsFilter;

        public static bool sortCountriesByName;

        public static int skippedUpdateVersionCode;

        public static bool useCustomApiUrl;
        public static string customApiUrl;

        /// <summary>
        /// Extra entropy passed to both ProtectedData.Protect in save and ProtectedData.Unprotect
        /// in load. Data protected with one entropy value cannot be unprotected with another, so
        /// changing it makes existing preference files unreadable and load falls back to defaults.
        /// </summary>
        private static readonly byte[] ENTROPY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        /// <summary>
        /// Runs load once, before the first access to any Settings member, so callers never see
        /// fields before the file has been tried.
        /// </summary>
        static Settings()
        {
            load();
        }

        private static void load()
        {
            byte[] encryptedData = null;
            try
            {
                encryptedData = Paths.readAllBytesIgnoringErrors(Paths.PREFERENCES);
                // The scope and entropy must match those used in save. Unprotect throws if the
                // bytes were not produced with them on this machine, which sends control to the
                // catch and skips every assignment below.
                byte[] data = ProtectedData.Unprotect(encryptedData, ENTROPY, DataProtectionScope.LocalMachine);

                XmlDocument document = new XmlDocument();
                using (MemoryStream stream = new MemoryStream(data))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    document.Load(reader);
                }

                username = getValue(document, "username", "");
                password = getValue(document, "password", "");
                paycode = getValue(document, "paycode", "");

                proxyHost = getValue(document, "proxyHost", "");
                proxyPort = getValue(document, "proxyPort", "");
                proxyUsername = getValue(document, "proxyUsername", "");
                proxyPassword = getValue(document, "proxyPassword", "");
                // ProxySettings.update runs right after proxyState is set, and by then the proxy
                // host, port and both credentials have also been assigned their loaded values.
                proxyState = getEnumValue(document, "proxyState", ProxyState.SYSTEM); ProxySettings.update();

                lang = getValue(document, "lang", "en");
                autorun = getBoolValue(document, "autorun", false);
                autoconnect = getBoolValue(document, "autoconnect", false);
                openvpn = getValue(document, "openvpn", "");
                selectedCountry = getValue(document, "selectedCountry", "");
                selectedServer = getValue(document, "selectedServer", "");

                showMainOnStart = getBoolValue(document, "showMainOnStart", true);
                showNotifications = getBoolValue(document, "showNotifications", true);

                protocol = getEnumValue(document, "protocol", Protocols.TCP);

                shutdownInterface = getBoolValue(document, "shutdownInterface", false);
                shutdownInterfaceId = getValue(document, "shutdownInterfaceId", "");

                useAntiDPI = getBoolValue(document, "useAntiDPI", false);

                disableDnsFilter = getBoolValue(document, "disableDnsFilter", false);

                // The stored key is sortCountryByName, not the field name. Save writes the same
                // key, so renaming it on only one side would make the saved value fall back to
                // false.
                sortCountriesByName = getBoolValue(document, "sortCountryByName", false);

                // Int32.Parse throws on non-numeric or out-of-range text such as 2147483648, which
                // aborts the rest of load.
                skippedUpdateVersionCode = getIntValue(document, "skippedUpdateVersionCode", 0);

                useCustomApiUrl = getBoolValue(document, "useCustomApiUrl", false);
                customApiUrl = getValue(document, "customApiUrl", "");
            }
            catch (Exception)
            {
                // Only proxyState, showMainOnStart and showNotifications are reset. Fields
                // assigned before the failure keep their loaded values, and the rest keep what
                // they held before, which on a first load is null, false or 0.
                setSettingsToDefault();
            }
        }

        /// <summary>
        /// Returns the text of the first element with this tag anywhere in the document, so later
        /// duplicates are ignored. A present but empty element yields an empty string, not the
        /// default.
        /// </summary>
        private static string getValue(XmlDocument _document, string _key, string _defaultValue)
        {
            XmlNodeList nodeList = _document.GetElementsByTagName(_key);
            return nodeList.Count > 0
                 ? nodeList[0].InnerText
                 : _defaultValue;
        }

        /// <summary>
        /// Boolean.Parse accepts True or False in any letter case, matching what bool.ToString
        /// writes in save. Other text, including an empty element, throws FormatException and
        /// aborts load.
        /// </summary>
        private static bool getBoolValue(XmlDocument _document, string _key, bool _defaultValue)
        {
            string value = getValue(_document, _key, null);
            return value != null
                ? Boolean.Parse(value)
                : _defaultValue;
        }

        private static int getIntValue(XmlDocument _document, string _key, int _defaultValue)
        {
            string value = getValue(_document, _key, null);
            return value != null
                ? Int32.Parse(value)
                : _defaultValue;
        }

        /// <summary>
        /// Enum.Parse matches member names case-sensitively, so the text that ToString writes in
        /// save round-trips (for example TCP for Protocols.TCP). An unknown name throws and aborts
        /// load.
        /// </summary>
        private static T getEnumValue<T>(XmlDocument _document, string _key, T _defaultValue)
        {
            string value = getValue(_document, _key, null);
            return value != null
                ? (T)Enum.Parse(typeof(T), value)
                : _defaultValue;
        }

        /// <summary>
        /// Resets the proxy state, reapplies it through ProxySettings.update and restores the two
        /// window options. Nothing is written to disk until save runs.
        /// </summary>
        public static void setSettingsToDefault()
        {
            proxyState = ProxyState.SYSTEM;
            ProxySettings.update();

            showMainOnStart = true;
            showNotifications = true;
        }

        /// <summary>
        /// Serializes every public field as one element per key, then protects the bytes and writes
        /// them to Paths.PREFERENCES. Bool, int and enum fields are stored as ToString text so the
        /// matching parser in load can read them back.
        /// </summary>
        public static void save()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("settings");

                    writeKeyValyePair(writer, "username", username);
                    writeKeyValyePair(writer, "password", password);
                    writeKeyValyePair(writer, "paycode", paycode);

                    writeKeyValyePair(writer, "proxyState", proxyState.ToString());
                    writeKeyValyePair(writer, "proxyHost", proxyHost);
                    writeKeyValyePair(writer, "proxyPort", proxyPort);
                    writeKeyValyePair(writer, "proxyUsername", proxyUsername);
                    writeKeyValyePair(writer, "proxyPassword", proxyPassword);

                    writeKeyValyePair(writer, "lang", lang);
                    writeKeyValyePair(writer, "autorun", autorun.ToString());
                    writeKeyValyePair(writer, "autoconnect", autoconnect.ToString());
                    writeKeyValyePair(writer, "openvpn", openvpn);
                    writeKeyValyePair(writer, "selectedCountry", selectedCountry);
                    writeKeyValyePair(writer, "selectedServer", selectedServer);

                    writeKeyValyePair(writer, "showMainOnStart", showMainOnStart.ToString());
                    writeKeyValyePair(writer, "showNotifications", showNotifications.ToString());

                    writeKeyValyePair(writer, "protocol", protocol.ToString());

                    writeKeyValyePair(writer, "shutdownInterface", shutdownInterface.ToString());
                    writeKeyValyePair(writer, "shutdownInterfaceId", shutdownInterfaceId);

                    writeKeyValyePair(writer, "useAntiDPI", useAntiDPI.ToString());

                    writeKeyValyePair(writer, "disableDnsFilter", disableDnsFilter.ToString());

                    writeKeyValyePair(writer, "sortCountryByName", sortCountriesByName.ToString());

                    writeKeyValyePair(writer, "skippedUpdateVersionCode", skippedUpdateVersionCode.ToString());

                    writeKeyValyePair(writer, "useCustomApiUrl", useCustomApiUrl.ToString());
                    writeKeyValyePair(writer, "customApiUrl", customApiUrl);

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Flush();
                }

                // Protect and write failures are swallowed, so save never throws and never tells
                // the caller whether the file changed.
                try
                {
                    byte[] encryptedData = ProtectedData.Protect(stream.ToArray(), ENTROPY, DataProtectionScope.LocalMachine);
                    Paths.writeAllBytesIgnoringErrors(Paths.PREFERENCES, encryptedData);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Writes the value as the text of an element named by the key, and the writer escapes
        /// markup characters. The key must be a valid XML name.
        /// </summary>
        private static void writeKeyValyePair(XmlWriter _writer, string _key, string _value)
        {
            _writer.WriteStartElement(_key);
            _writer.WriteString(_value);
            _writer.WriteEndElement();
        }
    }
}
