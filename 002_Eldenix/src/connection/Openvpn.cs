using System;
using System.Diagnostics;
using System.Security.Permissions;

namespace Eldenix.Connection
{
	/// <summary>
	/// EnableRaisingEvents lets callers handle Exited; the process runs hidden from the config
	/// folder.
	/// </summary>
	public class Openvpn : Process
	{
		private Boolean redirectStdo;

		[EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
		public Openvpn(String _arg, Boolean _redirectStdo)
		{
			redirectStdo = _redirectStdo;
			EnableRaisingEvents = true;
			StartInfo = new ProcessStartInfo
			{
				Arguments = _arg,
				CreateNoWindow = true,
				FileName = App.settings.openvpn,
				RedirectStandardOutput = _redirectStdo,
				UseShellExecute = false,
				WorkingDirectory = Utils.Paths.Config
			};
		}

		[EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
		public void TryStart()
		{
			// Reading output starts only after a successful start, and only when stdout was
			// redirected.
			if (this.Start() && redirectStdo)
			{
				BeginOutputReadLine();
			}
		}
	}
}
