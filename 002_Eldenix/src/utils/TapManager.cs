using Eldenix.Logs;
using System.Diagnostics;
using System.IO;
using System;

namespace Eldenix.Utils
{
	public class TapManager
	{
		private const String DRIVER = "OemWin2k.inf";
		private const String TAPINSTALL = "tapinstall.exe";

		public static event dBool eInstall;
		public static event dBool eRemove;

		private TapManager(){}

		/// <summary>
		/// True only means tapinstall started; the result arrives later through eRemove, true when
		/// the exit code is 0.
		/// </summary>
		static public Boolean RemoveTap(Boolean _showWindow)
		{
			String path = Paths.Install + "\\OpenVPN\\driver\\";
			if (!File.Exists(path + TAPINSTALL))
			{
				Log.e("TapManager.RemoveTap", "Can't find tapinstall.exe");
				return false;
			}

			ProcessStartInfo sti = new ProcessStartInfo
			{
				Arguments = "remove tap0901",
				CreateNoWindow = !_showWindow,
				FileName = path + TAPINSTALL,
				UseShellExecute = false,
				WorkingDirectory = path
			};

			Process remover = new Process { EnableRaisingEvents = true, StartInfo = sti };
			remover.Exited += (_sender, _args) =>
			{
				// ExitCode is read before Dispose, which would make it unreadable.
				if (remover != null)
				{
					Boolean success = remover.ExitCode == 0;
					remover.Dispose();
					Invoker.Invoke(eRemove, success);
				}
			};

			if (remover.Start())
			{
				return true;
			}

			Log.e("TapManager.RemoveTap", "Starting process failed");
			return false;
		}

		/// <summary>
		/// Same flow as RemoveTap, but installs the tap0901 device from the driver inf and reports
		/// through eInstall.
		/// </summary>
		static public Boolean InstallTap(Boolean _showWindow)
		{
			String path = Paths.Install + "\\OpenVPN\\driver\\";
			if (!File.Exists(path + TAPINSTALL))
			{
				Log.e("TapManager.RemoveTap", "Can't find tapinstall.exe");
				return false;
			}

			ProcessStartInfo sti = new ProcessStartInfo
			{
				Arguments = "install \"" + path + DRIVER + "\" tap0901",
				CreateNoWindow = !_showWindow,
				FileName = path + TAPINSTALL,
				UseShellExecute = false,
				WorkingDirectory = path
			};

			Process installer = new Process { EnableRaisingEvents = true, StartInfo = sti };
			installer.Exited += (_sender, _args) =>
			{
				if (installer != null)
				{
					Boolean success = installer.ExitCode == 0;
					installer.Dispose();
					Invoker.Invoke(eInstall, success);
				}
			};

			if (installer.Start())
			{
				return true;
			}

			Log.e("TapManager.RemoveTap", "Starting process failed");
			return false;
		}
	}
}
