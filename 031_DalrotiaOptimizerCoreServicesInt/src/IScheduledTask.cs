/*
 * Describes when a scheduled task runs, through its run times, period, daily time and weekdays,
 * postpone delay and session. It also lets callers start and stop the task and check whether it is
 * running or able to start.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IScheduledTask
    {
        ScheduledTaskType TaskType { get; set; }

        string Name { get; set; }

        DateTime FirstRunDateTime { get; set; }

        DateTime LastRunDateTime { get; set; }

        int Period { get; set; }

        bool PeriodInSec { get; set; }

        TimeSpan ScheduledTime { get; set; }

        DaysOfWeek ScheduledDays { get; set; }

        DateTime NextRunDateTime { get; set; }

        int LastPostponeDelay { get; set; }

        int SessionId { get; set; }

        void Start();

        void Stop();

        bool IsRunning();
        
        bool CanStart();
    }
}
