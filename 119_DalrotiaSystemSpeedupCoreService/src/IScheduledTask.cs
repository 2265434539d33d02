/*
 * Contract for a scheduled task whose timing is held in read-write properties: fixed run times as
 * DateTime, a repeat period with a flag for a seconds unit, a time of day as TimeSpan with days of
 * the week, and a postpone delay. Start, Stop, IsRunning and CanStart control the task, and
 * SessionId ties it to a session.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IScheduledTask
    {
        ScheduledTaskType TaskType
        {
            get;
            set;
        }

        string Name
        {
            get;
            set;
        }

        DateTime FirstRunDateTime
        {
            get;
            set;
        }

        DateTime LastRunDateTime
        {
            get;
            set;
        }

        int Period
        {
            get;
            set;
        }

        bool PeriodInSec
        {
            get;
            set;
        }

        TimeSpan ScheduledTime
        {
            get;
            set;
        }

        DaysOfWeek ScheduledDays
        {
            get;
            set;
        }

        DateTime NextRunDateTime
        {
            get;
            set;
        }

        int LastPostponeDelay
        {
            get;
            set;
        }

        int SessionId
        {
            get;
            set;
        }

        void Start();

        void Stop();

        bool IsRunning();

        bool CanStart();
    }
}
