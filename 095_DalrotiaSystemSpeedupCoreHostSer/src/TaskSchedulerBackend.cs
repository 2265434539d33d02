/*
 * Wraps the Task Scheduler library for the local machine. Each method opens its own TaskService,
 * does one operation and disposes it, so no connection or state is kept between calls.
 * Registration and deletion go through the root folder, so paths and names are relative to it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class TaskSchedulerBackend : ITaskSchedulerBackend
    {
        public IEnumerable<Task> GetAllTasks()
        {
            using (var service = new TaskService())
            {
                // The tasks are collected into a list before the service is disposed, so callers
                // can enumerate the result later.
                return service.AllTasks.ToList();
            }
        }

        public Task RegisterTask(string path, string xmlText, TaskCreation createType, string userId = null, string password = null,
            TaskLogonType logonType = TaskLogonType.S4U, string sddl = null)
        {
            using (var service = new TaskService())
            {
                // createType decides whether to create a task, update one, or do either, under the
                // given path. The logon type defaults to S4U.
                return service.RootFolder.RegisterTask(path, xmlText, createType, userId, password, logonType, sddl);
            }
        }

        public Task GetTask(string taskPath)
        {
            using (var service = new TaskService())
            {
                return service.GetTask(taskPath);
            }
        }

        public void DeleteTask(string taskName)
        {
            using (var serice = new TaskService())
            {
                // The true argument makes the library throw when no task has that name, instead of
                // ignoring it.
                serice.RootFolder.DeleteTask(taskName, true);
            }
        }

        public Task RegisterTaskDefinition(string taskPath, TaskDefinition definition)
        {
            using (var serice = new TaskService())
            {
                return serice.RootFolder.RegisterTaskDefinition(taskPath, definition);
            }
        }
    }
}
