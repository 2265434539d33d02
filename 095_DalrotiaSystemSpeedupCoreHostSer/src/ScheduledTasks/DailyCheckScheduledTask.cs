/*
 * Runs once per period as a control task that prunes the scheduler. While the scheduler is
 * disabled, it removes every manual task whose first run time has already passed and which is not
 * currently running. Failures during pruning are logged, and the scheduler is then re-enabled.
 * IsRunning reports true only while Start is executing.
 */
using System;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks
{
    public class DailyCheckScheduledTask : ScheduledTaskBase
    {
        private bool _isRunning;
        private readonly Scheduler _scheduler;

        public DailyCheckScheduledTask(Scheduler scheduler, string taskName)
        {
            _scheduler = scheduler;
            Name = taskName;
            TaskType = ScheduledTaskType.Control;
            // 1.0 * 24 * 60 converts to 1440; the first run is one day after construction.
            Period = Convert.ToInt32(1.0 * 24 * 60);
            FirstRunDateTime = DateTime.Now.AddDays(1);

        }

        public override void Start()
        {
            _isRunning = true;
            _scheduler.Disable();

            try
            {
                // Walking from the last index down means a removal never shifts an index still to
                // be visited. The loop stops at 1, so index 0 is never examined.
                for (var i = _scheduler.Count - 1; i > 0; i--)
                {
                    var task = _scheduler[i];

                    // A task is kept unless it is Manual, its FirstRunDateTime is earlier than
                    // now, and it is not running.
                    if (task.TaskType != ScheduledTaskType.Manual || !(task.FirstRunDateTime < (DateTime.Now)) ||
                        task.IsRunning())
                    {
                        continue;
                    }

                    _scheduler.Remove(task);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Scheduler, "DailyCheckScheduledTask.Start: Tasks updating/cleaning failed: " + e.Message);
            }

            _scheduler.Enable();
            _isRunning = false;
        }

        public override void Stop()
        {

        }

        public override bool IsRunning()
        {
            return _isRunning;
        }
    }
}
