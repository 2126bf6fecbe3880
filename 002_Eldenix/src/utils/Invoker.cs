/*
 * Runs a delegate synchronously on the WPF application dispatcher, and does nothing when no
 * application exists.
 */
using System;
using System.Windows;

namespace Eldenix.utils
{
	public static class Invoker
	{
		public static void Invoke(Delegate _delegate, params object[] _args)
		{
			if (_delegate != null && Application.Current != null)
			{
				Application.Current.Dispatcher.Invoke(_delegate, _args);
			}
		}
	}
}
