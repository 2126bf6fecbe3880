/*
 * Loads bitmaps that are bundled as WPF application resources under a resources folder, addressed
 * by pack URIs. The flag lookup maps a country code to a file name and then goes through the same
 * image loader.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace Eldenix.Utils
{
    public static class ResourceLoader
    {
        /// <summary>
        /// Load image from app resources
        /// </summary>
        /// <param name="_path">relative from res directory</param>
        /// <returns></returns>
        public static BitmapImage loadResImg(string _path)
        {
            _path = @"pack://application:,,,/resources/" + _path;

            StreamResourceInfo sri = null;
            BitmapImage img = null;

            // Every exception is swallowed, so the caller gets null or an image whose
            // initialization did not finish, never an exception.
            try
            {
                sri = Application.GetResourceStream(new Uri(_path, UriKind.RelativeOrAbsolute));
                img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = sri.Stream;
                // OnLoad decodes the pixels during EndInit, so the stream can be closed in finally
                // while the image stays usable.
                img.CacheOption = BitmapCacheOption.OnLoad;
                img.EndInit();
            }
            catch
            { }
            finally
            {
                if (sri != null)
                {
                    sri.Stream.Close();
                    sri.Stream.Dispose();
                }
            }

            return img;
        }

        /// <summary>
        /// Загружает флаги
        /// </summary>
        public static BitmapImage loadResFlag(string _code)
        {
            // Only these codes are rewritten; any other code is used as given, so "DE" loads
            // flags/DE.png.
            switch (_code)
            {
                case null:
                    _code = "no_image";
                    break;
                case "":
                    _code = "auto";
                    break;
                case "NA":
                    _code = "no_image";
                    break;
                case "UK":
                    _code = "GB";
                    break;
                case "USA":
                    _code = "US";
                    break;
            }

            return loadResImg("flags/" + _code + ".png");
        }
    }
}
