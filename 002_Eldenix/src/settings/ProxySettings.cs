/*
 * Holds the proxy that network requests can use and keeps it in step with the saved proxy
 * settings. update applies the saved state. Each setter writes the settings and then builds or
 * clears the proxy, where null means connect directly. The system proxy is resolved on a
 * background thread, so getProxy keeps its previous value until that thread finishes.
 */
using System;
using System.Net;
using Eldenix.utils;
using System.Threading;

namespace Eldenix.settings
{
    public static class ProxySettings
    {
        /// <summary>
        /// Address used to ask the system proxy which proxy applies and whether it is bypassed.
        /// </summary>
        private static readonly Uri TEST_URL = new Uri("https://www.vpn-service.example");
        private static WebProxy proxy;
        public static WebProxy getProxy { get { return proxy; } }

        public static void update()
        {
            switch (Settings.proxyState)
            {
                case ProxyState.DISABLED:
                    setDisabledProxy();
                    break;
                case ProxyState.SYSTEM:
                    setSystemProxy();
                    break;
                case ProxyState.MANUAL:
                    setManualProxy(Settings.proxyHost, Settings.proxyPort, Settings.proxyUsername, Settings.proxyPassword);
                    break;
            }
        }

        public static void setDisabledProxy()
        {
            proxy = null;

            // All fields are blanked so stale manual values do not stay saved.
            Settings.proxyState = ProxyState.DISABLED;
            Settings.proxyHost = "";
            Settings.proxyPort = "";
            Settings.proxyUsername = "";
            Settings.proxyPassword = "";
        }

        public static void setSystemProxy()
        {
            // The state is saved before the thread finishes; in the meantime the old proxy stays
            // in place.
            new Thread(resolveSystemProxySettings){ IsBackground = true, Name = "SystemProxyResolver" }.Start();

            Settings.proxyState = ProxyState.SYSTEM;
            Settings.proxyHost = "";
            Settings.proxyPort = "";
            Settings.proxyUsername = "";
            Settings.proxyPassword = "";
        }

        private static void resolveSystemProxySettings()
        {
            IWebProxy systemWebProxy = WebRequest.GetSystemWebProxy();
            // No system proxy, or one that bypasses the test address, leaves proxy null so
            // requests go direct.
            if (systemWebProxy == null || systemWebProxy.IsBypassed(TEST_URL))
            {
                proxy = null;
                return;
            }
            proxy = new WebProxy();
            proxy.Address = systemWebProxy.GetProxy(TEST_URL);
            // Only Basic credentials for the test address are copied.
            if (systemWebProxy.Credentials != null) proxy.Credentials = systemWebProxy.Credentials.GetCredential(TEST_URL, "Basic");
        }

        public static void setManualProxy(string _host, string _port, string _username, string _password)
        {
            // The settings are saved before the values are checked; if building the proxy fails,
            // setDisabledProxy overwrites them.
            Settings.proxyState = ProxyState.MANUAL;
            Settings.proxyHost = _host;
            Settings.proxyPort = _port;
            Settings.proxyUsername = _username;
            Settings.proxyPassword = _password;

            try
            {
                UriBuilder serverUriBuilder = new UriBuilder();
                serverUriBuilder.Host = _host;
                serverUriBuilder.Port = int.Parse(_port);
                proxy = new WebProxy();
                proxy.Address = serverUriBuilder.Uri;
                proxy.Credentials = new NetworkCredential(_username, _password);
            }
            catch (Exception)
            {
                // Any failure turns the proxy off and saves the disabled state with empty fields.
                setDisabledProxy();
                return;
            }
        }
    }
}
