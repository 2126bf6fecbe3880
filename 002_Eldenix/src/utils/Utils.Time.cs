/*
 * Holds second and millisecond constants and formats a count with a localized unit word.
 * getPostfix picks one of three word forms by the plural rule used in Russian, and each to* method
 * maps that index to the matching Lang string.
 */
using System;


namespace Eldenix.Utils {

	/// <summary>Время</summary>
	public static class Time {
		/// <summary>Секунда</summary>
		public const int SECOND = 1;
		/// <summary>Минута, нифига себе</summary>
		public const int MINUTE = 60;
		/// <summary>Час</summary>
		public const int HOUR = 3600;
		/// <summary>Сутки</summary>
		public const int DAY = 86400;
		/// <summary>Неделя</summary>
		public const int WEEK = 604800;

		/// <summary>Миллисекунда</summary>
		public const int M_SECOND = 1000;
		/// <summary>Минута, нифига себе</summary>
		public const int M_MINUTE = 60000;
		/// <summary>Час</summary>
		public const int M_HOUR = 3600000;
		/// <summary>Сутки</summary>
		public const int M_DAY = 86400000;
		/// <summary>Неделя</summary>
		public const int M_WEEK = 604800000;


		/// <summary>
		/// Минут: 2 минуты, 1 минуты, 5 минут.
		/// </summary>
		public static string toMinutes(int _count) {
			// Index 0 is the singular form, 1 the form for 2 to 4, 2 the many form; getPostfix
			// returns only these, so default is not reached.
			switch (getPostfix(_count)) {
				case 0: return _count + " " + Lang.current.minute;
				case 1: return _count + " " + Lang.current.minutes23;
				case 2: return _count + " " + Lang.current.minutes;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Часов: 2 часа, 1 час, 5 часов.
		/// </summary>
		public static string toHours(int _count) {
			switch (getPostfix(_count)) {
				case 0: return _count + " " + Lang.current.hour;
				case 1: return _count + " " + Lang.current.hours23;
				case 2: return _count + " " + Lang.current.hours;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Дней: 3 дня, 1 день, 7 дней.
		/// </summary>
		public static string toDays(int _count) {
			switch (getPostfix(_count)) {
				case 0: return _count + " " + Lang.current.day;
				case 1: return _count + " " + Lang.current.days23;
				case 2: return _count + " " + Lang.current.days;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Месяцев: 2 месяца, 1 месяц, 5 месяцев.
		/// </summary>
		public static string toMonths(int _count) {
			switch (getPostfix(_count)) {
				case 0: return _count + " " + Lang.current.month;
				case 1: return _count + " " + Lang.current.months23;
				case 2: return _count + " " + Lang.current.months;
				default: return String.Empty;
			}
		}

		/// <summary>
		/// Лет: 3 года, 1 год, 20 лет.
		/// </summary>
		public static string toYears(int _count) {
			switch (getPostfix(_count)) {
				case 0: return _count + " " + Lang.current.year;
				case 1: return _count + " " + Lang.current.years23;
				case 2: return _count + " " + Lang.current.years;
				default: return String.Empty;
			}
		}

		/// <returns>
		/// 0 - год
		/// 1 - год(а)
		/// 2 - год(ов)
		/// </returns>
		private static byte getPostfix(int _count) {
			// Counts whose last two digits are 5 to 19 take the many form first, so 11 and 112
			// give 2, not the 1 or 2 rule of their last digit.
			if (_count % 100 > 4 && _count % 100 < 20) {
				return 2;
			}
			// Otherwise only the last digit matters: 21 gives 0, 22 gives 1.
			_count = _count % 10;
			if (_count == 1) {
				return 0;
			}
			// Digits 2 to 4 select form 1, for example 3 or 43.
			if (_count > 1 && _count < 5) {
				return 1;
			}
			// Last digit 0 or 5 to 9, and negative counts (C# remainder keeps the sign, so -1 % 10
			// is -1), take the many form.
			return 2;
		}
	}
}
