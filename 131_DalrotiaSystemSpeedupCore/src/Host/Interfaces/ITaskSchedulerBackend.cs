/*
 * Wraps Windows Task Scheduler operations: list all tasks, fetch one by path, register from XML
 * text or a TaskDefinition, and delete by name.
 */
using System.Collections.Generic;
using Microsoft.Win32.TaskScheduler;


namespace Dalrotia.SystemSpeedup.Core.Host.Interfaces
{
    public interface ITaskSchedulerBackend
    {
        IEnumerable<Task> GetAllTasks();
        /// <summary>
        /// Unless the caller passes them, user, password and security descriptor default to null,
        /// and logon defaults to S4U.
        /// </summary>
        Task RegisterTask(string path, string xmlText, TaskCreation createType, string userId = null, string password = null, TaskLogonType logonType = TaskLogonType.S4U, string sddl = null);
        Task GetTask(string taskPath);
        void DeleteTask(string taskName);
        Task RegisterTaskDefinition(string taskPath, TaskDefinition definition);
    }
}
