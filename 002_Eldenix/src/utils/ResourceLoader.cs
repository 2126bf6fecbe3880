using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Eldenix.utils
{
	public static class ResourceLoader
	{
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
			return ResourceLoader.loadImageIgnoreErrors(string.Concat("flags/", _countryCode, ".png"));
		}

		public static BitmapImage loadImageIgnoreErrors(string _fullPathWithExtention)
		{
			BitmapImage bitmapImage;
			_fullPathWithExtention = string.Concat("pack://application:,,,/resources/", _fullPathWithExtention);
			try
			{
				using (Stream stream = System.Windows.Application.GetResourceStream(new Uri(_fullPathWithExtention, UriKind.RelativeOrAbsolute)).Stream)
				{
					BitmapImage bitmapImage1 = new BitmapImage();
					bitmapImage1.BeginInit();
					bitmapImage1.StreamSource = stream;
					bitmapImage1.CacheOption = BitmapCacheOption.OnLoad;
					bitmapImage1.EndInit();
					bitmapImage = bitmapImage1;
				}
				return bitmapImage;
			}
			catch (Exception)
			{
			}
			bitmapImage = null;
			return bitmapImage;
		}
	}
}
