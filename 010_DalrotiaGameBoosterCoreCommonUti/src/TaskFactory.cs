/*
 * Runs named work items on a new thread or a Task and wraps each run in start and end log entries,
 * a shared culture setting and exception routing. Every Start overload records call-site details
 * in a ThreadInfo before the work is scheduled. The work then runs through execute on the worker.
 * execute applies the culture, dispatches the stored delegate, and sends any exception to the
 * per-call handler if one was given, otherwise to the static OnTaskException event.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Dalrotia.GameBooster.Core.CommonUtils
{
    public class TaskFactory
    {
        public delegate void TaskExceptionEventHandler(string taskName, Exception ex);

        /// <summary>
        /// Shared by all workers and created lazily by SetCultureInfo, so a later change to
        /// CultureCode has no effect once this is set.
        /// </summary>
        private static System.Globalization.CultureInfo _cultureInfo = null;
        public static string CultureCode { get; set; } = "en-US";
        
        static TaskFactory()
        {
        }

        /// <summary>
        /// Creates a dedicated Thread so that a priority can be set and returns it already started,
        /// unlike the other overloads, which return Tasks from the default factory.
        /// </summary>
        public static Thread Start(string taskName, ThreadPriority priority, Action action, Action<Exception> localExceptionHandler = null)
        {
            var threadInfo = new ThreadInfo(taskName, action, null, localExceptionHandler);
            var thread = new Thread(() => {
                execute(threadInfo);
            }) { Priority = priority };
            thread.Start();
            return thread;
        }

        public static Task Start(string taskName, Action action, Action<Exception> localExceptionHandler = null)
        {
            var threadInfo = new ThreadInfo(taskName, action, null, localExceptionHandler);
            return Task.Factory.StartNew(() => {
                execute(threadInfo);
            });
        }

        // Task with CancellationToken
        public static Task Start(string taskName, Action action, CancellationToken token, Action<Exception> localExceptionHandler = null)
        {
            // The token is only passed to StartNew, so it can keep the task from starting but is
            // not handed to the action.
            var threadInfo = new ThreadInfo(taskName, action, null, localExceptionHandler);
            return Task.Factory.StartNew(() => {
                execute(threadInfo);
            }, token);
        }


        public static Task Start(string taskName, Action<object> action, object obj, CancellationToken token, Action<Exception> localExceptionHandler = null)
        {
            var threadInfo = new ThreadInfo(taskName, action, obj, localExceptionHandler);
            // The lambda ignores the state StartNew passes in and reads the same object from
            // ThreadInfo.ActionParameter instead.
            return Task.Factory.StartNew((object _) => {
                execute(threadInfo);
            }, obj, token);
        }

        // Task with TaskCreationOptions (e.g. LongRunning)
        public static Task Start(string taskName, Action action, CancellationToken token, TaskCreationOptions options, TaskScheduler scheduler, Action<Exception> localExceptionHandler = null)
        {
            // The options and scheduler go straight to StartNew, for example LongRunning for a
            // loop that should not hold a pool thread.
            var threadInfo = new ThreadInfo(taskName, action, null, localExceptionHandler);
            return Task.Factory.StartNew(() => {
                execute(threadInfo);
            }, token, options, scheduler);
        }

        private static void execute(ThreadInfo info)
        {
            Log.LogThreadStart(info.CallerMethodName, info.TaskName + " (from thread: " + info.CallerThreadId + ")");
            SetCultureInfo();
            try
            {
                // An Action<object> is called with the stored parameter, and anything else is cast
                // to a parameterless Action.
                if (info.Action is Action<object>)
                {
                    ((Action<object>)info.Action)(info.ActionParameter);
                }
                else
                {
                    ((Action)info.Action)();
                }
            }
            catch (Exception ex)
            {
                Log.Error(LogModule.General, "(" + info.CallerMethodName + ") Exception in Task (from thread " + info.CallerThreadId + ") " + info.TaskName + ": " + ex.Message);
                // Only one handler runs. The per-call handler takes precedence, and the global
                // event is raised only when no handler was supplied.
                if (info.LocalExceptionHandler != null)
                {
                    info.LocalExceptionHandler(ex);
                }
                else if (OnTaskException != null)
                {
                    OnTaskException(info.TaskName, ex);
                }
            }
            // Runs after both normal completion and a handled exception, so every start entry is
            // paired with an end entry.
            Log.LogThreadEnd(info.CallerMethodName, info.TaskName);
        }
        
        private static void SetCultureInfo()
        {
            try
            {
                // An unknown culture code throws here and the catch swallows it, which leaves the
                // field null, so creation is retried on every task and the thread keeps its
                // current culture.
                if (_cultureInfo == null && !string.IsNullOrEmpty(CultureCode))
                {
                    _cultureInfo = new System.Globalization.CultureInfo(CultureCode);
                }
                if (_cultureInfo != null)
                {
                    Thread.CurrentThread.CurrentCulture = _cultureInfo;
                    Thread.CurrentThread.CurrentUICulture = _cultureInfo;
                }
            }
            catch
            { }
        }

        public static event TaskExceptionEventHandler OnTaskException;

        private class ThreadInfo
        {
            public ThreadInfo(string taskName, object action, object parameter, Action<Exception> localExceptionHandler)
            {
                this.TaskName = taskName;
                this.Action = action;
                this.ActionParameter = parameter;
                this.LocalExceptionHandler = localExceptionHandler;

                // Frame 1 skips this constructor's own frame, so it is the method that created the
                // ThreadInfo.
                var stackTrace = new StackFrame(1);
                this.CallerMethodName = stackTrace.GetMethod().ReflectedType.Name + "." + stackTrace.GetMethod().Name;
                // Formatted as eight hex digits, for example managed thread id 26 becomes
                // 0000001A.
                this.CallerThreadId = Thread.CurrentThread.ManagedThreadId.ToString("X8");
            }

            public object Action { get; private set; }

            public object ActionParameter { get; private set; }

            public Action<Exception> LocalExceptionHandler { get; private set; }

            public string TaskName { get; private set; }

            public string CallerThreadId { get; private set; }

            public string CallerMethodName { get; private set; }
        }
    }
}
