/*
 * Holds time-span constants in seconds and milliseconds, and turns counts of minutes, hours, days,
 * months or years into a number followed by a localized unit word. Each formatter asks getPostfix
 * which of three word forms fits the count. Those forms are singular, a form for counts ending in
 * 2 to 4, and the general plural. The formatter then picks the matching Lang.current string.
 */
using System;

namespace Eldenix.utils
{
	public static class Time
	{
		private enum PostfixTypes
		{
			SINGULAR,
			PLURAL23,
			PLURAL
		}

		/// <summary>
		/// Each span is a multiple of the one before it: DAY is 24 HOURs and WEEK is 7 DAYs.
		/// </summary>
		public const Int32 SECOND = 1;
		public const Int32 MINUTE = 60;
		public const Int32 HOUR = 3600; // 60 * 60;
		public const Int32 DAY = 86400; // 24 * 60 * 60;
		public const Int32 WEEK = 604800; // 7 * 24 * 60 * 60;

		/// <summary>
		/// Same spans in milliseconds; M_WEEK, 604800000, still fits under the Int32 limit of about
		/// 2.1 billion.
		/// </summary>
		public const Int32 M_SECOND = 1000;
		public const Int32 M_MINUTE = 60000;
		public const Int32 M_HOUR = 3600000;// 60 * 60 * 1000;
		public const Int32 M_DAY = 86400000; // 24 * 60 * 60 * 1000;
		public const Int32 M_WEEK = 604800000; // 7 * 24 * 60 * 60 * 1000;

		/// <summary>
		/// Like the other formatters, prints the count exactly as given, zero and negative values
		/// included, before the unit word.
		/// </summary>
		public static String toMinutes( Int32 _minuteCount )
		{
			switch ( getPostfix( _minuteCount ) )
			{
				case PostfixTypes.SINGULAR:
					return String.Format( "{0} {1}", _minuteCount, Lang.current.minute );
				case PostfixTypes.PLURAL23:
					return String.Format( "{0} {1}", _minuteCount, Lang.current.minutes23 );
				case PostfixTypes.PLURAL:
					return String.Format( "{0} {1}", _minuteCount, Lang.current.minutes );
			}
			return String.Empty;
		}

		public static String toHours( Int32 _hourCount )
		{
			switch ( getPostfix( _hourCount ) )
			{
				case PostfixTypes.SINGULAR:
					return String.Format( "{0} {1}", _hourCount, Lang.current.hour );
				case PostfixTypes.PLURAL23:
					return String.Format( "{0} {1}", _hourCount, Lang.current.hours23 );
				case PostfixTypes.PLURAL:
					return String.Format( "{0} {1}", _hourCount, Lang.current.hours );
			}
			return String.Empty;
		}

		public static String toDays( Int32 _dayCount )
		{
			switch ( getPostfix( _dayCount ) )
			{
				case PostfixTypes.SINGULAR:
					return String.Format( "{0} {1}", _dayCount, Lang.current.day );
				case PostfixTypes.PLURAL23:
					return String.Format( "{0} {1}", _dayCount, Lang.current.days23 );
				case PostfixTypes.PLURAL:
					return String.Format( "{0} {1}", _dayCount, Lang.current.days );
			}
			return String.Empty;
		}

		public static String toMonths( Int32 _monthCount )
		{
			switch ( getPostfix( _monthCount ) )
			{
				case PostfixTypes.SINGULAR:
					return String.Format( "{0} {1}", _monthCount, Lang.current.month );
				case PostfixTypes.PLURAL23:
					return String.Format( "{0} {1}", _monthCount, Lang.current.months23 );
				case PostfixTypes.PLURAL:
					return String.Format( "{0} {1}", _monthCount, Lang.current.months );
			}
			return String.Empty;
		}

		public static String toYears( Int32 _yearCount )
		{
			switch ( getPostfix( _yearCount ) )
			{
				case PostfixTypes.SINGULAR:
					return String.Format( "{0} {1}", _yearCount, Lang.current.year);
				case PostfixTypes.PLURAL23:
					return String.Format( "{0} {1}", _yearCount, Lang.current.years23 );
				case PostfixTypes.PLURAL:
					return String.Format( "{0} {1}", _yearCount, Lang.current.years );
			}
			return String.Empty;
		}

		/// <summary>
		/// Picks a word form from the last two digits: for example, 1 and 21 give SINGULAR, 3 and
		/// 104 give PLURAL23, and 0, 7 and 12 give PLURAL.
		/// </summary>
		private static PostfixTypes getPostfix( Int32 _count )
		{
			// Counts whose last two digits are 5 through 19 take the general plural, which keeps
			// 11 to 14 out of the digit checks below.
			if ( _count % 100 > 4 && _count % 100 < 20 )
				return PostfixTypes.PLURAL;
			// Otherwise only the last digit decides; a negative count leaves a negative remainder
			// here and ends up PLURAL.
			_count %= 10;
			if ( _count == 1 )
				return PostfixTypes.SINGULAR;
			if ( _count > 1 && _count < 5 )
				return PostfixTypes.PLURAL23;
			return PostfixTypes.PLURAL;
		}
	}
}
