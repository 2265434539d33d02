#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

#endregion

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class Scheduler
    {
        #region Private methods / fields

        /// <summary>
        /// Helper task name
        /// </summary>
        private const string HelperTaskName = "SchedulerHelper";

        #region Private methods
        #endregion

        #region Private fields

        // Lock to ensure thread-safety
        //      SECURITY: System.Object used as lock object is considered bad practice. Use System.Object only if its instance is not accessible outside the class where it is used.
        private readonly object _locker = new object();

        /// <summary>
        /// List of scheduled tasks
        /// </summary>
        private readonly List<IScheduledTask> _tasks = new List<IScheduledTask>();

        /// <summary>
        /// Tells if the scheduler is running or not
        /// </summary>
        private bool _isRunning;

        /// <summary>
        /// Tells if the scheduler did a stop or not
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Postponed due to overdue
        /// </summary>
        private int _nextOverdueTaskDelay;

        /// <summary>
        /// Postpone delay for overdue tasks
        /// </summary>
        private int _postponeDelay = 30;

        #endregion

        #endregion

        #region Public methods / fields

        public int PostponeDelay
        {
            get { return _postponeDelay; }
            set { _postponeDelay = value; }
        }

        /// <summary>
        /// Days of week.
        /// </summary>
        /// <param name="dayOfWeek"></param>
        public static DaysOfWeek GetDaysOfWeek(DayOfWeek dayOfWeek)
        {
            if (dayOfWeek == DayOfWeek.Monday)
            {
                return DaysOfWeek.Monday;
            }
            if (dayOfWeek == DayOfWeek.Sunday)
            {
                return DaysOfWeek.Sunday;
            }
            // DayOfWeek counts Sunday as 0, which is handled above; Tuesday gives 2^1 = 2,
            // Saturday 2^5 = 32.
            return (DaysOfWeek) Math.Pow(2, (int) dayOfWeek - 1);
        }

        /// <summary>
        /// Tells if today is a given scheduled day.
        /// </summary>
        /// <param name="scheduledDays"></param>
        /// <returns></returns>
        public static bool IsScheduledDay(DaysOfWeek scheduledDays)
        {
            var actualDays = GetDaysOfWeek(DateTime.Now.DayOfWeek);

            // True when today's flag bit is in scheduledDays, for example Tuesday (2) against
            // Monday|Tuesday (3) gives 2 > 0.
            return (Convert.ToInt32(actualDays) & Convert.ToInt32(scheduledDays)) > 0;
        }

        /// <summary>
        /// Updates the NextRunDateTime of the given/added task based to TaskType and Period.
        /// </summary>
        /// <param name="task">Task instance</param>
        private void UpdateNextRunDateTime(IScheduledTask task)
        {
            switch (task.TaskType)
            {
                case ScheduledTaskType.RunOnce:
                    // Task was already executed, skip setting NextRunDateTime
                    if (task.LastRunDateTime != DateTime.MinValue)
                    {
                        return;
                    }

                    // Verify if a NextRunDateTime was not already set,
                    // which is the case of a MergeScan task that was scheduled
                    // to be executed sometime after
                    if (task.NextRunDateTime == DateTime.MinValue)
                    {
                        // round seconds
                        task.NextRunDateTime = task.FirstRunDateTime.RoundToSeconds();
                    }
                    break;

                case ScheduledTaskType.Periodic:
                    // Task will be executed in future, skip updating
                    if (task.NextRunDateTime > DateTime.Now)
                    {
                        return;
                    }

                    // Calculate next runtime
                    if (task.NextRunDateTime == DateTime.MinValue)
                    {
                        task.NextRunDateTime = task.FirstRunDateTime.RoundToSeconds();
                    }
                    else if (!task.PeriodInSec)
                    {
                        // Period is in minutes unless PeriodInSec is set, for example 1440 minutes
                        // gives one day.
                        task.NextRunDateTime = task.NextRunDateTime.AddMinutes(task.Period).RoundToSeconds();
                    }
                    else
                    {
                        task.NextRunDateTime = task.NextRunDateTime.AddSeconds(task.Period).RoundToSeconds();
                    }
                    break;
                case ScheduledTaskType.Weekly:

                    if (IsScheduledDay(task.ScheduledDays) && DateTime.Today + task.ScheduledTime > DateTime.Now)
                    {
                        task.NextRunDateTime = DateTime.Today + task.ScheduledTime;
                    }
                    else
                    {
                        // MaxValue parks the task for days it is not scheduled, or once today's
                        // time has passed; it is worked out again on the next refresh.
                        task.NextRunDateTime = DateTime.MaxValue;
                    }
                    break;

            }
            // Catch any task that needs to be postponed
            if (task.NextRunDateTime < DateTime.Now)
            {
                // This task is overdue
                if (task.LastPostponeDelay > 0)
                {
                    // A task postponed again waits one second longer each time until it actually
                    // starts, which resets LastPostponeDelay to 0.
                    task.LastPostponeDelay++;
                }
                else
                {
                    task.LastPostponeDelay = PostponeDelay;
                }

                _nextOverdueTaskDelay += task.LastPostponeDelay;
                task.NextRunDateTime = DateTime.Now.AddSeconds(_nextOverdueTaskDelay).RoundToSeconds();
            }
        }

        /// <summary>
        /// Enable scheduler
        /// </summary>
        /// <returns>False if thread already running or no tasks are in scheduler</returns>
        public bool Enable()
        {
            // Without any task there is nothing to wait for, so the loop is not started.
            if (Count == 0)
            {
                return false;
            }

            if (_isRunning)
            {
                Log.Error(LogModule.Host, "Scheduler.Enable: thread is already running");
                return false;
            }

            _isRunning = true;
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            TaskFactory.Start("Scheduler.Enable", () =>
            {
                _nextOverdueTaskDelay = 0;

                // Init 'next run' times
                lock (_locker)
                {
                    foreach (var task in _tasks)
                    {
                        UpdateNextRunDateTime(task);
                    }
                }

                // Wait for next task
                while (true)
                {
                    var curTaskTime = DateTime.Now;
                    var nextTaskTime = DateTime.MaxValue;

                    lock (_locker)
                    {
                        foreach (var task in _tasks)
                        {
                            // Only future times count; tasks that are due now were already pushed
                            // forward by UpdateNextRunDateTime.
                            if (task.NextRunDateTime < nextTaskTime)
                            {
                                if (task.NextRunDateTime > curTaskTime)
                                {
                                    nextTaskTime = task.NextRunDateTime;
                                }
                            }
                        }
                    }

                    // Find tasks for current time
                    List<IScheduledTask> toRun;
                    lock (_locker)
                    {
                        // Every task sharing the earliest time runs together; if no task is in the
                        // future, nextTaskTime stays MaxValue and nothing matches.
                        toRun = _tasks.Where(item => (item.NextRunDateTime == nextTaskTime)).ToList();
                    }

                    if (nextTaskTime > curTaskTime)
                    {
                        // WaitOne takes a timeout below Int32.MaxValue milliseconds, about 24.8
                        // days, so longer waits are skipped and checked again on the next pass.
                        if ((nextTaskTime - curTaskTime).TotalMilliseconds < Int32.MaxValue)
                        {
                            var toSleep = nextTaskTime - curTaskTime;
                            Log.Verbose(LogModule.Host, "Scheduler.Enable: Waiting for next task: " + toSleep);
                            var cancelled = cancellationToken.WaitHandle.WaitOne(toSleep);
                            if (cancelled)
                            {
                                // Cancelled
                                return;
                            }

                            // Start tasks  
                            try
                            {
                                foreach (var task in toRun)
                                {
                                    // A task still running from its previous start, or one whose
                                    // CanStart is false, is skipped for this time slot.
                                    if (!task.IsRunning() && task.CanStart())
                                    {
                                        var curTask = task; // local variable to help closure 
                                        Log.Verbose(LogModule.Host,
                                                    "Scheduler.Enable: Starting scheduled task: " + task.Name);
                                        TaskFactory.Start("Scheduler.Enable start task: " + task.Name, () =>
                                        {
                                            // LastRunDateTime is set before Start, so a RunOnce
                                            // task is not rescheduled even if Start fails.
                                            curTask.LastRunDateTime = DateTime.Now.RoundToSeconds();
                                            curTask.LastPostponeDelay = 0;
                                            curTask.Start();
                                        });
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                Log.Error(LogModule.Host, "Scheduler.Enable: task starting failed: " + e.Message);
                            }
                        }
                    }
                    // The loop exits when cancellation is signalled during this wait or during
                    // the wait for the next task.
                    if (cancellationToken.WaitHandle.WaitOne(1000)) // execute this loop every second
                    {
                        return;
                    }
                    // Reset so the postpone offsets do not keep growing from one pass to the next.
                    _nextOverdueTaskDelay = 0; // reset overdue postpone counter

                    // Refresh - maybe new tasks appeared
                    lock (_locker)
                    {
                        foreach (var task in _tasks)
                        {
                            UpdateNextRunDateTime(task);
                        }
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Disable scheduler
        /// </summary>
        public void Disable()
        {
            if (_isRunning)
            {
                if (_cancellationTokenSource != null)
                {
                    _cancellationTokenSource.Cancel();
                }
                _isRunning = false;
            }
        }

        /// <summary>
        /// Add an instance of a scheduled task
        /// </summary>
        /// <param name="task"></param>
        public void Add(IScheduledTask task)
        {
            lock (_locker)
            {
                if (_tasks.Any(item => String.Equals(item.Name, task.Name)))
                {
                    return;
                }
            }

            // The loop reads the task list only at startup and on each pass, so it is stopped and
            // restarted around the add when it was running.
            var wasRunning = _isRunning;
            Disable();

            lock (_locker)
            {
                // The first task we add is a helper one to guarantee that scheduler runs forever
                if (_tasks.Count == 0)
                {
                    // The helper is added once, ahead of the first real task, and keeps a task in
                    // the list so the scheduler loop has something to wait for.
                    var dailyCheck = new DailyCheckScheduledTask(this, HelperTaskName);
                    _tasks.Add(dailyCheck);
                }

                _tasks.Add(task);
            }

            if (wasRunning)
            {
                Enable();
            }
        }

        /// <summary>
        /// Remove an execution of a scheduled task
        /// </summary>
        /// <param name="task"></param>
        public void Remove(IScheduledTask task)
        {
            lock (_locker)
            {
                _tasks.Remove(task);
            }
        }

        /// <summary>
        /// If anything is running
        /// </summary>
        public bool AnyRunning()
        {
            lock (_locker)
            {
                // The helper task is left out, so only real work counts as running.
                return _tasks.Any(task => (task.IsRunning() && !task.Name.Equals(HelperTaskName)));
            }
        }

        /// <summary>
        /// Remove all tasks
        /// </summary>
        public void RemoveAll()
        {
            lock (_locker)
            {
                _tasks.Clear();
            }
        }

        /// <summary>
        /// Stops all running tasks
        /// </summary>
        public void StopAll()
        {
            lock (_locker)
            {
                foreach (var task in _tasks)
                {
                    if (task.IsRunning() && !task.Name.Equals(HelperTaskName))
                    {
                        task.Stop();
                    }
                }
            }
        }

        public int Count
        {
            get { return _tasks.Count; }
        }

        /// <summary>
        /// Task instance by index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public IScheduledTask this[int index]
        {
            get
            {
                lock (_locker)
                {
                    if (index < 0 || index >= _tasks.Count)
                    {
                        throw new IndexOutOfRangeException(
                            string.Format("Task index {0} out of total {1}", index, _tasks.Count - 1));
                    }
                    return _tasks[index];
                }
            }
        }

        /// <summary>
        /// Task instance by name
        /// </summary>
        public IScheduledTask this[string name]
        {
            get { lock (_locker) { return _tasks.FirstOrDefault(item => String.Equals(item.Name, name)); } }
        }

        #endregion
    }
}
