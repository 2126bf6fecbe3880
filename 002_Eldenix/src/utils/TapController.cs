/*
 * Installs or removes the TAP network adapter by running tapinstall from the OpenVPN driver folder
 * under the install directory. Each call starts one hidden process and reports success through the
 * matching static event once it exits.
 */
using System.Diagnostics;
using System.IO;

namespace Eldenix.Utils
{
    public static class TapController
    {
        static readonly string DRIVER_DIR = Path.Combine(Eldenix.utils.Paths.INSTALL_DIR, @"OpenVPN\driver");
        static readonly string DRIVER = Path.Combine(DRIVER_DIR, "OemWin2k.inf");
        static readonly string TAPINSTALL = Path.Combine(DRIVER_DIR, "tapinstall.exe");

        public static event SimpleBoolHandler TapAdapterInstalled;
        public static event SimpleBoolHandler TapAdapterRemoved;

        /// <summary>
        /// When tapinstall is missing the method returns without starting anything, and the
        /// callback is never raised.
        /// </summary>
        private static void startTapinstall(string _arg, SimpleBoolHandler _completeCallback)
        {
            if (File.Exists(TAPINSTALL) == false) return;

            ProcessStartInfo info = new ProcessStartInfo(TAPINSTALL)
            {
                Arguments = _arg,
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = false,
            };

            Process tapinstallProc = new Process();
            tapinstallProc.StartInfo = info;
            // EnableRaisingEvents must be set before Start, or Exited is not raised and the
            // callback never fires.
            tapinstallProc.EnableRaisingEvents = true;
            tapinstallProc.Exited += (_, __) =>
            {
                // Success means exit code 0; the code is read before Dispose, because reading it
                // afterwards fails.
                int exitCode = 1;
                if (tapinstallProc != null)
                {
                    exitCode = tapinstallProc.ExitCode;
                    tapinstallProc.Dispose();
                }

                Invoker.Invoke(_completeCallback, exitCode == 0);
            };
            tapinstallProc.Start();
        }

        public static void remove()
        {
            startTapinstall("remove tap0901", TapAdapterRemoved);
        }

        public static void install()
        {
            startTapinstall("install \"" + DRIVER + "\" tap0901", TapAdapterInstalled);
        }

    }
}
