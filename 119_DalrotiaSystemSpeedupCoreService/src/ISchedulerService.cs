/*
 * Scheduler contract that switches scheduling on and off, adds, stops and removes named tasks, and
 * stops or removes all tasks at once. Yes/no queries answer with BoolResponse rather than a plain
 * bool.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using Infrastructure.Communication.Interface;

    #region SchedulerService Interface.

    public interface ISchedulerService
    {
        DefaultResponse Disconnect();

        DefaultResponse Enable();

        DefaultResponse Disable();

        BoolResponse IsEnabled();

        DefaultResponse AddTask(ScheduledTaskArgs args);

        DefaultResponse StopTask(ScheduledTaskNameArgs args);

        DefaultResponse RemoveTask(ScheduledTaskRemoveArgs args);

        BoolResponse IsAnyTaskRunning();

        DefaultResponse StopAllTasks();

        DefaultResponse RemoveAllTasks();

        DefaultResponse Refresh();
    }

    #endregion
}
