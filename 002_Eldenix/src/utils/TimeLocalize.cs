using System;
using System.Windows.Controls;

namespace Eldenix.Utils
{
	public sealed class TimeLocalize
	{
		public enum TimeUnits
		{
			Minute,
			Hour,
			Day,
			Month,
			Year
		}

		private TimeLocalize() { }

		/// <summary>
		/// Appends one of three word forms after the number, picked by getPostfix: 0 singular, 1
		/// the "23" form, 2 the plural form.
		/// </summary>
		public static String getTime(Int32 _count, TimeUnits _units)
		{
			Eldenix.utils.Lang lang = Eldenix.utils.Lang.current;
			Byte postfix = getPostfix(_count);
			String str = _count + " ";
			switch (_units)
			{
				case TimeUnits.Minute:
                    str += postfix == 0 ? lang.minute : postfix == 1 ? lang.minutes23 : lang.minutes; 
				break;

				case TimeUnits.Hour:
                    str += postfix == 0 ? lang.hour : postfix == 1 ? lang.hours23 : lang.hours;
				break;

				case TimeUnits.Day:
                    str += postfix == 0 ? lang.day : postfix == 1 ? lang.days23 : lang.days;
				break;

				case TimeUnits.Month:
                    str += postfix == 0 ? lang.month : postfix == 1 ? lang.months23 : lang.months;
				break;

				case TimeUnits.Year:
                    str += postfix == 0 ? lang.year : postfix == 1 ? lang.years23 : lang.years;
				break;
			}
			return str;
		}

		/// <summary>
		/// Plural class by count: 0 for 1, 21, 31; 1 for 2-4, 22-24; 2 for 0, 5-20, 25. Counts ending
		/// in 5 to 19 always give 2; 11 and 111 give 2, not 0.
		/// </summary>
		public static Byte getPostfix(Int32 _count)
		{
			if (_count % 100 > 4 && _count % 100 < 20)
				return 2;

			// Only the last digit decides from here on, so 101 gives 0 and 122 gives 1.
			_count %= 10;
			if (_count == 1)
				return 0;

			if (_count > 1 && _count < 5)
				return 1;

			return 2;
		}

	}
}
