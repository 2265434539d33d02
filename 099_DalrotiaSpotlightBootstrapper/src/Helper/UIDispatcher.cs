/*
 * Runs actions synchronously on the application's dispatcher, or on the current thread's
 * dispatcher when no WPF application exists.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace Dalrotia.Spotlight.Bootstrapper.Helper
{
    internal class UiDispatcher : IDispatcher
    {
        public void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        private static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
    }
}
