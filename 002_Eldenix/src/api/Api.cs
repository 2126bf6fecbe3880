/*
 * Sends commands to the service's HTTP API and routes each parsed reply to the auth, connection,
 * help, payment, settings and update managers. Each public r-method calls request(), which drops a
 * command whose name is already in flight and starts a background thread running a
 * SendThreadRunable. That runnable builds a GET or POST, reads the body, and passes it to
 * process(), which reads the XML status and dispatches by command id to the matching p-method.
 * Failed sends are retried on the same thread, then parked in requestQueue for a dispatcher timer
 * to replay. A session counter, bumped on every unauthorized event, makes in-flight threads drop
 * their results.
 */
using Eldenix.auth;
using Eldenix.connection;
using Eldenix.connection.models;
using Eldenix.help;
using Eldenix.help.models;
using Eldenix.log;
using Eldenix.payment;
using Eldenix.payment.models;
using Eldenix.settings;
using Eldenix.settings.models;
using Eldenix.updates;
using Eldenix.updates.models;
using Eldenix.utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using System.Xml;

namespace Eldenix.api
{

    /// <summary>
    /// Owns the shared state for all requests: the device hash, the in-flight name list, the retry
    /// queue and the session counter. It is meant to exist once, because it subscribes to the
    /// static AuthManager.Unauthorized event and starts its own timer.
    /// </summary>
    public class Api
    {
        private const string TAG = "Api";

        /// <summary>
        /// Carries one send attempt on a background thread. It holds the command, its arguments and
        /// a retry counter, and keeps the session number captured at construction so it can tell
        /// when the Api has moved to a newer session.
        /// </summary>
        private class SendThreadRunable
        {

            private Api api;

            private Command command;

            /// <summary>
            /// For POST these are read as key/value pairs: even positions are field names and odd
            /// positions are values. For GET only the first element is used, as a path segment.
            /// </summary>
            private string[] args;

            /// <summary>
            /// Counts retries made by this runnable; it starts at zero for each new runnable,
            /// including ones the timer creates from requestQueue.
            /// </summary>
            private int resendCount;

            /// <summary>
            /// Compared with api.session after the response arrives and before a retry; a mismatch
            /// means openNewSession ran and this attempt's result must be ignored.
            /// </summary>
            private readonly int session;

            /// <summary>
            /// Set only for POSTs that use a managed endpoint, so resend() can lower that
            /// endpoint's rating. It stays null when the custom URL is in use, so a custom URL is
            /// never rated.
            /// </summary>
            private ApiEndpoint apiEndpoint;

            internal SendThreadRunable(Api _api, Command _command, params string[] _args)
            {
                this.api = _api;
                this.command = _command;
                this.args = _args;
                this.session = this.api.session;
            }

            /// <summary>
            /// Builds and sends one HTTP request, reads the whole body as UTF-8 and hands it to
            /// Api.process. Any exception, including a timeout, a non-success HTTP status that
            /// GetResponse throws, or the NotSupportedException for PUT and DELETE, is logged and
            /// routed to resend(). A body whose XML can't be read gives process() a false result,
            /// which also goes to resend().
            /// </summary>
            public void run()
            {
                StringBuilder url_builder = new StringBuilder();
                HttpWebRequest request = null;
                // The user agent is a comma-separated list: the literal "win", the installed UI
                // language code from the constructor, a fixed 16, the OS version code and the app
                // language setting, e.g. "win,en,16,<os code>,en".
                String user_agent = "win," + localeCode + "," + 16 + "," + App.OS_VERSION_CODE + "," + Settings.lang;
                try
                {
                    switch (this.command.method)
                    {
                        case CommandMethod.GET:
                            // GET URL is the decoded base address followed by the command name
                            // and, when arguments exist, "/" plus the first argument; any further
                            // arguments are not sent.
                            url_builder.Append(Base64.decode(ApiConstants.INNER_API_URL));
                            url_builder.Append(this.command.name);
                            if (this.args.Length > 0)
                            {
                                url_builder.Append("/");
                                url_builder.Append(this.args[0]);
                            }
                            request = (HttpWebRequest)WebRequest.Create(url_builder.ToString());
                            request.Method = "GET";
                            request.Timeout = ApiConstants.REQUEST_TIMEOUT;
                            request.UserAgent = user_agent;
                            request.KeepAlive = false;
                            if (ProxySettings.getProxy != null)
                            {
                                request.Proxy = ProxySettings.getProxy;
                            }
                            break;
                        case CommandMethod.POST:
                            // The custom URL replaces endpoint selection entirely; otherwise the
                            // highest-rated endpoint is picked anew on every attempt, so a retry
                            // after reduceRating can land on a different endpoint.
                            if (Settings.useCustomApiUrl)
                            {
                                this.apiEndpoint = null;
                                url_builder.Append(Settings.customApiUrl);
                            }
                            else
                            {
                                this.apiEndpoint = ApiEndpointsManager.getHighestRatedEndpoint();
                                url_builder.Append(this.apiEndpoint.url);
                            }
                            request = (HttpWebRequest)WebRequest.Create(url_builder.ToString());
                            request.Method = "POST";
                            request.Timeout = ApiConstants.REQUEST_TIMEOUT;
                            request.UserAgent = user_agent;
                            request.KeepAlive = false;
                            if (ProxySettings.getProxy != null)
                            {
                                request.Proxy = ProxySettings.getProxy;
                            }
                            request.ContentType = "application/x-www-form-urlencoded";
                            StringBuilder post_data = new StringBuilder();
                            // Public commands are sent with guest credentials. Private ones use
                            // the saved account, except AUTHORIZE, which uses the credentials
                            // staged by rAuthorize because they are not saved until the server
                            // accepts them.
                            string authUsername = "guest";
                            string authPassword = "guest";
                            if (this.command.type == CommandType.PRIVATE)
                            {
                                if (this.command.id == ApiConstants.AUTHORIZE.id)
                                {
                                    authUsername = this.api.tempUsername;
                                    authPassword = this.api.tempPassword;
                                }
                                else
                                {
                                    authUsername = Settings.username;
                                    authPassword = Settings.password;
                                }
                            }
                            post_data.Append("username=").Append(Uri.EscapeDataString(authUsername));
                            // The password is Base64-encoded first and the result is URL-escaped,
                            // since Base64 output can contain '+', '/' and '=' which would
                            // otherwise change meaning in a form body.
                            post_data.Append("&password=").Append(Uri.EscapeDataString(Base64.encode(authPassword)));
                            post_data.Append("&command=").Append(this.command.name);
                            post_data.Append("&uid=").Append(this.api.deviceId);
                            post_data.Append("&lang=").Append(Settings.lang);
                            // Walks arguments two at a time, appending "&key=value" with only the
                            // value escaped. With args {"login","bob"} this adds "&login=bob". A
                            // lone trailing element has no partner and is skipped: with one
                            // argument the loop test 0 < 0 fails at once.
                            for (int i = 0; i < this.args.Length - 1; i += 2)
                            {
                                post_data.Append("&");
                                post_data.Append(this.args[i]).Append("=").Append(Uri.EscapeDataString(this.args[i + 1]));
                            }
                            // ContentLength must be set from the UTF-8 byte count, not the string
                            // length, before the request stream is opened.
                            byte[] data = Encoding.UTF8.GetBytes(post_data.ToString());
                            request.ContentLength = data.Length;
                            using (Stream stream = request.GetRequestStream())
                            {
                                stream.Write(data, 0, data.Length);
                            }
                            break;
                        case CommandMethod.PUT:
                            throw new NotSupportedException("Do not use HTTP PUT method");
                        case CommandMethod.DELETE:
                            throw new NotSupportedException("Do not use HTTP DELETE method");
                    }

                    // Logging uses a copy so the real arguments stay intact for a later resend.
                    // Any value whose key contains "pass" is masked, so both "pass" from rRegister
                    // and "newpass" from rChangePassword appear as "***".
                    string[] logArgs = (string[])this.args.Clone();
                    for (int i = 0; i < logArgs.Length - 1; i += 2)
                    {
                        if (logArgs[i] != null && logArgs[i].Contains("pass"))
                        {
                            logArgs[i + 1] = "***";
                        }
                    }
                    Log.logApiRequest(this.command.name, string.Join(",", logArgs));
                    string result;
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        // A session change while waiting means the user was signed out; the reply
                        // is discarded with no processing, no retry and no removal, since
                        // openNewSession already cleared the in-flight list.
                        if (this.session != this.api.session)
                        {
                            return;
                        }
                        using (Stream stream = response.GetResponseStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                            result = reader.ReadToEnd();
                        }
                    }
                    Log.logApiResponse(this.command.name, result);
                    // The name is cleared from the in-flight list before processing so that a
                    // handler, or a later caller, can issue the same command again. If process()
                    // then returns false, resend() continues with this runnable even though the
                    // name is no longer listed.
                    this.removeRequest();
                    bool success = this.api.process(this.command, result);
                    if (!success)
                    {
                        this.resend();
                    }
                }
                catch (Exception e)
                {
                    Log.logApiError(this.command.name, "Request failed", e);
                    this.resend();
                }
            }

            /// <summary>
            /// Chooses what happens after a failed attempt. Commands that can't be resent are
            /// failed at once through processFailure. Others sleep RESEND_DELAY on this thread and
            /// call run() again, so retries are recursive and the depth is bounded by
            /// MAX_RESEND_COUNT. Once the limit is reached, the command is parked in requestQueue.
            /// </summary>
            private void resend()
            {
                if (!this.command.isAbleToResend)
                {
                    this.removeRequest();
                    this.api.processFailure(this.command);
                    return;
                }
                // A stale session stops retrying. The command is neither failed nor queued,
                // because the new session starts clean.
                if (this.session != this.api.session)
                {
                    return;
                }
                if (this.resendCount < ApiConstants.MAX_RESEND_COUNT)
                {
                    Thread.Sleep(ApiConstants.RESEND_DELAY);
                    if (this.apiEndpoint != null)
                    {
                        // Only the managed endpoint that just failed loses rating; the increment
                        // below then ensures the loop ends after MAX_RESEND_COUNT retries.
                        ApiEndpointsManager.reduceRating(this.apiEndpoint);
                    }
                    this.resendCount++;
                    this.run();
                }
                else
                {
                    Log.logApiError(this.command.name, "Resend failed, attempts is over", null);

                    // Parking the command hands it to the timer in the constructor, which replays
                    // it as a fresh request with its own retry count. The in-flight entry is
                    // removed after queuing so the replay is not dropped as a duplicate.
                    lock (this.api.requestQueue)
                    {
                        api.requestQueue.Add(new Request(this.command, this.args));
                    }

                    this.removeRequest();
                }
            }

            /// <summary>
            /// Removes by command name, so it clears the single entry request() added; locking
            /// matches every other access to the list across sending threads.
            /// </summary>
            private void removeRequest()
            {
                lock (this.api.processingRequests)
                {
                    this.api.processingRequests.Remove(this.command.name);
                }
            }
        }

        /// <summary>
        /// Static and shared by all instances; it stays "unknown" if reading the installed UI
        /// culture throws.
        /// </summary>
        private static string localeCode = "unknown";

        /// <summary>
        /// Hardware-derived hash computed once in the constructor and sent as "uid" with every
        /// POST.
        /// </summary>
        private string deviceId;

        /// <summary>
        /// Names of commands currently being sent. It is used as a per-name lock, so two requests
        /// with the same command name can't run at once, even with different arguments.
        /// </summary>
        private List<string> processingRequests;

        /// <summary>
        /// Commands that used up their retries, waiting for the timer to resend them. Every access
        /// locks the list itself.
        /// </summary>
        private List<Request> requestQueue;

        /// <summary>
        /// Incremented by openNewSession; SendThreadRunable copies it at creation and compares
        /// later to discard work started under an older session.
        /// </summary>
        private int session;

        /// <summary>
        /// Staged credentials for AUTHORIZE, read by the sending thread and cleared by pAuthorize
        /// whether the login succeeds or fails.
        /// </summary>
        private string tempUsername;

        private string tempPassword;

        /// <summary>
        /// Reads the locale, computes the device id, creates the shared lists, starts the retry
        /// timer and subscribes to sign-out events. The WMI queries in getDeviceId run
        /// synchronously here.
        /// </summary>
        public Api()
        {
            try
            {
                CultureInfo currentCulture = CultureInfo.InstalledUICulture;
                Api.localeCode = currentCulture.TwoLetterISOLanguageName;
            }
            catch (Exception)
            {
            }
            // Process-wide setting: POST bodies are sent straight away instead of first waiting
            // for an HTTP 100 Continue reply.
            ServicePointManager.Expect100Continue = false;
            this.deviceId = getDeviceId();
            this.processingRequests = new List<string>();
            this.requestQueue = new List<Request>();

            // A DispatcherTimer raises Tick on the dispatcher of the thread that builds this
            // object, so replays are started from that thread. Each new request still gets its own
            // background thread.
            DispatcherTimer sendingTimer = new DispatcherTimer();
            sendingTimer.Interval = TimeSpan.FromMilliseconds(ApiConstants.RESEND_QUEUE_DELAY);
            sendingTimer.Tick += delegate
            {
                // While offline the queue is left untouched and tried again on the next tick.
                if (!NetworkState.IsNetworkAvailable)
                {
                    return;
                }
                // Holding the queue lock while calling request() is deadlock-free because
                // request() only locks processingRequests. A retrying thread that wants to add to
                // the queue waits until the replay finishes and the queue is cleared.
                lock (requestQueue)
                {
                    foreach (Request request in requestQueue)
                    {
                        this.request(request.command, request.args);
                    }

                    requestQueue.Clear();
                }
            };
            sendingTimer.Start();

            // The static event keeps this instance alive and reachable for the rest of the
            // process.
            AuthManager.Unauthorized += AuthManager_Unauthorized;
        }

        private void AuthManager_Unauthorized()
        {
            openNewSession();
        }

        /// <summary>
        /// Starts a new session. In-flight threads see the changed counter, drop their replies and
        /// stop retrying, and pending or queued commands are forgotten so none are sent with
        /// credentials that are no longer valid.
        /// </summary>
        private void openNewSession()
        {
            session++;

            lock (processingRequests)
            {
                processingRequests.Clear();
            }

            lock (requestQueue)
            {
                requestQueue.Clear();
            }
        }

        /// <summary>
        /// Builds a stable machine fingerprint from processor, BIOS and baseboard properties read
        /// through WMI. Properties are appended in a fixed order with no separators, and a null
        /// property adds nothing. The string is ASCII-encoded, so any non-ASCII character becomes
        /// '?', then hashed with SHA-256.
        /// </summary>
        private string getDeviceId()
        {
            StringBuilder identifier = new StringBuilder();
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
            foreach (ManagementObject o in searcher.Get())
            {
                identifier.Append(o["NumberOfCores"]);
                identifier.Append(o["ProcessorId"]);
                identifier.Append(o["Name"]);
                identifier.Append(o["SocketDesignation"]);
            }
            searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
            foreach (ManagementObject o in searcher.Get())
            {
                identifier.Append(o["Manufacturer"]);
                identifier.Append(o["Name"]);
                identifier.Append(o["Version"]);
            }
            searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject o in searcher.Get())
            {
                identifier.Append(o["Product"]);
            }
            byte[] identifierBytes = Encoding.ASCII.GetBytes(identifier.ToString());
            SHA256Managed crypt = new SHA256Managed();
            byte[] hash = crypt.ComputeHash(identifierBytes);
            // BitConverter gives "AB-01-..." pairs; removing dashes and lower-casing yields a
            // 64-character hex string such as "ab01...".
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Single entry point for every r-method. While offline the call is dropped silently and no
        /// failure callback runs. A command whose name is already in flight is also dropped, with
        /// its arguments discarded.
        /// </summary>
        private void request(Command _command, params string[] _args)
        {
            if (!NetworkState.IsNetworkAvailable)
            {
                return;
            }
            // Check and insert happen under one lock so two callers can't both pass the duplicate
            // test for the same name.
            lock (processingRequests)
            {
                if (processingRequests.Contains(_command.name))
                {
                    return;
                }
                processingRequests.Add(_command.name);
            }
            SendThreadRunable runnable = new SendThreadRunable(this, _command, _args);
            // Background threads don't keep the process alive on exit. The name carries the
            // command for debugging.
            Thread thread = new Thread(runnable.run)
            {
                IsBackground = true,
                Name = "Api.send." + _command.name
            };
            thread.Start();
        }

        /// <summary>
        /// Returns false only when a POST body isn't well-formed XML or has no &lt;api&gt; element,
        /// which asks the caller to retry. Every other outcome returns true, including processor
        /// exceptions and unknown commands, so a readable but unexpected reply is not resent. GET
        /// replies skip XML parsing and reach processors with a null document and status.
        /// </summary>
        private bool process(Command _command, string _response)
        {
            XmlDocument document = null;
            string status = null;
            if (_command.method == CommandMethod.POST)
            {
                try
                {
                    document = new XmlDocument();
                    document.LoadXml(_response);
                    // The status lives in the "code" attribute of the first <api> element; a
                    // missing element raises an exception here and is treated as a parse failure.
                    XmlElement parent = (XmlElement)document.GetElementsByTagName("api")[0];
                    status = parent.GetAttribute("code");
                }
                catch (Exception e)
                {
                    Log.logApiError(_command.name, "Failed to parse XML, content\n" + _response, e);
                    return false;
                }
            }
            // An unauthorized reply to any command except AUTHORIZE triggers a sign-out, which
            // leads to openNewSession. It returns true so no retry is made. AUTHORIZE is excluded
            // because a rejected login is reported through pAuthorize instead.
            if ((status == ApiConstants.STATUS_UNAUTHORIZED) && (_command.id != ApiConstants.AUTHORIZE.id))
            {
                Invoker.Invoke(new VoidHandler(App.getAuthManager.OnUnauthorized)); // force unauthorize
                return true;
            }
            try
            {
                // Dispatch is by command id. Most processors receive the parsed document and
                // status, while FORWADED_PORTS, DYNAMIC_IPS and SET_DYMANIC_IP get the raw body
                // because their replies are plain text.
                if (_command.id == ApiConstants.AUTHORIZE.id)
                {
                    pAuthorize(status);
                }
                else if (_command.id == ApiConstants.AUTHDATA.id)
                {
                    pAuthData(document);
                }
                else if (_command.id == ApiConstants.CAPTCHA.id)
                {
                    pCaptcha(document);
                }
                else if (_command.id == ApiConstants.CHECK_USERNAME.id)
                {
                    pCheckUsername(status);
                }
                else if (_command.id == ApiConstants.REGISTER.id)
                {
                    pRegister(status);
                }
                else if (_command.id == ApiConstants.CONNECTIONS.id)
                {
                    pConnections(document, status);
                }
                else if (_command.id == ApiConstants.IP.id)
                {
                    pIp(document, status);
                }
                else if (_command.id == ApiConstants.LIMITS.id)
                {
                    pLimits(document, status);
                }
                else if (_command.id == ApiConstants.PRESHARED_CONFIG.id)
                {
                    pPresharedConfig(document, status);
                }
                else if (_command.id == ApiConstants.CHAT_READ.id)
                {
                    pChatRead(document, status);
                }
                else if (_command.id == ApiConstants.CHAT_WRITE.id)
                {
                    pChatWrite(status);
                }
                else if (_command.id == ApiConstants.CHAT_STATE.id)
                {
                    pChatState(status);
                }
                else if (_command.id == ApiConstants.FAQ.id)
                {
                    pFaq(document, status);
                }
                else if (_command.id == ApiConstants.SEND_TICKET.id)
                {
                    pSendTicket(status);
                }
                else if (_command.id == ApiConstants.ACTIVATE_COUPON.id)
                {
                    pActivateCoupon(document, status);
                }
                else if (_command.id == ApiConstants.ADD_HOUR.id)
                {
                    pAddHour(status);
                }
                else if (_command.id == ApiConstants.PAY_METHODS.id)
                {
                    pPaymethods(document);
                }
                else if (_command.id == ApiConstants.SUBSCRIPTIONS.id)
                {
                    pSubscriptions(document);
                }
                else if (_command.id == ApiConstants.LINKED_ACCOUNTS.id)
                {
                    pLinkedAccounts(document);
                }
                else if (_command.id == ApiConstants.LINK_ACCOUNT.id)
                {
                    pLinkAccount(status);
                }
                else if (_command.id == ApiConstants.UNLINK_ACCOUNT.id)
                {
                    pUnlinkAccount(status);
                }
                else if (_command.id == ApiConstants.CHANGE_PASSWORD.id)
                {
                    pChangePassword(status);
                }
                else if (_command.id == ApiConstants.PORT_FORWARDINGS.id)
                {
                    pPortForwardings(document, status);
                }
                else if (_command.id == ApiConstants.EDIT_FORWARDING_PORT.id)
                {
                    pEditForwardingPort(status);
                }
                else if (_command.id == ApiConstants.ADD_FORWARDING_PORT.id)
                {
                    pAddForwardingPort(status);
                }
                else if (_command.id == ApiConstants.REMOVE_FORWARDING_PORT.id)
                {
                    pRemoveForwardingPort(status);
                }
                else if (_command.id == ApiConstants.CHECK_FOR_UPDATES.id)
                {
                    pCheckForUpdates(document, status);
                }
                else if (_command.id == ApiConstants.UPLOAD_LOG.id)
                {
                    pUploadLog(status);
                }
                else if (_command.id == ApiConstants.FORWADED_PORTS.id)
                {
                    pForwardedPorts(_response);
                }
                else if (_command.id == ApiConstants.DYNAMIC_IPS.id)
                {
                    pDynamicIps(_response);
                }
                else if (_command.id == ApiConstants.SET_DYMANIC_IP.id)
                {
                    pSetDynamicIp(_response);
                }
                else if (_command.id == ApiConstants.DISABLE_DNS_FILTER.id)
                {
                    pDisableDnsFilter();
                }
                else
                {
                    Log.logApiError(_command.name, "Failed to process response, processor not found", null);
                }
            }
            catch (Exception e)
            {
                Log.logApiError(_command.name, "Failed to process response, content\n" + _response, e);
            }
            return true;
        }

        /// <summary>
        /// Called only when a command that can't be resent fails. Only three commands have failure
        /// callbacks here; for any other command the caller hears nothing.
        /// </summary>
        private void processFailure(Command _command)
        {
            try
            {
                if (_command.id == ApiConstants.FORWADED_PORTS.id)
                {
                    pForwardedPortsFailure();
                }
                else if (_command.id == ApiConstants.DYNAMIC_IPS.id)
                {
                    pDynamicIpsFailure();
                }
                else if (_command.id == ApiConstants.SET_DYMANIC_IP.id)
                {
                    pSetDynamicIpFailure();
                }
            }
            catch (Exception e)
            {
                Log.logApiError(_command.name, "Failed to process failure", e);
            }
        }

        /// <summary>
        /// The credentials are staged in fields rather than passed as arguments, because the
        /// sending thread reads them when building the AUTHORIZE body.
        /// </summary>
        public void rAuthorize(string _username, string _password)
        {
            tempUsername = _username;
            tempPassword = _password;
            request(ApiConstants.AUTHORIZE);
        }

        /// <summary>
        /// On STATUS_OK the staged credentials become the saved account and are written to settings
        /// before the auth manager is told. Any other status, including null, counts as a failed
        /// login. Both paths clear the staged fields.
        /// </summary>
        private void pAuthorize(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Settings.username = tempUsername;
                Settings.password = tempPassword;
                Settings.save();
                tempUsername = "";
                tempPassword = "";
                Invoker.Invoke(new VoidHandler(App.getAuthManager.onAuthorize));
            }
            else
            {
                tempUsername = "";
                tempPassword = "";
                Invoker.Invoke(new VoidHandler(App.getAuthManager.onAuthorizeFailed));
            }
        }

        public void rAuthData(string _referalCode)
        {
            request(ApiConstants.AUTHDATA, "partner", _referalCode);
        }

        /// <summary>
        /// Reads the first &lt;registered&gt; element and decodes its Base64 password. If the
        /// element is missing, the resulting exception is caught here and reported as
        /// onAuthDataFailed, not left to process().
        /// </summary>
        private void pAuthData(XmlDocument _document)
        {
            try
            {
                XmlNodeList accounts = _document.GetElementsByTagName("registered");
                XmlElement account = (XmlElement)accounts[0];
                Invoker.Invoke(new AuthDataHandler(App.getAuthManager.onAuthData), account.GetAttribute("username"), Base64.decode(account.GetAttribute("password")), account.GetAttribute("paycode"));
            }
            catch (Exception e)
            {
                Log.logApiError("Api.pAuthdata", "Failed to parse response\n" + _document.OuterXml, e);
                Invoker.Invoke(new VoidHandler(App.getAuthManager.onAuthDataFailed));
            }
        }

        public void rCaptcha()
        {
            request(ApiConstants.CAPTCHA);
        }

        /// <summary>
        /// Passes the first &lt;img&gt; element's text content and its "session" attribute; the
        /// session value is needed later by rRegister.
        /// </summary>
        private void pCaptcha(XmlDocument _document)
        {
            try
            {
                XmlNodeList captches = _document.GetElementsByTagName("img");
                XmlElement captcha = (XmlElement)captches[0];
                string content = captcha.InnerText;
                Invoker.Invoke(new CaptchaHandler(App.getAuthManager.onCaptcha), content, captcha.GetAttribute("session"));
            }
            catch (Exception e)
            {
                Log.logApiError("Api.pCaptcha", "Failed to parse response\n" + _document.OuterXml, e);
                Invoker.Invoke(new VoidHandler(App.getAuthManager.onCaptchaFailed));
            }
        }

        public void rCheckIfUsernameAvailable(string _username)
        {
            request(ApiConstants.CHECK_USERNAME, "login", _username);
        }

        /// <summary>
        /// Only STATUS_OK, "USEREXISTS" and "WRONGUSERNAME" produce a callback; any other status
        /// leaves the auth manager without an answer.
        /// </summary>
        private void pCheckUsername(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getAuthManager.onUsernameAvailable));
            }
            else if (_status == "USEREXISTS")
            {
                Invoker.Invoke(new ErrorHandler(App.getAuthManager.onUsernameNotAvailable), AuthManager.ERROR_USERNAME_ALREADY_USED);
            }
            else if (_status == "WRONGUSERNAME")
            {
                Invoker.Invoke(new ErrorHandler(App.getAuthManager.onUsernameNotAvailable), AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
            }
        }

        public void rRegister(string _username, string _password, string _captchaCode, string _captchaSession)
        {
            // The password is Base64-encoded here and then URL-escaped in run(). Its key is
            // "pass", so it is masked in the request log.
            request(ApiConstants.REGISTER, "new_username", _username, "pass", Base64.encode(_password), "code", _captchaCode, "session", _captchaSession);
        }

        /// <summary>
        /// Maps server status codes to AuthManager error constants; "ERROREXIST" and "USEREXISTS"
        /// both mean the name is taken. An unlisted status gives no callback.
        /// </summary>
        private void pRegister(string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    Invoker.Invoke(new VoidHandler(App.getAuthManager.onRegister));
                    break;
                case "ERRORCODE":
                    Invoker.Invoke(new ErrorHandler(App.getAuthManager.onRegisterFailed), AuthManager.ERROR_CAPTCHA_CODE_INCORRECT);
                    break;
                case "ERRORSESSION":
                    Invoker.Invoke(new ErrorHandler(App.getAuthManager.onRegisterFailed), AuthManager.ERROR_CAPTCHA_SESSION_HAS_EXPIRED);
                    break;
                case "ERROREXIST":
                case "USEREXISTS":
                    Invoker.Invoke(new ErrorHandler(App.getAuthManager.onRegisterFailed), AuthManager.ERROR_USERNAME_ALREADY_USED);
                    break;
                case "WRONGUSERNAME":
                    Invoker.Invoke(new ErrorHandler(App.getAuthManager.onRegisterFailed), AuthManager.ERROR_USERNAME_IS_NOT_CORRECT);
                    break;
                case "NOT_SUPPORTED_MAIL":
                    Invoker.Invoke(new ErrorHandler(App.getAuthManager.onRegisterFailed), AuthManager.ERROR_USERNAME_EMAIL_NOT_SUPPORTED);
                    break;
            }
        }

        public void rConnections(bool _loadCert)
        {
            // The certificate bundle is requested only when _loadCert is true. Config is always
            // disabled and configVersion is fixed at "1".
            request(ApiConstants.CONNECTIONS, "pkcs12", _loadCert ? ApiConstants.ENABLE : ApiConstants.DISABLE, "config", ApiConstants.DISABLE, "configVersion", "1");
        }

        /// <summary>
        /// Builds the server list: each &lt;country&gt; with its &lt;server&gt; children becomes an
        /// available country, and each "unavailalbe" element is added as a country with only a
        /// code. The PKCS#12 bundle and the password are Base64-decoded when present; otherwise the
        /// certificate stays null and the strings stay empty.
        /// </summary>
        private void pConnections(XmlDocument _document, string _status)
        {
            byte[] cert = null;
            XmlNodeList nodes = _document.GetElementsByTagName("pkcs12");
            if (nodes.Count > 0 && nodes[0].InnerText.Length > 0)
            {
                cert = Convert.FromBase64String(nodes[0].InnerText);
            }
            List<Country> availableCountries = new List<Country>();
            foreach (XmlElement countryValue in _document.GetElementsByTagName("country"))
            {
                List<Server> countryServers = new List<Server>();
                foreach (XmlElement serverValue in countryValue.GetElementsByTagName("server"))
                {
                    // Attributes are passed as strings and parsed by Server. The "dpi" flag is
                    // true only for the exact text "1".
                    countryServers.Add(new Server(serverValue.GetAttribute("id"), serverValue.GetAttribute("name"), serverValue.GetAttribute("ip"), serverValue.GetAttribute("port"), serverValue.GetAttribute("priority"), serverValue.GetAttribute("load"), serverValue.GetAttribute("dpi") == "1"));
                }
                availableCountries.Add(new Country(countryValue.GetAttribute("code"), countryValue.GetAttribute("priority"), countryServers, countryValue.GetAttribute("p2p") == "1"));
            }
            foreach (XmlElement countryValue in _document.GetElementsByTagName("unavailalbe"))
            {
                availableCountries.Add(new Country(countryValue.GetAttribute("code")));
            }
            string authUsername = "";
            nodes = _document.GetElementsByTagName("username");
            if (nodes.Count > 0 && nodes[0].InnerText.Length > 0)
            {
                authUsername = nodes[0].InnerText;
            }
            string authPassword = "";
            nodes = _document.GetElementsByTagName("password");
            if (nodes.Count > 0 && nodes[0].InnerText.Length > 0)
            {
                authPassword = Base64.decode(nodes[0].InnerText);
            }
            Invoker.Invoke(new ConnectionsHandler(App.getConnectionManager.onConnections), cert, availableCountries, authUsername, authPassword);
        }

        public void rIp()
        {
            request(ApiConstants.IP);
        }

        /// <summary>
        /// Reports the first &lt;ip&gt; element's text plus its country and city attributes; "vpn"
        /// equal to "1" marks the address as coming from the service. Any status other than OK
        /// calls onIpFailed.
        /// </summary>
        private void pIp(XmlDocument _document, string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                XmlElement ipDetailsElement = (XmlElement)_document.GetElementsByTagName("ip")[0];
                Invoker.Invoke(new IpHandler(App.getConnectionManager.onIp), new IpDetails(ipDetailsElement.InnerText, ipDetailsElement.GetAttribute("country"), ipDetailsElement.GetAttribute("city"), ipDetailsElement.GetAttribute("vpn") == "1"));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getConnectionManager.onIpFailed));
            }
        }

        public void rLimits()
        {
            request(ApiConstants.LIMITS);
        }

        private void pLimits(XmlDocument _document, string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                XmlElement limits = (XmlElement)_document.GetElementsByTagName("limits")[0];
                // int.Parse throws on a missing or non-numeric attribute. That exception is caught
                // and logged in process(), and no callback runs.
                Invoker.Invoke(new LimitsHandler(App.getConnectionManager.onLimits), int.Parse(limits.GetAttribute("time")), int.Parse(limits.GetAttribute("hours")));
            }
        }

        public void rPresharedConfig(string _serverIdentifier)
        {
            // Sends the chosen server id and the current protocol name in lower case, e.g. "UDP"
            // becomes "udp".
            request(ApiConstants.PRESHARED_CONFIG, "id", _serverIdentifier, "proto", Settings.protocol.ToString().ToLower());
        }

        private void pPresharedConfig(XmlDocument _document, string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                XmlElement pskElement = (XmlElement)_document.GetElementsByTagName("key")[0];
                XmlElement ifconfigElement = (XmlElement)_document.GetElementsByTagName("ifconfig")[0];
                XmlElement remoteElement = (XmlElement)_document.GetElementsByTagName("remote")[0];
                XmlElement portElement = (XmlElement)_document.GetElementsByTagName("port")[0];
                // The pre-shared key is Base64-decoded; ifconfig, remote and port are passed as
                // raw text. Only the first element of each tag is used.
                Invoker.Invoke(new PresharedConfigHandler(App.getConnectionManager.onPresharedConfig), new PresharedConfig(Base64.decode(pskElement.InnerText), ifconfigElement.InnerText, remoteElement.InnerText, portElement.InnerText));
            }
        }

        public void rChatLoadMessages()
        {
            request(ApiConstants.CHAT_READ);
        }

        /// <summary>
        /// All &lt;msg&gt; elements are added first, then all &lt;runcmd&gt; elements, so chat
        /// messages always precede commands in the list whatever their order in the document.
        /// </summary>
        private void pChatRead(XmlDocument _document, string _status)
        {
            List<ChatItem> messagesAndCommands = new List<ChatItem>();
            foreach (XmlElement messageElement in _document.GetElementsByTagName("msg"))
            {
                messagesAndCommands.Add(new SupportMessage(messageElement.GetAttribute("nick"), Base64.decode(messageElement.InnerText)));
            }
            foreach (XmlElement commandElement in _document.GetElementsByTagName("runcmd"))
            {
                messagesAndCommands.Add(new SupportCommand(commandElement.InnerText));
            }
            Invoker.Invoke(new ChatItemsHandler(App.getHelpManager.onChatItemsReceived), messagesAndCommands);
        }

        public void rChatSendMessage(string _message)
        {
            // The message is Base64-encoded before the usual URL escaping in run().
            request(ApiConstants.CHAT_WRITE, "msg", Base64.encode(_message));
        }

        private void pChatWrite(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getHelpManager.onChatMessageSent));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getHelpManager.onChatMessageSendFailed));
            }
        }

        public void rUpdateSupportStatus()
        {
            request(ApiConstants.CHAT_STATE);
        }

        private void pChatState(string _status)
        {
            // Online status is simply whether the reply status equals STATUS_OK.
            Invoker.Invoke(new BoolHandler(App.getHelpManager.onSupportStatusUpdated), _status == ApiConstants.STATUS_OK);
        }

        public void rFaq(string _osName, string _programVersion)
        {
            request(ApiConstants.FAQ, "os", _osName, "version", _programVersion);
        }

        private void pFaq(XmlDocument _document, string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                List<FaqItem> faqs = new List<FaqItem>();
                XmlNodeList faqNodes = _document.GetElementsByTagName("pair");
                foreach (XmlElement faqElement in faqNodes)
                {
                    faqs.Add(new FaqItem(faqElement.GetElementsByTagName("question")[0].InnerText, faqElement.GetElementsByTagName("answer")[0].InnerText));
                }
                Invoker.Invoke(new FaqHandler(App.getHelpManager.onFaq), faqs);
            }
        }

        public void rSendTicket(string _email, string _message)
        {
            request(ApiConstants.SEND_TICKET, "email", _email, "message", _message);
        }

        /// <summary>
        /// "WRONG_EMAIL" has its own error; every other non-OK status, including null, maps to the
        /// generic send failure.
        /// </summary>
        private void pSendTicket(string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    Invoker.Invoke(new VoidHandler(App.getHelpManager.onTicketSent));
                    break;
                case "WRONG_EMAIL":
                    Invoker.Invoke(new ErrorHandler(App.getHelpManager.onTicketSendFailed), HelpManager.ERROR_EMAIL_IS_NOT_VALID);
                    break;
                default:
                    Invoker.Invoke(new ErrorHandler(App.getHelpManager.onTicketSendFailed), HelpManager.ERROR_FAILED_TO_SEND_TICKET);
                    break;
            }
        }

        public void rActivateCoupon(string _couponCode)
        {
            this.request(ApiConstants.ACTIVATE_COUPON, "coupon", _couponCode);
        }

        /// <summary>
        /// On success each &lt;added&gt; element becomes a Coupon from its mode and value. Three
        /// known refusal codes map to PaymentManager errors, and any other status gives no
        /// callback.
        /// </summary>
        private void pActivateCoupon(XmlDocument _document, string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    List<Coupon> coupons = new List<Coupon>();
                    XmlNodeList addedNodes = _document.GetElementsByTagName("added");
                    foreach (XmlElement addedNode in addedNodes)
                    {
                        coupons.Add(new Coupon(addedNode.GetAttribute("mode"), addedNode.GetAttribute("value")));
                    }
                    Invoker.Invoke(new CouponHandler(App.getPaymentManager.onCouponActivated), coupons);
                    break;
                case "WRONG_COUPON":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onCouponActivativationFailed), PaymentManager.ERROR_INCORRECT_COUPON_CODE);
                    break;
                case "ALREADY_ACTIVATED":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onCouponActivativationFailed), PaymentManager.ERROR_COUPON_ALREDY_ACTIVATED);
                    break;
                case "ACTIVATION_DENIED":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onCouponActivativationFailed), PaymentManager.ERROR_COUPON_ACTIVATION_DENIED);
                    break;
            }
        }

        public void rAddHour()
        {
            // The event id is a random non-negative int in lower-case hex, e.g. 255 becomes "ff".
            // A new Random is created per call.
            this.request(ApiConstants.ADD_HOUR, "eventid", new Random().Next().ToString("x"));
        }

        private void pAddHour(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getPaymentManager.onHourAdded));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getPaymentManager.onHourAddFailed));
            }
        }

        public void rPaymethods()
        {
            this.request(ApiConstants.PAY_METHODS);
        }

        /// <summary>
        /// Reads the first &lt;paycode&gt; text and looks for a &lt;currency&gt; whose code equals
        /// the current region's ISO currency symbol. The first match's rate is parsed with the
        /// invariant culture, so "1.5" means 1.5 in every locale. With no match the rate stays
        /// null.
        /// </summary>
        private void pPaymethods(XmlDocument _document)
        {
            XmlElement codeElement = (XmlElement)_document.GetElementsByTagName("paycode")[0];
            string code = codeElement.InnerText;
            double? sumConvertionRate = null;
            string regionCurrency = RegionInfo.CurrentRegion.ISOCurrencySymbol;
            foreach (XmlElement currencyConversionRateElement in _document.GetElementsByTagName("currency"))
            {
                string currency = currencyConversionRateElement.GetAttribute("code");
                if (regionCurrency == currency)
                {
                    sumConvertionRate = double.Parse(currencyConversionRateElement.GetAttribute("rate"), CultureInfo.InvariantCulture);
                    break;
                }
            }
            Invoker.Invoke(new PayMethodsHandler(App.getPaymentManager.onPaymethods), sumConvertionRate, code);
        }

        public void rSubscriptions()
        {
            this.request(ApiConstants.SUBSCRIPTIONS);
        }

        /// <summary>
        /// Adds all &lt;packet&gt; entries as PACKET subscriptions, then all &lt;long&gt; entries
        /// as SIMPLE ones, skipping the one whose value is exactly "1h".
        /// </summary>
        private void pSubscriptions(XmlDocument _document)
        {
            List<Subscription> subscriptions = new List<Subscription>();
            foreach (XmlElement packetElement in _document.GetElementsByTagName("packet"))
            {
                subscriptions.Add(new Subscription(packetElement.GetAttribute("hours"), packetElement.GetAttribute("price"), SubscriptionType.PACKET));
            }
            foreach (XmlElement longElement in _document.GetElementsByTagName("long"))
            {
                string value = longElement.GetAttribute("value");
                if (value == "1h")
                {
                    continue;
                }
                Subscription subscription = new Subscription(value, longElement.GetAttribute("price"), SubscriptionType.SIMPLE);
                subscriptions.Add(subscription);
            }
            Invoker.Invoke(new SubscriptionHandler(App.getPaymentManager.onSubscribtions), subscriptions);
        }

        public void rLinkedAccounts()
        {
            this.request(ApiConstants.LINKED_ACCOUNTS);
        }

        private void pLinkedAccounts(XmlDocument _document)
        {
            XmlNodeList usersNodeList = _document.GetElementsByTagName("users");
            // The "code" attribute of the first <users> element is passed alongside the list of
            // <user> entries, each built from its id and username.
            string usersCode = ((XmlElement)usersNodeList[0]).GetAttribute("code");
            List<LinkedAccount> linkedAccounts = new List<LinkedAccount>();
            foreach (XmlElement element in _document.GetElementsByTagName("user"))
            {
                linkedAccounts.Add(new LinkedAccount(element.GetAttribute("id"), element.GetAttribute("username")));
            }
            Invoker.Invoke(new LinkedAccountsHandler(App.getPaymentManager.onLinkedAccounts), usersCode, linkedAccounts);
        }

        public void rLinkAccount(string _parentAccountId)
        {
            this.request(ApiConstants.LINK_ACCOUNT, "code", _parentAccountId);
        }

        /// <summary>
        /// Only OK and the two listed refusal codes produce a callback; other statuses are ignored.
        /// </summary>
        private void pLinkAccount(string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    Invoker.Invoke(new VoidHandler(App.getPaymentManager.onAccountLinked));
                    break;
                case "NO_SUCH_CODE":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onAccountLinkFailed), PaymentManager.ERROR_INCORRECT_LINK_CODE);
                    break;
                case "WRONG_ACCOUNT":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onAccountLinkFailed), PaymentManager.ERROR_INCORRECT_LINK_ACCOUNT);
                    break;
            }
        }

        public void rUnlinkAccount(string _accountId)
        {
            this.request(ApiConstants.UNLINK_ACCOUNT, "id", _accountId);
        }

        private void pUnlinkAccount(string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    Invoker.Invoke(new VoidHandler(App.getPaymentManager.onAccountUnlinked));
                    break;
                case "NO_MASTER_DELETE":
                    Invoker.Invoke(new ErrorHandler(App.getPaymentManager.onAccountUnlinkFailed), PaymentManager.ERROR_CANNOT_UNLINK_MASTER_ACCOUNT);
                    break;
            }
        }

        public void rChangePassword(string _newPassword)
        {
            request(ApiConstants.CHANGE_PASSWORD, "newpass", Base64.encode(_newPassword));
        }

        /// <summary>
        /// A wrong old password has its own error; other non-OK statuses give no callback.
        /// </summary>
        private void pChangePassword(string _status)
        {
            switch (_status)
            {
                case ApiConstants.STATUS_OK:
                    Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPasswordChanged));
                    break;
                case "WRONG_OLD_PASSWORD":
                    Invoker.Invoke(new ErrorHandler(App.getSettingsManager.OnPasswordChangeFailed), SettingsManager.ERROR_OLD_PASSWORD_INCORRECT);
                    break;
            }
        }

        public void rPortForwardings()
        {
            request(ApiConstants.PORT_FORWARDINGS);
        }

        /// <summary>
        /// Every &lt;port&gt; element in the document becomes a forwarding from its "in" and "out"
        /// attributes; the status is not checked.
        /// </summary>
        private void pPortForwardings(XmlDocument _document, string _status)
        {
            List<PortForwarding> forwardings = new List<PortForwarding>();
            XmlNodeList ports = _document.GetElementsByTagName("port");
            foreach (XmlElement port in ports)
            {
                forwardings.Add(new PortForwarding(port.GetAttribute("in"), port.GetAttribute("out")));
            }
            Invoker.Invoke(new PortForwardingsHandler(App.getSettingsManager.OnPortForwardings), forwardings);
        }

        public void rAddForwardingPort(string _outPort)
        {
            request(ApiConstants.ADD_FORWARDING_PORT, "port", _outPort);
        }

        private void pAddForwardingPort(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingAdded));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingAddFailed));
            }
        }

        public void rEditForwardingPort(string _inPort, string _outPort)
        {
            request(ApiConstants.EDIT_FORWARDING_PORT, "in", _inPort, "out", _outPort);
        }

        private void pEditForwardingPort(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingEdit));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingEditFailed));
            }
        }

        public void rRemoveForwardingPort(string _inPort)
        {
            request(ApiConstants.REMOVE_FORWARDING_PORT, "port", _inPort);
        }

        private void pRemoveForwardingPort(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingRemoved));
            }
            else
            {
                Invoker.Invoke(new VoidHandler(App.getSettingsManager.OnPortForwardingRemoveFailed));
            }
        }

        public void rCheckForUpdates()
        {
            request(ApiConstants.CHECK_FOR_UPDATES, "platform", "win");
        }

        private void pCheckForUpdates(XmlDocument _document, string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                // Unlike the other processors, this calls the update manager directly on the
                // sending thread rather than through Invoker.
                App.getUpdateManager.OnCheckForUpdatesFinished(UpdatesDetails.fromXML(_document));
            }
        }

        public void rUploadLog(string _logContent)
        {
            request(ApiConstants.UPLOAD_LOG, "data", Base64.encode(_logContent));
        }

        /// <summary>
        /// The result is only logged or written to the console; no manager is notified.
        /// </summary>
        private void pUploadLog(string _status)
        {
            if (_status == ApiConstants.STATUS_OK)
            {
                Console.WriteLine(">Api.pUploadLog. Log uploaded");
            }
            else
            {
                Log.logApiError("pUploadLog", "Failed to upload log", null);
                Console.WriteLine(">Api.pUploadLog. Failed to upload log");
            }
        }

        public void rForwardedPorts()
        {
            request(ApiConstants.FORWADED_PORTS);
        }

        /// <summary>
        /// Parses a plain-text body of ';'-separated entries, each split on '@' and ':' into three
        /// fields. "a@b:c;d@e:f" gives two ports, and the empty piece after a trailing ';' is
        /// skipped. An entry with fewer than three fields throws and is reported as a failure.
        /// </summary>
        private void pForwardedPorts(string _response)
        {
            try
            {
                List<ForwardedPort> ports = new List<ForwardedPort>();
                string[] lines = _response.Split(';');
                foreach (string line in lines)
                {
                    if (line != "")
                    {
                        string[] words = line.Split('@', ':');
                        ports.Add(new ForwardedPort(words[0], words[1], words[2]));
                    }
                }
                Invoker.Invoke(new ForwardedPortsHandler(App.getConnectionManager.onForwardedPorts), ports);
            }
            catch (Exception e)
            {
                Log.logApiError("Api.pForwardedPorts", "Failed to parse response\n" + _response, e);
                pForwardedPortsFailure();
            }
        }

        private void pForwardedPortsFailure()
        {
            Invoker.Invoke(new VoidHandler(App.getConnectionManager.onForwardedPortsFailed));
        }

        public void rDynamicIps()
        {
            request(ApiConstants.DYNAMIC_IPS);
        }

        /// <summary>
        /// Parses newline-separated "x:y" lines into DynamicIp entries, skipping empty lines. A
        /// line without ':' throws an index error, which is logged and reported through the failure
        /// callback.
        /// </summary>
        private void pDynamicIps(string _response)
        {
            try
            {
                List<DynamicIp> ips = new List<DynamicIp>();
                string[] lines = _response.Split('\n');
                foreach (string line in lines)
                {
                    if (line != "")
                    {
                        string[] words = line.Split(':');
                        ips.Add(new DynamicIp(words[0], words[1]));
                    }
                }
                Invoker.Invoke(new DynamicIpsHandler(App.getConnectionManager.onDynamicIps), ips);
            }
            catch (Exception e)
            {
                Log.logApiError("Api.rDynamicIps", "Failed to parse response\n" + _response, e);
                pDynamicIpsFailure();
            }
        }

        private void pDynamicIpsFailure()
        {
            Invoker.Invoke(new VoidHandler(App.getConnectionManager.onDynamicIpsFailed));
        }

        public void rSetDynamicIp(string _dynamicIp)
        {
            // The address is passed as a single argument: for a GET it becomes the path segment,
            // while the POST loop in run() needs key/value pairs.
            request(ApiConstants.SET_DYMANIC_IP, _dynamicIp);
        }

        private void pSetDynamicIp(string _response)
        {
            // Success is decided by comparing the whole raw body to STATUS_OK, since this reply is
            // not XML.
            if (_response == ApiConstants.STATUS_OK)
            {
                Invoker.Invoke(new VoidHandler(App.getConnectionManager.onSetDynamicIp));
            }
            else
            {
                pSetDynamicIpFailure();
            }
        }

        private void pSetDynamicIpFailure()
        {
            Invoker.Invoke(new VoidHandler(App.getConnectionManager.onSetDynamicIpFailed));
        }

        public void rDisableDnsFilter()
        {
            request(ApiConstants.DISABLE_DNS_FILTER);
        }

        private void pDisableDnsFilter()
        {
            // Only writes to the console; no manager is notified.
            Console.WriteLine(">Api.pDisableDnsFilter, DNS filter disabled");
        }
    }
}
