/*
 * Three scheduler messages: full task details for adding a task, a name for stopping one, and a
 * name plus a stop flag for removing one.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;
    using Infrastructure.Communication.Interface;


    [Serializable]
    public class ScheduledTaskArgs : Message
    {
        public ScheduledTaskId TaskId { get; set; }
        public int SessionId { get; set; }
        public ScheduledTaskType TaskType { get; set; }

        public string Name { get; set; }
        public DateTime FirstRunDateTime { get; set; }

        public int Period { get; set; }
        public bool PeriodInSec { get; set; }

        public TimeSpan ScheduledTime { get; set; }
        public DaysOfWeek ScheduledDays { get; set; }
    }

    [Serializable]
    public class ScheduledTaskNameArgs : Message
    {
        public ScheduledTaskNameArgs(){}
        /// <summary>
        /// Builds the message from a name in one step; the parameterless constructor leaves Name
        /// null.
        /// </summary>
        public ScheduledTaskNameArgs(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
    }

    [Serializable]
    public class ScheduledTaskRemoveArgs : Message
    {
        /// <summary>
        /// Sets StopBeforeRemove to false explicitly, the same value a bool gets by default, so the
        /// flag stays off unless the caller sets it.
        /// </summary>
        public ScheduledTaskRemoveArgs()
        {
            StopBeforeRemove = false;
        }
        public string Name { get; set; }
        public bool StopBeforeRemove { get; set; }
    }
}
