/*
 * Keeps the last 200 log messages in a ring buffer and raises NewMessage for each one through
 * Invoker. log writes at index modulo 200, overwriting the oldest entry once full; getCache and
 * getLog read it back oldest first, as a list or as text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Eldenix.Utils;

namespace Eldenix.Logs {
	public static class ConnectionLog {
		private const int CACHE_SIZE = 200;
		private static String[] cache = new String[CACHE_SIZE];
		private static int index = 0;

		public static event SimpleStringHandler NewMessage;

		public static void log(String _msg) {
			cache[index++ % CACHE_SIZE] = _msg;
			Invoker.Invoke(NewMessage, _msg);
		}

		public static List<String> getCache() {
			List<String> res = new List<string>();
			
			int current = index % CACHE_SIZE;
			// After 205 messages current is 5, so entries 5..199 come before 0..4.
			if (index >= CACHE_SIZE) for (int i = current; i < CACHE_SIZE; i++) res.Add(cache[i]);
			for (int i = 0; i < current; i++) res.Add(cache[i]);

			return res;
		}

		public static string getLog() {
			StringBuilder sb = new StringBuilder();

			int current = index % CACHE_SIZE;
			if (index >= CACHE_SIZE) for (int i = current; i < CACHE_SIZE; i++) sb.AppendLine(cache[i]);
			for (int i = 0; i < current; i++) sb.AppendLine(cache[i]);

			return sb.ToString();
		}
	}
}
