/*
 * Runs the Paths.TAP_INSTALLER executable hidden, with install or remove arguments for tap0901,
 * and passes the callback true only when it exits with code 0; a missing installer gives false at
 * once.
 */
using System;
using System.IO;
using System.Diagnostics;
using Eldenix.utils;

namespace Eldenix.connection.utils
{
	public static class TapManager
	{
		private static void startTapinstall(string _args, BoolHandler _callback)
		{
			if (File.Exists(Paths.TAP_INSTALLER))
			{
				ProcessStartInfo _processInfo = new ProcessStartInfo(Paths.TAP_INSTALLER);

				_processInfo.Arguments = _args;
				_processInfo.CreateNoWindow = true;
				_processInfo.WindowStyle = ProcessWindowStyle.Hidden;
				_processInfo.UseShellExecute = false;

				Process _process = new Process();

				_process.StartInfo = _processInfo;
				// Needed for Exited to fire; without it the callback never runs.
				_process.EnableRaisingEvents = true;
				_process.Exited += delegate
				{
					// A non-zero default makes a null process count as failure.
					int _exitCode = 1;

					if (_process != null)
					{
						_exitCode = _process.ExitCode;
						_process.Dispose();
					}

					Invoker.Invoke(_callback, _exitCode == 0);
				};

				// Returns at once; the result arrives later through the Exited handler.
				_process.Start();
			}
			else
			{
				Invoker.Invoke(_callback, false);
			}
		}

		public static void remove(BoolHandler _removingFinishedCallback)
		{
			startTapinstall("remove tap0901", _removingFinishedCallback);
		}

		public static void install(BoolHandler _installingFinishedCallback)
		{
			startTapinstall("install \"" + Paths.TAP_DRIVER + "\" tap0901", _installingFinishedCallback);
		}
	}
}
