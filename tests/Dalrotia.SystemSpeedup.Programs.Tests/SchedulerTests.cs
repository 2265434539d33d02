using Dalrotia.SystemSpeedup.Core.Host.Services.ScheduledTasks;
using Xunit;

/// <summary>The internal scheduler that the service (076) fills through SchedulerTasks.EnableInternalTasks.</summary>
public class SchedulerTests
{
    // No task: the loop is not started. The first task brings the helper daily-check task; a second task of the same name is ignored.
    [Fact]
    public void Scheduler_starts_only_with_tasks_and_keeps_one_task_per_name()
    {
        var scheduler = new Scheduler();
        Assert.False(scheduler.Enable());
        scheduler.Add(new DisableSilentModeScheduledTask());
        scheduler.Add(new DisableSilentModeScheduledTask());
        Assert.Equal(2, scheduler.Count);
        Assert.NotNull(scheduler["DisableSilentMode"]);
        Assert.False(scheduler.AnyRunning());
    }
}
