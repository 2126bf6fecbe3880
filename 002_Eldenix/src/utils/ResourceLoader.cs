/*
 * Loads images packed into the application under resources/, returning null when an image cannot
 * be loaded. loadFlag maps a country code to a flag file name first.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Eldenix.utils
{
	public static class ResourceLoader
	{
		/// <summary>
		/// Null and "NA" map to the no_image file and an empty code maps to auto. "UK" and "USA"
		/// are rewritten to GB and US, so "USA" loads flags/US.png.
		/// </summary>
		public static BitmapImage loadFlag(string _countryCode)
		{
			if (_countryCode == null)
			{
				_countryCode = "no_image";
			}
			else if (_countryCode == string.Empty)
			{
				_countryCode = "auto";
			}
			else if (_countryCode == "NA")
			{
				_countryCode = "no_image";
			}
			else if (_countryCode == "UK")
			{
				_countryCode = "GB";
			}
			else if (_countryCode == "USA")
			{
				_countryCode = "US";
			}
			return ResourceLoader.loadImageIgnoreErrors("flags/" + _countryCode + ".png");
		}

		public static BitmapImage loadImageIgnoreErrors(string _fullPathWithExtention)
		{
			_fullPathWithExtention = "pack://application:,,,/resources/" + _fullPathWithExtention;
			try
			{
				using (Stream stream = Application.GetResourceStream(new Uri(_fullPathWithExtention, UriKind.RelativeOrAbsolute)).Stream)
				{
					BitmapImage bitmapImage = new BitmapImage();
					bitmapImage.BeginInit();
					bitmapImage.StreamSource = stream;
					// OnLoad decodes the whole stream during EndInit, so the image stays usable
					// after the using block disposes the stream.
					bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage.EndInit();
					return bitmapImage;
				}
			}
			catch (Exception)
			{
			}
			return null;
		}
	}
}
