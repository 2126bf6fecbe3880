/*
 * Defines log entries that hold a local timestamp, a tag, a text and a display brush, plus two
 * kinds that add a severity or a request type. Each subtype picks its brush from its type in the
 * constructor, and its ToString can put that type in front of the comma-separated line built by
 * the base class.
 */
using System;
using System.Windows.Media;

namespace Eldenix.log.models
{
    public class LogItem
    {
        public DateTime Time { get; private set; }
        public string Tag    { get; private set; }
        public string Text   { get; private set; }
        /// <summary>
        /// Only subclasses can set this. A plain LogItem leaves it null, and so does a type value
        /// that matches none of a subclass's cases.
        /// </summary>
        public Brush Brush   { get; protected set; }

        public LogItem(string _tag, string _text)
        {
            // The time is taken when the entry is created, in local time.
            Time      = DateTime.Now;
            Tag       = _tag;
            Text      = _text;
        }

        public override string ToString()
        {
            // Fields are joined with commas in the order time, tag, text; the time uses the
            // current culture's default format.
            return String.Format("{0},{1},{2}", Time, Tag, Text);
        }
    }

    public class ConnectionLogItem : LogItem
    {
        public ConnectionLogItemTypes Type { get; private set; }

        public ConnectionLogItem(string _tag, string _text, ConnectionLogItemTypes _type) : base(_tag, _text)
        {
            Type = _type;

            switch (_type)
            {
                case ConnectionLogItemTypes.INFO:
                    Brush = System.Windows.Media.Brushes.Green;
                    break;
                
                case ConnectionLogItemTypes.WARNING:
                    Brush = System.Windows.Media.Brushes.Orange;
                    break;

                case ConnectionLogItemTypes.ERROR:
                    Brush = System.Windows.Media.Brushes.Red;
                    break;
            }
        }
        
        public override string ToString()
        {
            // Only WARNING and ERROR are marked; INFO and any other value print the plain line.
            switch(Type)
            {
                case ConnectionLogItemTypes.WARNING:
                    return String.Format("WARNING,{0}", base.ToString());

                case ConnectionLogItemTypes.ERROR:
                    return String.Format("ERROR,{0}", base.ToString());

                default:
                    return base.ToString();
            }
        }

        /// <summary>
        /// Same prefixes as ToString but without the time and tag; an ERROR item with the text
        /// timeout gives ERROR,timeout.
        /// </summary>
        public string ToSimpleString()
        {
            switch (Type)
            {
                case ConnectionLogItemTypes.WARNING:
                    return String.Format("WARNING,{0}", Text);

                case ConnectionLogItemTypes.ERROR:
                    return String.Format("ERROR,{0}", Text);

                default:
                    return Text;
            }
        }
    }

    public class ApiLogItem : LogItem
    {
        public ApiLogItemTypes Type { get; private set; }

        public ApiLogItem(string _tag, string _text, ApiLogItemTypes _type) : base(_tag, _text)
        {
            Type = _type;

            switch(_type)
            {
                case ApiLogItemTypes.REQUEST:
                    Brush = System.Windows.Media.Brushes.Green;
                    break;

                case ApiLogItemTypes.RESPONSE:
                    Brush = System.Windows.Media.Brushes.Blue;
                    break;

                case ApiLogItemTypes.ERROR:
                    Brush = System.Windows.Media.Brushes.Red;
                    break;
            }
        }

        public override string ToString()
        {
            // Each of the three API types gets a prefix; only a value outside these cases falls
            // back to the plain line.
            switch(Type)
            {
                case ApiLogItemTypes.REQUEST:
                    return String.Format("REQUEST,{0}", base.ToString());

                case ApiLogItemTypes.RESPONSE:
                    return String.Format("RESPONSE,{0}", base.ToString());

                case ApiLogItemTypes.ERROR:
                    return String.Format("ERROR,{0}", base.ToString());

                default:
                    return base.ToString();
            }
        }
    }
}
