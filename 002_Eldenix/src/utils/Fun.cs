using Eldenix.Logs;
using Eldenix.Views;
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Resources;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Eldenix.Utils
{
	public class Fun
	{
		/// <summary>
		/// Returns null when the text is not valid base64 or decodes to no bytes; the failure is
		/// logged, not thrown.
		/// </summary>
		public static BitmapImage base64ToImage(String _input)
		{
			Byte[] data = null;
			try
			{
				data = Convert.FromBase64String(_input);
			}
			catch (Exception ex)
			{
				Log.e("Functions.base64ToImage", "Exception", ex);
			}
			if (data == null || data.Length == 0)
				return null;

			BitmapImage img = new BitmapImage();
			img.BeginInit();
			img.StreamSource = new MemoryStream(data);
			img.EndInit();
			return img;
		}

		/// <summary>
		/// Returns an empty string on bad input, so a caller cannot tell it apart from base64 of
		/// empty text.
		/// </summary>
		public static String fromBase64(String _input)
		{
			try
			{
				return new UTF8Encoding().GetString(Convert.FromBase64String(_input));
			}
			catch (Exception ex)
			{
				Log.e("Functions.fromBase64", "Exception", ex);
			}
			return "";
		}

		public static String toBase64(String _input)
		{
			try
			{
				Byte[] bytes = new UTF8Encoding().GetBytes(_input);
				return Convert.ToBase64String(bytes, 0, bytes.Length);
			}
			catch (Exception ex)
			{
				Log.e("Functions.toBase64", "Exception", ex);
			}
			return "";
		}

		/// <summary>
		/// Builds lowercase hex from random non-negative 32-bit values until the length is reached,
		/// then cuts it. The masked value drops its sign bit and leading zeros, so each chunk is
		/// one to eight chars.
		/// </summary>
		public static String generateId(Int32 _length)
		{
			String str = "";
			using (RNGCryptoServiceProvider rnd = new RNGCryptoServiceProvider())
			{
				Byte[] buf = new Byte[4];
				while (str.Length < _length)
				{
					rnd.GetBytes(buf);
					str += (BitConverter.ToInt32(buf, 0) & Int32.MaxValue).ToString("x");
				}
			}
			return str.Substring(0, _length);
		}

		/// <summary>
		/// An empty code selects the auto flag and "NA" the no-image flag; "UK" and "USA" map to
		/// the ISO codes "GB" and "US" file names.
		/// </summary>
		public static BitmapImage loadResFlag(String _code)
		{
			if (_code == String.Empty)
				return loadResImg("flags/auto.png");
			if (_code == "NA")
				return loadResImg("flags/no_image.png");

			switch (_code)
			{
				case "UK":
					_code = "GB";
				break;
				case "USA":
					_code = "US";
				break;
			}

			return loadResImg("flags/" + _code + ".png");
		}

		/// <summary>
		/// Returns null if the resource is missing, or a partly built image if decoding fails; both
		/// are logged.
		/// </summary>
		public static BitmapImage loadResImg(String _path)
		{
			_path = "pack://application:,,,/resources/" + _path;
			StreamResourceInfo sri = null;
			BitmapImage bi = null;
			try {
				sri = Application.GetResourceStream(new Uri(_path, UriKind.RelativeOrAbsolute));
				bi = new BitmapImage();
				bi.BeginInit();
				// OnLoad makes EndInit read StreamSource whole before the stream is closed in finally.
				bi.StreamSource = sri.Stream;
				bi.CacheOption = BitmapCacheOption.OnLoad;
				bi.EndInit();
			} catch (Exception ex) {
				Log.e("Functions.loadResImg", "Exception", ex);
			} finally {
				if (sri != null) {
					sri.Stream.Close();
					sri.Stream.Dispose();
				}
			}
			return bi;
		}

		/// <summary>
		/// "" and "NA" give "Unknown"; a few codes use fixed names. Then RegionInfo is tried, then
		/// every installed specific culture, and if none match the code itself is returned.
		/// </summary>
		public static String getCountryName(String _code)
		{
			switch (_code)
			{
				case "":
				case "NA":
					return "Unknown";

				case "UK":
					_code = "GB";
				break;

				case "USA":
					_code = "US";
				break;

				case "CY": return "Cyprus";
				case "GH": return "Ghana";
				case "KS": return "KS";
				case "UG": return "Uganda";
			}

			try
			{
				return new RegionInfo(_code).DisplayName;
			}
			catch { }

			CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures | CultureTypes.InstalledWin32Cultures);
			foreach (CultureInfo ci in cultures)
			{
				// skip the invariant culture
				if (ci.LCID == 0x7F)
					continue;

				RegionInfo ri = new RegionInfo(ci.LCID);
				if (ri.TwoLetterISORegionName == _code)
					return ri.DisplayName;
			}

			return _code;
		}

		/// <summary>
		/// Loads a billing page from resources/billing/&lt;name&gt;.htm; returns null on failure.
		/// </summary>
		public static String loadTemplate(String _tpl)
		{
			_tpl = "pack://application:,,,/resources/billing/" + _tpl + ".htm";
			StreamResourceInfo sri = null;
			StreamReader sr = null;
			String str = null;
			try {
				sri = Application.GetResourceStream(new Uri(_tpl, UriKind.RelativeOrAbsolute));
				sr = new StreamReader(sri.Stream);
				str = sr.ReadToEnd();
			} catch (Exception ex) {
				Log.e("Functions.loadTemplate", "Exception", ex);
			} finally {
				if (sri != null)
				{
					sri.Stream.Close();
				}
				if (sr != null)
				{
					sr.Close();
				}
			}
			return str;
		}

		[EnvironmentPermissionAttribute(SecurityAction.LinkDemand, Unrestricted = true)]
		public static String executeCommandSync(String _command)
		{
			try
			{
				ProcessStartInfo procStartInfo = new ProcessStartInfo("cmd", "/c \"" + _command + "\"")
				{
					RedirectStandardOutput = true,
					UseShellExecute = false,
					CreateNoWindow = true
				};

				return Process.Start(procStartInfo).StandardOutput.ReadToEnd();
			}
			catch (Exception ex)
			{
				Log.e("Functions.executeCommandSync", "Exception", ex);
			}
			return "";
		}

		/// <summary>
		/// Joins processor, BIOS and board fields and hashes them with SHA-256 into 64 lowercase
		/// hex chars. Changing any field or the order gives a different id on the same machine.
		/// </summary>
		public static String getUID()
		{
			StringBuilder sbuf = new StringBuilder();
			ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_Processor");
			foreach (ManagementObject queryObj in searcher.Get())
			{
				sbuf.Append(queryObj["NumberOfCores"]);
				sbuf.Append(queryObj["ProcessorId"]);
				sbuf.Append(queryObj["Name"]);
				sbuf.Append(queryObj["SocketDesignation"]);
				Console.WriteLine(queryObj["ProcessorId"]);
				Console.WriteLine(queryObj["Name"]);
				Console.WriteLine(queryObj["SocketDesignation"]);
			}
			searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BIOS");
			foreach (ManagementObject queryObj in searcher.Get())
			{
				sbuf.Append(queryObj["Manufacturer"]);
				sbuf.Append(queryObj["Name"]);
				sbuf.Append(queryObj["Version"]);
				Console.WriteLine(queryObj["Manufacturer"]);
				Console.WriteLine(queryObj["Name"]);
				Console.WriteLine(queryObj["Version"]);
			}
			searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_BaseBoard");
			foreach (ManagementObject queryObj in searcher.Get())
			{
				sbuf.Append(queryObj["Product"]);
				Console.WriteLine(queryObj["Product"]);
			}

			Byte[] inputBytes = Encoding.ASCII.GetBytes(sbuf.ToString());
			SHA256 sha256 = new SHA256Managed();
			Byte[] hash = sha256.ComputeHash(inputBytes);

			return BitConverter.ToString(hash).Replace("-", "").ToLower();
		}
	}
}
