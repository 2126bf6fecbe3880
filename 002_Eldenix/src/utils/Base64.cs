/*
 * Converts between strings and UTF-8 Base64 and decodes Base64 image data, returning a fallback
 * value instead of throwing.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Media.Imaging;

namespace Eldenix.utils
{
    static class Base64
    {
        public static string decode(string _input)
        {
            try
            {
                // Malformed or null input makes FromBase64String throw, and the catch turns that
                // into an empty string, the same result as valid empty input.
                byte[] data = Convert.FromBase64String(_input);
                return Encoding.UTF8.GetString(data);
            }
            catch
            {
                return string.Empty;
            }
        }

        public static string encode(string _input)
        {
            try
            {
                // Null input throws inside GetBytes, so encode returns an empty string for it.
                byte[] data = Encoding.UTF8.GetBytes(_input);
                return Convert.ToBase64String(data);
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the data is not valid Base64 or cannot be decoded as an image.
        /// </summary>
        public static BitmapImage base64ToImageIgnoreErrors(string _input)
        {
            try
            {
                byte[] data = Convert.FromBase64String(_input);
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = new MemoryStream(data);
                image.EndInit();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
