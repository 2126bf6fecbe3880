/*
 * Loads and saves the application's settings as public static fields of Pref, kept in an XML
 * document that is encrypted with Windows DPAPI at machine scope. The static constructor runs load
 * on first use of any member. load first takes username and password from an older settings file,
 * then overwrites every field from the encrypted file, falling back to restoreDefaults if anything
 * fails. The proxy field is always rebuilt from proxyState by one of the three set*Proxy methods.
 * save writes the same tags back, so tag names in save and load must match.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Xml;
using Eldenix.Utils;

namespace Eldenix.Preferences {
    public static class Pref {
        private const string LEGACY_FILENAME = "pref.dat";
        private const string FILENAME = "pref.cdat";
        /// <summary>
        /// Passed as the optional entropy to both Protect and Unprotect, so it must be the same in
        /// save and load or existing files stop decrypting.
        /// </summary>
        private static readonly byte[] entropy = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
        private static readonly string filePath = Path.Combine(Eldenix.utils.Paths.WORK_DIR, FILENAME);
        private static readonly string legacyFilePath = Path.Combine(Eldenix.utils.Paths.WORK_DIR, LEGACY_FILENAME);
        public static string username;
        public static string password;
        public static string paycode;
        public static ProxyState proxyState;
        public static WebProxy proxy;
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
        public static bool updateOnNextStart;
        public static Protocols protocol;
        public static bool shutdownInterface;
        public static string shutdownInterfaceName;
        public static bool useAntiDPI;
        public static bool disableDnsFilter;
        public static bool sortCountriesByName;
        private static readonly Uri proxyTestUri = new Uri("http://www.vpnservice.example");

        /// <summary>
        /// Runs once, before the first access to any Pref member, so callers never see the fields
        /// unloaded.
        /// </summary>
        static Pref() {
            load();
        }

        /// <summary>
        /// Any exception after loadLegacy (missing file, failed decryption, bad XML, missing tag,
        /// unparsable value) ends in restoreDefaults. Fields assigned before the failing tag keep
        /// their loaded values, because restoreDefaults only resets the proxy and two display
        /// flags.
        /// </summary>
        private static void load() {
            // Runs first so that, if the encrypted file cannot be read, the legacy username and
            // password survive, since restoreDefaults does not touch them.
            loadLegacy();
            Byte[] binary = null;
            try {
                try {
                    binary = File.ReadAllBytes(filePath);
                } catch (Exception e) {
                    // Falls back to the same file name resolved against the current working
                    // directory, which is the second copy that save writes.
                    binary = File.ReadAllBytes(FILENAME);
                }

                // LocalMachine scope lets any user account on this machine decrypt the file, but
                // not another machine.
                Byte[] bytes = ProtectedData.Unprotect(binary, entropy, DataProtectionScope.LocalMachine);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(XmlReader.Create(new MemoryStream(bytes)));

                // A missing tag makes [0] return null, and the following InnerText throws; that
                // exception lands in the outer catch.
                username = xmlDoc.GetElementsByTagName("username")[0].InnerText;
                password = xmlDoc.GetElementsByTagName("password")[0].InnerText;
                paycode = xmlDoc.GetElementsByTagName("paycode")[0].InnerText;

                proxyHost = xmlDoc.GetElementsByTagName("proxyHost")[0].InnerText;
                proxyPort = xmlDoc.GetElementsByTagName("proxyPort")[0].InnerText;
                proxyUsername = xmlDoc.GetElementsByTagName("proxyUsername")[0].InnerText;
                proxyPassword = xmlDoc.GetElementsByTagName("proxyPassword")[0].InnerText;
                // Enum.Parse expects the enum name that save writes via ToString, for example
                // "MANUAL".
                proxyState = (ProxyState)Enum.Parse(typeof(ProxyState), xmlDoc.GetElementsByTagName("proxyState")[0].InnerText);

                switch (proxyState) {
                    case ProxyState.DISABLED:
                        setDisabledProxy();
                        break;
                    case ProxyState.SYSTEM:
                        setSystemProxy();
                        break;
                    case ProxyState.MANUAL:
                        // Passes the values just read, so the manual proxy is rebuilt from the
                        // stored host, port and credentials.
                        setManualProxy(proxyHost, proxyPort, proxyUsername, proxyPassword);
                        break;
                }

                lang = xmlDoc.GetElementsByTagName("lang")[0].InnerText;
                // Boolean.Parse accepts the "True"/"False" text written by bool.ToString in save.
                autorun = Boolean.Parse(xmlDoc.GetElementsByTagName("autorun")[0].InnerText);
                autoconnect = Boolean.Parse(xmlDoc.GetElementsByTagName("autoconnect")[0].InnerText);
                openvpn = xmlDoc.GetElementsByTagName("openvpn")[0].InnerText;
                selectedCountry = xmlDoc.GetElementsByTagName("selectedCountry")[0].InnerText;
                selectedServer = xmlDoc.GetElementsByTagName("selectedServer")[0].InnerText;
                showMainOnStart = Boolean.Parse(xmlDoc.GetElementsByTagName("showMainOnStart")[0].InnerText);
                showNotifications = Boolean.Parse(xmlDoc.GetElementsByTagName("showNotifications")[0].InnerText);
                updateOnNextStart = Boolean.Parse(xmlDoc.GetElementsByTagName("updateOnNextStart")[0].InnerText);
                protocol = (Protocols)Enum.Parse(typeof(Protocols), xmlDoc.GetElementsByTagName("protocol")[0].InnerText);
                shutdownInterface = Boolean.Parse(xmlDoc.GetElementsByTagName("shutdownInterface")[0].InnerText);
                shutdownInterfaceName = xmlDoc.GetElementsByTagName("shutdownInterfaceName")[0].InnerText;
                useAntiDPI = Boolean.Parse(xmlDoc.GetElementsByTagName("useAntiDPI")[0].InnerText);
                disableDnsFilter = Boolean.Parse(xmlDoc.GetElementsByTagName("disableDnsFilter")[0].InnerText);
                // The tag is "sortCountryByName", not the field name; save uses the same tag, and
                // both must change together.
                sortCountriesByName = Boolean.Parse(xmlDoc.GetElementsByTagName("sortCountryByName")[0].InnerText);
            } catch (Exception e) {
                restoreDefaults();
            }
        }

        /// <summary>
        /// Only username and password are taken, and only when non-empty, so empty legacy values
        /// leave the fields as they are.
        /// </summary>
        private static void loadLegacy() {
            if (!File.Exists(legacyFilePath)) {
                return;
            }

            Settings settings = Settings.load(legacyFilePath);

            if (!String.IsNullOrEmpty(settings.fLogin)) {
                username = settings.fLogin;
            }

            if (!String.IsNullOrEmpty(settings.password)) {
                password = settings.password;
            }
        }

        /// <summary>
        /// A null string field is written as an empty element and comes back from load as an empty
        /// string, not null.
        /// </summary>
        public static void save() {
            XmlWriterSettings xmlSettings = new System.Xml.XmlWriterSettings {
                Indent = true
            };

            var memoryStream = new MemoryStream();
            var xmlWriter = System.Xml.XmlWriter.Create(memoryStream, xmlSettings);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("settings");

            xmlWriter.WriteStartElement("username");
            xmlWriter.WriteString(username);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("password");
            xmlWriter.WriteString(password);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("paycode");
            xmlWriter.WriteString(paycode);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("proxyState");
            xmlWriter.WriteString(proxyState.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("proxyHost");
            xmlWriter.WriteString(proxyHost);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("proxyPort");
            xmlWriter.WriteString(proxyPort);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("proxyUsername");
            xmlWriter.WriteString(proxyUsername);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("proxyPassword");
            xmlWriter.WriteString(proxyPassword);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("lang");
            xmlWriter.WriteString(lang);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("autorun");
            xmlWriter.WriteString(autorun.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("autoconnect");
            xmlWriter.WriteString(autoconnect.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("openvpn");
            xmlWriter.WriteString(openvpn);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("selectedCountry");
            xmlWriter.WriteString(selectedCountry);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("selectedServer");
            xmlWriter.WriteString(selectedServer);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("showMainOnStart");
            xmlWriter.WriteString(showMainOnStart.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("showNotifications");
            xmlWriter.WriteString(showNotifications.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("updateOnNextStart");
            xmlWriter.WriteString(updateOnNextStart.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("protocol");
            xmlWriter.WriteString(protocol.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("shutdownInterface");
            xmlWriter.WriteString(shutdownInterface.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("shutdownInterfaceName");
            xmlWriter.WriteString(shutdownInterfaceName);
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("useAntiDPI");
            xmlWriter.WriteString(useAntiDPI.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("disableDnsFilter");
            xmlWriter.WriteString(disableDnsFilter.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteStartElement("sortCountryByName");
            xmlWriter.WriteString(sortCountriesByName.ToString());
            xmlWriter.WriteEndElement();

            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            // Needed before ToArray, since the writer buffers output and the stream could
            // otherwise be missing the tail of the document.
            xmlWriter.Flush();

            Byte[] binary;
            try {
                // Any failure while encrypting or writing is swallowed, so callers get no signal
                // that the settings were not stored.
                binary = ProtectedData.Protect(memoryStream.ToArray(), entropy, DataProtectionScope.LocalMachine);
                File.WriteAllBytes(filePath, binary);
                // The second copy goes to the current working directory, matching the fallback
                // read in load.
                File.WriteAllBytes(FILENAME, binary);
            } catch (Exception e) {

            }
        }

        /// <summary>
        /// Resets only these four fields; username, password, language and the other flags keep
        /// their current values.
        /// </summary>
        public static void restoreDefaults() {
            proxyState = ProxyState.SYSTEM;
            setSystemProxy();
            showMainOnStart = true;
            showNotifications = true;
        }

        /// <summary>
        /// A WebProxy with no address sends requests directly, without a proxy.
        /// </summary>
        public static void setDisabledProxy() {
            proxy = new WebProxy();
        }

        /// <summary>
        /// Takes a snapshot: the system proxy is resolved once for proxyTestUri and copied into a
        /// fixed WebProxy, so later system changes are not followed until this runs again.
        /// </summary>
        public static void setSystemProxy() {
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            proxy = new WebProxy();
            // If there is no system proxy, or it bypasses the test URI, Address stays null and
            // requests go direct.
            proxy.Address = systemProxy == null || systemProxy.IsBypassed(proxyTestUri) ? null : systemProxy.GetProxy(proxyTestUri);
            // Credentials are requested for the "Basic" scheme and likewise stay null when
            // bypassed.
            proxy.Credentials = systemProxy == null || systemProxy.Credentials == null || systemProxy.IsBypassed(proxyTestUri) ? null : systemProxy.Credentials.GetCredential(proxyTestUri, "Basic");
        }

        /// <summary>
        /// The raw values are stored before validation, so even invalid input is saved and
        /// reloaded. proxyState itself is not changed here.
        /// </summary>
        public static void setManualProxy(string _host, string _port, string _username, string _password) {
            proxyHost = _host;
            proxyPort = _port;
            proxyUsername = _username;
            proxyPassword = _password;

            try {
                var builder = new UriBuilder();
                builder.Host = _host;
                builder.Port = Int32.Parse(_port);
                proxy = new System.Net.WebProxy();
                proxy.Address = builder.Uri;
                proxy.Credentials = new NetworkCredential(_username, _password);
            } catch {
                setDisabledProxy();
            }
        }
    }
}
