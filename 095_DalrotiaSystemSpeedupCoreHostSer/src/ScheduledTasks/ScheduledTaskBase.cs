/*
 * Abstract scheduled task holding the scheduling data of IScheduledTask, such as type, first, last
 * and next run times, period and weekdays. Subclasses supply Start, Stop and IsRunning.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
	public abstract class ScheduledTaskBase : IScheduledTask
	{
		public abstract void Start();
		public abstract void Stop();
		public abstract bool IsRunning();

		public ScheduledTaskType TaskType { get; set; }

		public string Name { get; set; }

		public DateTime FirstRunDateTime { get; set; }

		public DateTime LastRunDateTime { get; set; }

		public int Period { get; set; }

		public bool PeriodInSec { get; set; }

		public TimeSpan ScheduledTime { get; set; }

		public DaysOfWeek ScheduledDays { get; set; }

		public DateTime NextRunDateTime { get; set; }

		public int LastPostponeDelay { get; set; }

		public int SessionId { get; set; }

		/// <summary>
		/// Subclasses can override this to refuse a start; by default every start is allowed.
		/// </summary>
		public virtual bool CanStart() { return true; }
	}
}
