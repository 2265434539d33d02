/*
 * Wraps the Task Scheduler library: creates a task from a TaskDefinition, and deletes, runs or
 * checks for a task by name, with the bool methods reporting success.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Helper
{
    using Microsoft.Win32.TaskScheduler;

    public interface IWindowsTaskScheduler
    {
        bool CreateTask(string taskName, TaskDefinition taskDefinition);

        bool DeleteTask(string taskName);

        void RunTask(string taskName);

        bool TaskExists(string taskName);
    }
}
