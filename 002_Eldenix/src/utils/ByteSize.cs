/*
 * Formats byte counts and transfer rates for the statistics: bytes, KB, MB or GB, with two decimals
 * from KB on.
 */
namespace Eldenix.utils
{
    public static class ByteSize
    {
        private static readonly string[] UNITS = { "B", "KB", "MB", "GB" };

        public static string bytesToString(long _bytes)
        {
            double value = _bytes;
            int unit = 0;
            while (value >= 1024 && unit < UNITS.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return unit == 0
                ? string.Format("{0} {1}", _bytes, UNITS[0])
                : string.Format("{0:0.00} {1}", value, UNITS[unit]);
        }

        public static string speedToString(long _bytesPerSecond)
        {
            return bytesToString(_bytesPerSecond) + "/s";
        }
    }
}
