using Eldenix.connection.models;
using Eldenix.connection.utils;
using Eldenix.log;
using Eldenix.main;
using Eldenix.settings.views;
using Eldenix.utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Eldenix.help.utils
{
	public static class CommandProcessor
	{
		private const string RELOAD_CONNECTIONS_WITH_CERT = "clear";

		private const string RELOAD_CONNECTIONS = "connections_reload";

		private const string GET_ERRORS_LOG = "getexceptions";

		private const string GET_CONNECTION_LOG = "log";

		private const string GET_CONNECTION_STATE = "constate";

		private const string GET_IP = "getip";

		private const string RUN_IPCONFIG = "ipconfig";

		private const string RUN_ROUTE = "route";

		private const string SHOW_MAIN_WINDOW = "showmain";

		private const string SHOW_SETTINGS_WINDOW = "showsettings";

		private const string INSTALL_TAP = "tapinstall";

		private const string REMOVE_TAP = "tapremove";

		public static readonly List<string> ASK_BEFORE_PROCESS;

		static CommandProcessor()
		{
			List<string> strs = new List<string>();
			strs.Add("connections_reload");
			strs.Add("showmain");
			strs.Add("showsettings");
			strs.Add("tapinstall");
			strs.Add("tapremove");
			CommandProcessor.ASK_BEFORE_PROCESS = strs;
		}

		public static string process(string _command)
		{
			string str;
			if (string.Equals(_command, "clear"))
			{
				str = CommandProcessor.processReloadConnectionsWithCert();
			}
			else if (string.Equals(_command, "connections_reload"))
			{
				str = CommandProcessor.processReloadConnections();
			}
			else if (string.Equals(_command, "getexceptions"))
			{
				str = CommandProcessor.processGetErrorsLog();
			}
			else if (string.Equals(_command, "log"))
			{
				str = CommandProcessor.processGetLog();
			}
			else if (string.Equals(_command, "constate"))
			{
				str = CommandProcessor.processGetConnectionState();
			}
			else if (string.Equals(_command, "getip"))
			{
				str = CommandProcessor.processGetIp();
			}
			else if (string.Equals(_command, "ipconfig"))
			{
				str = CommandProcessor.processRunIpconfig();
			}
			else if (string.Equals(_command, "route"))
			{
				str = CommandProcessor.processRunRoute();
			}
			else if (string.Equals(_command, "showmain"))
			{
				str = CommandProcessor.processShowMainWindow();
			}
			else if (string.Equals(_command, "showsettings"))
			{
				str = CommandProcessor.processShowSettingsWindow();
			}
			else if (string.Equals(_command, "tapinstall"))
			{
				str = CommandProcessor.processInstallTap();
			}
			else if (string.Equals(_command, "tapremove"))
			{
				str = CommandProcessor.processRemoveTap();
			}
			else
			{
				str = string.Format("Command \"{0}\" not defined", _command);
			}
			return string.Format("{0} {1}", DateTime.Now, str);
		}

		private static string processConsoleCommand(string _command)
		{
			string str;
			try
			{
				ProcessStartInfo processStartInfo = new ProcessStartInfo("cmd")
				{
					StandardOutputEncoding = Encoding.GetEncoding(65001),
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					UseShellExecute = false,
					CreateNoWindow = true
				};
				using (Process process = Process.Start(processStartInfo))
				{
					using (StreamWriter standardInput = process.StandardInput)
					{
						standardInput.WriteLine(string.Concat("chcp 65001 && ", _command, " && exit"));
						standardInput.Flush();
					}
					str = process.StandardOutput.ReadToEnd();
				}
			}
			catch (Exception exception)
			{
				str = exception.ToString();
			}
			return str;
		}

		private static string processGetConnectionState()
		{
			return string.Concat("Command \"constate\" processed\n", App.getConnectionManager.getConnectionState);
		}

		private static string processGetErrorsLog()
		{
			string str;
			try
			{
				Log.flushErrorLog();
				str = string.Concat("Command \"getexceptions\" processed\n", File.ReadAllText(Paths.LOG_FILE));
			}
			catch (Exception exception)
			{
				str = string.Concat("Command \"getexceptions\" failed, Can't read log file\n", exception);
			}
			return str;
		}

		private static string processGetIp()
		{
			string str;
			IpDetails ipDetails = App.getConnectionManager.getIpDetails;
			str = (ipDetails != null ? string.Concat("Command \"getip\" processed\n", ipDetails.ip) : "Command \"getip\" processed\nIp is updating or not loaded yet");
			return str;
		}

		private static string processGetLog()
		{
			return string.Concat("Command \"log\" processed\n", Log.getConnectionLog);
		}

		private static string processInstallTap()
		{
			TapManager.install(null);
			return "Command \"tapinstall\" processed";
		}

		private static string processReloadConnections()
		{
			App.getConnectionManager.updateConnections();
			return "Command \"connections_reload\" processed";
		}

		private static string processReloadConnectionsWithCert()
		{
			string str;
			try
			{
				List<FileInfo> fileInfos = new List<FileInfo>();
				DirectoryInfo directoryInfo = new DirectoryInfo(Paths.WORK_DIR);
				fileInfos.AddRange(directoryInfo.GetFiles("*.ovpn"));
				fileInfos.AddRange(directoryInfo.GetFiles("*.p12"));
				fileInfos.AddRange(directoryInfo.GetFiles("*.key"));
				foreach (FileInfo fileInfo in fileInfos)
				{
					try
					{
						File.Delete(fileInfo.FullName);
					}
					catch (Exception)
					{
					}
				}
				App.getConnectionManager.updateConnections();
				str = "Command \"clear\" processed";
			}
			catch (Exception)
			{
				str = "Command \"clear\" failed";
			}
			return str;
		}

		private static string processRemoveTap()
		{
			TapManager.remove(null);
			return "Command \"tapremove\" processed";
		}

		private static string processRunIpconfig()
		{
			return string.Concat("Command \"ipconfig\" processed\n", CommandProcessor.processConsoleCommand("ipconfig /all"));
		}

		private static string processRunRoute()
		{
			return string.Concat("Command \"route\" processed\n", CommandProcessor.processConsoleCommand("route print"));
		}

		private static string processShowMainWindow()
		{
			MainWindow.openSingleInstance();
			return "Command \"showmain\" processed";
		}

		private static string processShowSettingsWindow()
		{
			SettingsWindow.openSingleInstance();
			return "Command \"showsettings\" processed";
		}
	}
}
