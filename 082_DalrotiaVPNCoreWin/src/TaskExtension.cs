/*
 * Lets a caller start a task without awaiting it and still log its failure; CatchAll returns at
 * once.
 */
using Serilog;
using System.Threading.Tasks;

namespace Dalrotia.VPN.Core.Win
{
    public static class TaskExtension
    {
        public static void CatchAll(this Task task)
        {
            task.ContinueWith(t =>
            {
                // Cancelled tasks are not logged.
                if (task.IsFaulted)
                {
                    Log.Warning(task.Exception, "Task failed.");
                }
            });
        }
    }
}
