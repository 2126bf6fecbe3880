/*
 * Holds one log entry stamped with the local time it was created. ToString renders the entry as a
 * labelled multi-line block, and getBrush maps its type to the colour the log window uses.
 */
using System;
using System.Windows.Media;

namespace Eldenix.Logs
{
    public class LogItem
    {        
        public readonly string time;
        public readonly LogItemType type;
        public readonly string tag;
        public readonly string text;

        #region Constructor

        public LogItem(LogItemType _type, string _tag, string _text)
        {
            // The time is captured once, as day.month.year with a 24-hour clock, so it records
            // when the entry was made rather than when it is shown.
            time = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            type = _type;
            tag = _tag;
            text = _text;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("{0}\nTYPE = {1}\nTAG = {2}\n{3}", time, type, tag, text);
        }

        public Brush getBrush()
        {
            switch (this.type)
            {
                case LogItemType.DEBUG: return Brushes.Orange;
                case LogItemType.TO_SERVER: return Brushes.SaddleBrown;
                case LogItemType.FROM_SERVER: return Brushes.Blue;
                case LogItemType.EXCEPTION: return Brushes.Red;
                default: return null;
            }
        }
    }
}
