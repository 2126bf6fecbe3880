using System;
using System.Windows;
using System.Windows.Threading;

namespace Eldenix.Utils
{
    public class Invoker
    {
        /**
        * Метод делегирует вызов нужного метода в главный поток.
        * Используется когда создается вторичный поток который вынужден будет работать с UI
         */ 
        public static void Invoke(Delegate method, params object[] args)
        {
            if (method != null && Application.Current != null)
            {
                Application.Current.Dispatcher.Invoke(method, args);
            }
        }
    }
}
