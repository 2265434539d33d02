// PrivacyPal's TaskFactory (Core.CommonUtils is missing from the first commit), written from its callers:
// named background tasks that run in the culture set by CultureCode, log start/end and log what they throw.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.PrivacyPal.Core.CommonUtils
{
    public static class TaskFactory
    {
        public static string CultureCode { get; set; } = "en-US";

        public static Task Start(string taskName, Action action) => Start(taskName, action, CancellationToken.None);

        /// <summary>A token cancelled before the task runs keeps the action from starting.</summary>
        public static Task Start(string taskName, Action action, CancellationToken? token) => Start(taskName, action, token ?? CancellationToken.None, null);

        /// <summary>As above; what the action throws goes to localExceptionHandler when one is given.</summary>
        public static Task Start(string taskName, Action action, CancellationToken token, Action<Exception> localExceptionHandler)
        {
            return Task.Factory.StartNew(() =>
            {
                Log.LogThreadStart(taskName, taskName);
                try
                {
                    if (!string.IsNullOrEmpty(CultureCode))
                        Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo(CultureCode);
                    action();
                }
                catch (Exception ex)
                {
                    Log.Error(LogModule.Thread, "Task " + taskName + " failed: " + ex.Message);
                    localExceptionHandler?.Invoke(ex);
                }
                finally
                {
                    Log.LogThreadEnd(taskName, taskName);
                }
            }, token);
        }
    }
}
