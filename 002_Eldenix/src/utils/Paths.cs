/*
 * The folders and files the client reads and writes: the work folder in the user's application data,
 * its temp and update folders, and the OpenVPN files beside the program. The folders are created on
 * first use. The file helpers swallow errors; a failed read returns null.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Eldenix.utils
{
    public static class Paths
    {
        public static readonly string INSTALL_DIR = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string WORK_DIR = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), App.NAME);
        public static readonly string TEMP_DIR = Path.Combine(WORK_DIR, "temp");
        public static readonly string UPDATE_DIR = Path.Combine(WORK_DIR, "updates");

        public static readonly string OPENVPN_PID = Path.Combine(TEMP_DIR, "openvpn.pid");
        public static readonly string PRESHARED_KEY = Path.Combine(WORK_DIR, "secret.key");
        public static readonly string LOG_FILE = Path.Combine(WORK_DIR, "log.txt");
        public static readonly string PREFERENCES = Path.Combine(WORK_DIR, "pref.cdat");
        public static readonly string API_ENDPOINTS = Path.Combine(WORK_DIR, "endpoints.cdat");

        public static readonly string OPENVPN_DEFAULT = Path.Combine(INSTALL_DIR, "OpenVPN", "openvpn.exe");
        public static readonly string TAP_INSTALLER = Path.Combine(INSTALL_DIR, "OpenVPN", "driver", "tapinstall.exe");
        public static readonly string TAP_DRIVER = Path.Combine(INSTALL_DIR, "OpenVPN", "driver", "OemWin2k.inf");

        static Paths()
        {
            Directory.CreateDirectory(TEMP_DIR);
            Directory.CreateDirectory(UPDATE_DIR);
        }

        public static byte[] readAllBytesIgnoringErrors(string _path)
        {
            try
            {
                return File.ReadAllBytes(_path);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void writeAllBytesIgnoringErrors(string _path, byte[] _bytes)
        {
            try
            {
                File.WriteAllBytes(_path, _bytes);
            }
            catch (Exception) { }
        }

        public static void deleteFileIgnoringErrors(string _path)
        {
            try
            {
                File.Delete(_path);
            }
            catch (Exception) { }
        }

        public static void openPathIgnoringErrors(string _path)
        {
            try
            {
                Process.Start(_path);
            }
            catch (Exception) { }
        }
    }
}
