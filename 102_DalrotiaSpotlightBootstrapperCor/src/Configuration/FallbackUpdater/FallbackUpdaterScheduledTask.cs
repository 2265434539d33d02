/*
 * Creates and deletes the Fallback Updater's scheduled task through IWindowsTaskScheduler. The
 * task definition is built with the TaskScheduler library. It runs weekly as SYSTEM at the highest
 * run level and executes sc.exe to start the service named by IWindowsService. Delete treats a
 * missing task as already deleted.
 */
using System;
using System.IO;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using Dalrotia.Spotlight.Bootstrapper.Engine.Helper;
using DryIocAttributes;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.FallbackUpdater
{
    [ExportEx(typeof(IFallbackUpdaterScheduledTask))]
    internal class FallbackUpdaterScheduledTask : IFallbackUpdaterScheduledTask
    {
        private readonly IWindowsTaskScheduler _taskScheduler;
        private readonly IEnvironment _environment;
        private readonly IClock _clock;
        private readonly IWindowsService _windowsService;

        public FallbackUpdaterScheduledTask(IWindowsTaskScheduler taskScheduler, IEnvironment environment, IClock clock,
            IWindowsService windowsService)
        {
            _taskScheduler = taskScheduler;
            _environment = environment;
            _clock = clock;
            _windowsService = windowsService;
        }

        public bool Create()
        {
            return _taskScheduler.CreateTask(ProductDefinitions.FallbackUpdaterScheduledTaskName,
                GetScheduledTaskDefinition());
        }

        public bool Delete()
        {
            // A task that does not exist counts as success, so Delete can run repeatedly.
            if (!_taskScheduler.TaskExists(ProductDefinitions.FallbackUpdaterScheduledTaskName))
            {
                return true;
            }

            return _taskScheduler.DeleteTask(ProductDefinitions.FallbackUpdaterScheduledTaskName);
        }

        private TaskDefinition GetScheduledTaskDefinition()
        {
            using (var ts = new TaskService())
            {
                var td = ts.NewTask();
                // The weekday is the one three days after today's date, and runs start no earlier
                // than one day from now. Example: created on a Monday, the task fires on
                // Thursdays, first on that same week's Thursday, because the start boundary is
                // Tuesday.
                var weeklyTrigger = new WeeklyTrigger { DaysOfWeek = ((DayOfWeek)_clock.Now.Date.AddDays(3).DayOfWeek).ToDaysOfTheWeek(), StartBoundary = _clock.Now.AddDays(1) };
                td.Triggers.Add(weeklyTrigger);

                td.Principal.Id = "Author";
                td.Principal.UserId = "S-1-5-18"; // NT AUTHORITY\SYSTEM
                td.Principal.RunLevel = TaskRunLevel.Highest;

                // Battery state never blocks or stops the task, the task cannot be
                // hard-terminated, and a missed run starts as soon as possible.
                td.Settings.DisallowStartIfOnBatteries = false;
                td.Settings.StopIfGoingOnBatteries = false;
                td.Settings.AllowHardTerminate = false;
                td.Settings.StartWhenAvailable = true;

                var executablePath = Path.Combine(_environment.SystemDirectory, "sc.exe");
                // After the service name, Delayed=false is passed through to sc.exe unchanged.
                var executableArguments = "start " + _windowsService.Name + " Delayed=false";

                var action = new ExecAction(executablePath, executableArguments, null);
                td.Actions.Add(action);
                // Ties the actions to the principal with Id "Author" set above, so sc.exe runs as
                // SYSTEM.
                td.Actions.Context = td.Principal.Id;

                return td;
            }
        }
    }
}
