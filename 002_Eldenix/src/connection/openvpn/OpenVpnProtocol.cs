/*
 * Runs the openvpn executable as a child process to bring a tunnel up and down, reporting to an
 * IProtocolEvents listener. Construction kills processes named in leftover pid files and makes
 * sure an openvpn path is configured. connect writes a config file, starts the process with
 * redirected output and opens a ManagementInterface. Management state changes become connection
 * states and progress percentages, while output lines are scanned for the tunnel interface id, TAP
 * errors and TLS failures. disconnect and the Exited event clean up afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using Eldenix.connection.models;
using Eldenix.connection.utils;
using Eldenix.log;
using Eldenix.settings;
using Eldenix.utils;
using Microsoft.Win32;

namespace Eldenix.connection.openvpn
{
    public class OpenVpnProtocol : BaseProtocol
    {
        /// <summary>
        /// Null until connect runs; disconnect dereferences it inside its try block, so calling
        /// disconnect earlier falls into the catch branch.
        /// </summary>
        private Process openvpnProcess = null;
        private ManagementInterface managementInterface = null;

        /// <summary>
        /// Counts TAP install attempts for the lifetime of this object and is not reset, so at most
        /// two installs are started.
        /// </summary>
        private int tapInstallTryesCount = 0;

        private IProtocolEvents protocolEventsListener;

        public OpenVpnProtocol(IProtocolEvents _protocolEventsListener)
        {
            this.protocolEventsListener = _protocolEventsListener;

            ManagementInterface.OpenVpnConnectionStateChanged += ManagementInterface_OpenVpnConnectionStateChanged;

            killOldConnections();
            checkIfOpenVpnInstalled();
        }


        /// <summary>
        /// Each *.pid file in the temp directory holds a process id. Unreadable ids and processes
        /// that are already gone are ignored, and the file is deleted either way so it is not tried
        /// again on the next start.
        /// </summary>
        private void killOldConnections()
        {
            DirectoryInfo dir = new DirectoryInfo(Paths.TEMP_DIR);
            if (dir.Exists)
            {
                FileInfo[] pidFiles = dir.GetFiles("*.pid");
                foreach (FileInfo pidFile in pidFiles)
                {
                    try
                    {
                        int pid = int.Parse(File.ReadAllText(pidFile.FullName));
                        Process.GetProcessById(pid).Kill();
                    }
                    catch (Exception) { }

                    Paths.deleteFileIgnoringErrors(pidFile.FullName);
                }
            }
        }

        private void checkIfOpenVpnInstalled()
        {
            // When the saved path is missing, the default path is tried. Only a path picked in the
            // dialog is saved; declining or cancelling leaves the unsaved default in place.
            if (!File.Exists(Settings.openvpn))
            {
                Settings.openvpn = Paths.OPENVPN_DEFAULT;
                if (!File.Exists(Settings.openvpn) && MessageBox.Show("Can't find openvpn.exe. Would you like to specify openvpn path?", "Error", MessageBoxButton.YesNo, MessageBoxImage.Error) == MessageBoxResult.Yes)
                {
                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.FileName = "openvpn.exe";
                    openFileDialog.DefaultExt = ".exe";
                    openFileDialog.Filter = "Executable Files (*.exe)|*.exe";

                    if (openFileDialog.ShowDialog() == true)
                    {
                        Settings.openvpn = openFileDialog.FileName;
                        Settings.save();
                    }
                }
            }
        }

        public void connect(Server _server)
        {
            this.connect(_server.ip, _server.port, false);
        }

        public void connect(PresharedConfig _presharedConfig)
        {
            this.connect(_presharedConfig.remote, _presharedConfig.port, true);
        }

        /// <summary>
        /// The config is rewritten to the same conf.ovpn on each call. File names inside it, such
        /// as the certificate, secret.key and auth, are relative and are resolved against WORK_DIR,
        /// which is set as the working directory.
        /// </summary>
        private void connect(string _ip, string _port, bool _useAntiDPI)
        {
            string config = getOpenVpnConfig(_ip, _port, _useAntiDPI);
            string configFile = Path.Combine(Paths.WORK_DIR, "conf.ovpn");
            File.WriteAllText(configFile, config);

            // EnableRaisingEvents is required for Exited to fire, and UseShellExecute must be
            // false for standard output to be redirected.
            this.openvpnProcess = new Process { EnableRaisingEvents = true };
            this.openvpnProcess.StartInfo = new ProcessStartInfo()
            {
                Arguments = String.Format("--config \"{0}\"", configFile),
                CreateNoWindow = true,
                FileName = Settings.openvpn,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = Paths.WORK_DIR
            };
            this.openvpnProcess.OutputDataReceived += openvpnProcess_OutputDataReceived;
            this.openvpnProcess.Exited += openvpnProcess_Exited;

            // The ManagementInterface is created only after a successful start, and the config's
            // management-hold makes openvpn wait for a management client before it connects.
            // BeginOutputReadLine starts the asynchronous reads that raise OutputDataReceived.
            if (this.openvpnProcess.Start())
            {
                managementInterface = new ManagementInterface();
                this.openvpnProcess.BeginOutputReadLine();
            }
        }
        #region Config
        private string getOpenVpnConfig(string _ip, string _port, bool _useAntiDPI)
        {
            PresharedConfig presharedConfig = App.getConnectionManager.getPresharedConfig;

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("management-hold");
            sb.AppendLine(String.Format("management {0} {1}", ManagementInterface.HOST, ManagementInterface.PORT));
            sb.AppendLine("writepid temp/openvpn.pid");
            sb.AppendLine("dev tun");
            sb.AppendLine("comp-lzo no");
            sb.AppendLine("no-replay");
            sb.AppendLine("cipher AES-256-CBC");

            sb.AppendLine("route-delay 2");
            sb.AppendLine("route-metric 2");
            sb.AppendLine("route-method exe");
            sb.AppendLine("redirect-gateway def1");

            sb.AppendLine("verb 3");

            // Proxy settings apply only to TCP. When both a username and a password are set, they
            // are written to a file named auth in WORK_DIR, and the http-proxy line refers to that
            // file by its relative name.
            if (Settings.protocol == Protocols.TCP)
            {
                sb.AppendLine("proto tcp-client");
                sb.AppendLine("connect-retry-max 1");
                if (ProxySettings.getProxy != null)
                {
                    if (!String.IsNullOrEmpty(Settings.proxyUsername) && !String.IsNullOrEmpty(Settings.proxyPassword))
                    {
                        File.WriteAllLines(Path.Combine(Paths.WORK_DIR, "auth"), new string[] { Settings.proxyUsername, Settings.proxyPassword });
                        sb.AppendLine(String.Format("http-proxy {0} {1} {2}", ProxySettings.getProxy.Address.Host, ProxySettings.getProxy.Address.Port, "auth"));
                    }
                    else
                    {
                        sb.AppendLine(String.Format("http-proxy {0} {1}", ProxySettings.getProxy.Address.Host, ProxySettings.getProxy.Address.Port));
                    }
                }
            }
            else
            {
                sb.AppendLine("proto udp");
            }

            // Only an empty string falls back to 443; a null port is not replaced.
            if (_port == String.Empty)
            {
                _port = "443";
            }
            sb.AppendLine(String.Format("remote {0} {1}", _ip, _port));

            // Anti-DPI uses a static key and a fixed ifconfig instead of TLS. It applies when
            // either the saved setting or the caller's flag is set, and connect(PresharedConfig)
            // always sets the flag.
            if (Settings.useAntiDPI || _useAntiDPI)
            {
                sb.AppendLine("secret secret.key");
                sb.AppendLine("ifconfig " + presharedConfig.ifconfig);
                if (!Settings.disableDnsFilter)
                {
                    sb.AppendLine("dhcp-option DNS 172.16.255.1");
                }
            }
            else
            {
                // Only the file name is written, so openvpn looks for the certificate in its
                // working directory, which is where getCertificatePath places it.
                sb.AppendLine("pkcs12 " + Path.GetFileName(this.getCertificatePath()));
                sb.AppendLine("ns-cert-type server");
                sb.AppendLine("tls-client");
                sb.AppendLine("tls-timeout 20");

                sb.AppendLine("topology subnet");
                sb.AppendLine("pull");

                sb.AppendLine("persist-tun");
                sb.AppendLine("persist-key");
                sb.AppendLine("nobind");
                sb.AppendLine("keepalive 40 160");
                sb.AppendLine("hand-window 120");
            }

            return sb.ToString();
        }
        #endregion


        /// <summary>
        /// The management interface is asked to stop openvpn first, and then the process is killed.
        /// If Kill throws, for example because the process has already exited or was never created,
        /// DISCONNECTED is reported here directly and the id in the openvpn pid file is killed as a
        /// fallback. Otherwise the listener learns of the shutdown through Exited.
        /// </summary>
        public void disconnect()
        {
            if (managementInterface != null) managementInterface.killOpenvpn();
            try
            {
                // Unhooked before Kill so that lines produced while shutting down are no longer
                // parsed.
                this.openvpnProcess.OutputDataReceived -= openvpnProcess_OutputDataReceived;
                this.openvpnProcess.Kill();
            }
            catch (Exception)
            {
                this.protocolEventsListener.onConnectionStateChanged(ConnectionState.DISCONNECTED);
                try
                {
                    int pid = Convert.ToInt32(File.ReadAllText(Paths.OPENVPN_PID));
                    Process.GetProcessById(pid).Kill();
                }
                catch { }
            }
        }

        #region Certificate
        /// <summary>
        /// Requires a known username: with none, getCertificatePath yields null and the write
        /// throws.
        /// </summary>
        public void onCertificate(byte[] _certificate)
        {
            File.WriteAllBytes(getCertificatePath(), _certificate);
        }

        /// <summary>
        /// The connection manager's username is preferred over the saved one. The file name is the
        /// SHA-256 of the UTF-8 username as 64 lowercase hex digits: BitConverter gives 32
        /// dash-separated pairs, then the dashes are removed and the letters lowered.
        /// </summary>
        private string getCertificatePath()
        {
            if (App.getConnectionManager.getUsername != null)
            {
                return Path.Combine(Paths.WORK_DIR, this.getUsernameHash(App.getConnectionManager.getUsername) + ".p12");
            }
            else if (Settings.username != null)
            {
                return Path.Combine(Paths.WORK_DIR, this.getUsernameHash(Settings.username) + ".p12");
            }
            return null;
        }

        private string getUsernameHash(string _username)
        {
            byte[] tmpHash = SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(_username));
            return BitConverter.ToString(tmpHash).Replace("-", "").ToLower();
        }

        /// <summary>
        /// Returns true only for a non-empty file last written fewer than 7 whole days ago: 6 days
        /// 23 hours gives Days 6 and passes, while 7 days 1 hour gives 7 and fails. With no
        /// username the path is null and File.Exists returns false.
        /// </summary>
        public bool isCertificateExistsAndNotOutdated()
        {
            if (!File.Exists(this.getCertificatePath()))
            {
                return false;
            }
            FileInfo fileInfo = new FileInfo(this.getCertificatePath());

            bool fileIsNotEmpty = fileInfo.Length > 0;
            bool fileIsNotOutDated = (DateTime.Now - fileInfo.LastWriteTime).Days < 7;

            if (fileIsNotEmpty)
            {
                return fileIsNotOutDated;
            }
            else
            {
                return false;
            }
        }
        #endregion

        #region Events
        /// <summary>
        /// Exited is raised on a thread-pool thread, so the listener callback goes through
        /// Invoker.Invoke, after the management interface and the pid file have been cleaned up.
        /// </summary>
        private void openvpnProcess_Exited(object sender, EventArgs e)
        {
            if (managementInterface != null) managementInterface.destroy();

            Paths.deleteFileIgnoringErrors(Paths.OPENVPN_PID);

            Invoker.Invoke(new VoidHandler(this.protocolEventsListener.onConnectionShutdowned));
        }

        private void openvpnProcess_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Asynchronous output events arrive on a background thread; a null line marks the end
            // of the stream.
            if (String.IsNullOrEmpty(e.Data)) return;

            // Получаем идентификатор сетевого интерфейса и отправляем его менеджеру статистики
            if (e.Data.Contains("Successful ARP Flush on interface"))
            {
                // The id is the text from the first '{' through the first '}', braces included:
                // with '{' at index 40 and '}' at 45, the length is 45 + 1 - 40 = 6.
                int startIndex = e.Data.IndexOf('{');
                int lastIndex = e.Data.IndexOf('}');
                int length = lastIndex + 1 - startIndex;

                string networkInterfaceId = e.Data.Substring(startIndex, length); 

                Invoker.Invoke(new StringHandler(App.getConnectionStatisticManager.onGotNetworkInterfaceId), networkInterfaceId);
            }

            // Не удалось открыть тап адаптер, пробуем установить новый.
            if (e.Data.Contains("All TAP-Windows adapters on this system are currently in use") || e.Data.Contains("There are no TAP-Windows adapters on this system"))
            {
                this.onFailedToOpenTap();
            }

            // Пробуем переключиться на использование AntiDPI, если TLS принудительно
            if (e.Data.Contains("TLS key negotiation failed to occur within"))
            {
                Log.logConnectionWarning("OpenVpnProtocol", "TLS key negotiation failed to occur within, enabling Anti-DPI mode");
                this.onTlsKeyNegotiationFailed();
            }

            Log.logConnectionInfo("OpenVpn", e.Data);
        }

        private void onFailedToOpenTap()
        {
            // Sleeps on the output-reading thread for a second before acting. The post-increment
            // compares the old value: counts 0 and 1 start an install, and the third failure sees
            // 2 and only shows an error.
            System.Threading.Thread.Sleep(1000);
            if (tapInstallTryesCount++ >= 2)
            {
                App.getTaskbar.showNotify(NotifyType.ERROR, "Failed to install TAP adapter. Please contact to our support", null, true);
                return;
            }
            App.getTaskbar.showNotify(NotifyType.WARNING, "TAP adapter not found. Trying to install new one", null, true);
            TapManager.install(new BoolHandler(this.tapInstallingFinished));
            Log.logConnectionWarning("OpenVpnProtocol.onFailedToOpenTap", "Failed to open TAP adapter, trying to install new one");
        }

        void tapInstallingFinished(bool _isTapInstalled)
        {
            if (_isTapInstalled)
            {
                App.getTaskbar.showNotify(NotifyType.INFO, "TAP adapter installed successfully, reconnecting", null, true);
                App.getConnectionManager.connect();
            }
            else
            {
                App.getTaskbar.showNotify(NotifyType.ERROR, "Failed to install TAP adapter. Please contact to our support", null, true);
                Log.logConnectionError("OpenVpnProtocol.tapInstallingFinished", "Failed to install TAP adapter");
            }
        }

        public void onTlsKeyNegotiationFailed()
        {
            // Saved, so every later config built by getOpenVpnConfig includes the static-key mode,
            // not just this reconnect.
            Settings.useAntiDPI = true;
            Settings.save();
            Invoker.Invoke(new VoidHandler(App.getConnectionManager.reconnect));
        }
        #endregion


        /// <summary>
        /// WAIT, AUTH, GET_CONFIG, ASSIGN_IP and ADD_ROUTES map to progress 20, 40, 70, 90 and 100.
        /// CONNECTED reports the state and then resets progress to 0, and other states are ignored.
        /// </summary>
        private void ManagementInterface_OpenVpnConnectionStateChanged(OpenVpnConnectionStates _openvpnState)
        {
            switch (_openvpnState)
            {
                case OpenVpnConnectionStates.CONNECTING:
                    this.protocolEventsListener.onConnectionStateChanged(ConnectionState.CONNECTING);
                    break;
                case OpenVpnConnectionStates.WAIT:
                    this.protocolEventsListener.onConnectingProgressChanged(20);
                    break;
                case OpenVpnConnectionStates.AUTH:
                    this.protocolEventsListener.onConnectingProgressChanged(40);
                    break;
                case OpenVpnConnectionStates.GET_CONFIG:
                    this.protocolEventsListener.onConnectingProgressChanged(70);
                    break;
                case OpenVpnConnectionStates.ASSIGN_IP:
                    this.protocolEventsListener.onConnectingProgressChanged(90);
                    break;
                case OpenVpnConnectionStates.ADD_ROUTES:
                    this.protocolEventsListener.onConnectingProgressChanged(100);
                    break;
                case OpenVpnConnectionStates.CONNECTED:
                    this.protocolEventsListener.onConnectionStateChanged(ConnectionState.CONNECTED);
                    this.protocolEventsListener.onConnectingProgressChanged(0);
                    break;
            }
        }
    }
}
