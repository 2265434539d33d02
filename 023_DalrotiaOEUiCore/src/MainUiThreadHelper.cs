/*
 * Records the managed thread id of the UI thread once, then lets callers check that they are
 * running on it. A mismatch or a missing initialization is only logged with a stack trace; nothing
 * is thrown, and execution continues.
 */
using System.Threading;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.UiCore
{
    public static class MainUiThreadHelper
    {
        private static readonly Lazy<WinCore.Interface.ILogger> Logger = new Lazy<WinCore.Interface.ILogger>(LoggerFacade.GetCurrentClassLogger);
        private static int? mainThreadId;

        public static void InitializeFromCurrentThread()
        {
            mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void EnsureMainUiThread()
        {
            if (!mainThreadId.HasValue)
            {
                Logger.Value.Error($"Main UI thread is was not initialized! {System.Environment.StackTrace}");
            }
            // If initialization never happened, the null id differs from every thread id, so both
            // errors are logged.
            if (mainThreadId != Thread.CurrentThread.ManagedThreadId)
            {
                Logger.Value.Error($"Current thread is not the Main thread! {System.Environment.StackTrace}");
            }
        }
    }
}
