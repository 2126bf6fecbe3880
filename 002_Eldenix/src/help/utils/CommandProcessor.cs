/*
 * Turns one text command word into an action and a text report. process compares the word exactly
 * against the private constants and calls the matching private handler. A handler reads connection
 * state, the IP or a log; runs ipconfig or route through a hidden cmd shell; deletes connection
 * files and reloads connections; opens a window; or installs or removes TAP. Each handler returns
 * a report, and process adds the current local time in front of it. ASK_BEFORE_PROCESS publishes
 * five of the command words to other code.
 */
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

		/// <summary>
		/// Holds connections_reload, showmain, showsettings, tapinstall and tapremove, filled once
		/// by the static constructor. It is a public mutable list, so any caller can change which
		/// words it contains.
		/// </summary>
		public static readonly List<string> ASK_BEFORE_PROCESS;

		static CommandProcessor()
		{
			ASK_BEFORE_PROCESS = new List<string> { RELOAD_CONNECTIONS, SHOW_MAIN_WINDOW, SHOW_SETTINGS_WINDOW, INSTALL_TAP, REMOVE_TAP };
		}

		/// <summary>
		/// The comparison is ordinal and case-sensitive, so "Log" or " log" falls through to the
		/// "not defined" branch. A null command also reaches that branch and is formatted as an
		/// empty name. The result always starts with DateTime.Now in the current culture's format,
		/// for example "&lt;time&gt; Command \"foo\" not defined".
		/// </summary>
		public static string process(string _command)
		{
			string result;
			if (string.Equals(_command, RELOAD_CONNECTIONS_WITH_CERT))
			{
				result = processReloadConnectionsWithCert();
			}
			else if (string.Equals(_command, RELOAD_CONNECTIONS))
			{
				result = processReloadConnections();
			}
			else if (string.Equals(_command, GET_ERRORS_LOG))
			{
				result = processGetErrorsLog();
			}
			else if (string.Equals(_command, GET_CONNECTION_LOG))
			{
				result = processGetLog();
			}
			else if (string.Equals(_command, GET_CONNECTION_STATE))
			{
				result = processGetConnectionState();
			}
			else if (string.Equals(_command, GET_IP))
			{
				result = processGetIp();
			}
			else if (string.Equals(_command, RUN_IPCONFIG))
			{
				result = processRunIpconfig();
			}
			else if (string.Equals(_command, RUN_ROUTE))
			{
				result = processRunRoute();
			}
			else if (string.Equals(_command, SHOW_MAIN_WINDOW))
			{
				result = processShowMainWindow();
			}
			else if (string.Equals(_command, SHOW_SETTINGS_WINDOW))
			{
				result = processShowSettingsWindow();
			}
			else if (string.Equals(_command, INSTALL_TAP))
			{
				result = processInstallTap();
			}
			else if (string.Equals(_command, REMOVE_TAP))
			{
				result = processRemoveTap();
			}
			else
			{
				result = string.Format("Command \"{0}\" not defined", _command);
			}
			return string.Format("{0} {1}", DateTime.Now, result);
		}

		/// <summary>
		/// Runs the command in a cmd process with no window and returns everything cmd wrote to
		/// standard output, including its echoed prompt and command lines. Any start or read
		/// failure is returned as the exception text instead of being thrown.
		/// </summary>
		private static string processConsoleCommand(string _command)
		{
			string result;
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
						// chcp 65001 switches cmd to the UTF-8 code page so its output matches
						// StandardOutputEncoding (code page 65001). Because the steps are joined
						// with &&, exit runs only if the command succeeds.
						standardInput.WriteLine("chcp 65001 && " + _command + " && exit");
						standardInput.Flush();
					}
					// Disposing the writer above closes cmd's input, so cmd ends even when &&
					// skips exit. Without that, ReadToEnd could wait forever.
					result = process.StandardOutput.ReadToEnd();
				}
			}
			catch (Exception exception)
			{
				result = exception.ToString();
			}
			return result;
		}

		private static string processGetConnectionState()
		{
			return "Command \"constate\" processed\n" + App.getConnectionManager.getConnectionState;
		}

		private static string processGetErrorsLog()
		{
			string result;
			try
			{
				// The error log is flushed first so the file read next includes errors that are
				// still buffered.
				Log.flushErrorLog();
				result = "Command \"getexceptions\" processed\n" + File.ReadAllText(Paths.LOG_FILE);
			}
			catch (Exception exception)
			{
				result = "Command \"getexceptions\" failed, Can't read log file\n" + exception;
			}
			return result;
		}

		private static string processGetIp()
		{
			IpDetails ipDetails = App.getConnectionManager.getIpDetails;
			// A null IpDetails still produces a "processed" report, with a text placeholder
			// instead of an address.
			return ipDetails != null ? "Command \"getip\" processed\n" + ipDetails.ip : "Command \"getip\" processed\nIp is updating or not loaded yet";
		}

		private static string processGetLog()
		{
			return "Command \"log\" processed\n" + Log.getConnectionLog;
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

		/// <summary>
		/// Deletes every .ovpn, .p12 and .key file directly in the work directory, then reloads
		/// connections. A file that cannot be deleted is skipped silently. Only a failure in
		/// listing the files or in the reload turns the result into "failed".
		/// </summary>
		private static string processReloadConnectionsWithCert()
		{
			string result;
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
				result = "Command \"clear\" processed";
			}
			catch (Exception)
			{
				result = "Command \"clear\" failed";
			}
			return result;
		}

		private static string processRemoveTap()
		{
			TapManager.remove(null);
			return "Command \"tapremove\" processed";
		}

		private static string processRunIpconfig()
		{
			return "Command \"ipconfig\" processed\n" + processConsoleCommand("ipconfig /all");
		}

		private static string processRunRoute()
		{
			return "Command \"route\" processed\n" + processConsoleCommand("route print");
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
