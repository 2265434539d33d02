/*
 * Keeps Windows Task Scheduler logon tasks in step with startup entries whose state is or was
 * delayed. Update sorts entries into removals and additions. Remove and Add each rebuild the
 * shared _taskDefList through CreateTaskDefinitions, which groups one definition per entry under a
 * user key. For each key they read that user's folder, keep the existing tasks whose first action
 * path is not in the list, delete every task, and register the result again as 1, 2, 3 and so on.
 * Add registers the new definitions followed by the kept ones, while Remove registers only the
 * kept ones. Clear deletes the user folders, the delayed startup folder and the two fixed-name
 * tasks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32.TaskScheduler;

namespace Dalrotia.SystemSpeedup.Core.Host.Library
{
    /// <summary>
    /// Mirrors delayed startup items as logon tasks under "Dalrotia\System Speedup\Delayed
    /// Startup\&lt;user&gt;". Tasks are named 1..n, and each later task's logon delay is longer.
    /// </summary>
    public class ScheduledStartup
    {
        public const string TestTaskName = "TestScheduler";
        public const string TrayIconTaskName = "SpeedupSysTray";
        private const string DescriptionTemplate = "Delayed startup list for {0}";
        /// <summary>
        /// StartDelay is the first logon delay Add assigns, and TasksInterval is added after each
        /// task it registers.
        /// </summary>
        private const int StartDelay = 60;   // seconds
        private const int TasksInterval = 2; // seconds

        /// <summary>
        /// SpeedupFolder holds the test and tray tasks directly, while the per-user folders sit one
        /// level lower, under DelayedStartup.
        /// </summary>
        private const string SpeedupFolder = @"Dalrotia\System Speedup";
        private const string DelayedStartup = @"Delayed Startup";

        private readonly TaskService _taskService;
        /// <summary>
        /// Holds the per-user lists built by the last CreateTaskDefinitions call, keyed by user
        /// name. Machine-wide entries use "All users" and the test and tray programs use "". The
        /// dictionary is cleared at the start of every build, so Remove and Add each see only their
        /// own items.
        /// </summary>
        private readonly Dictionary<string, List<TaskDefinition>> _taskDefList;
        /// <summary>
        /// True only when the task service opened and the delayed startup folder was found or
        /// created without an exception. Update and Clear return false otherwise, and the finalizer
        /// disposes the service only in this case.
        /// </summary>
        private readonly bool _initialized;

        public ScheduledStartup()
        {
            try
            {
                _taskService = new TaskService();
                string path = Path.Combine(SpeedupFolder, DelayedStartup);
                // The folder is looked up first and created only when absent, so the constructor
                // works both on a fresh machine and on later runs.
                TaskFolder taskFolder = _taskService.GetFolder(path) ??
                                        _taskService.RootFolder.CreateFolder(path, null, true);
                if (taskFolder == null)
                {
                    _taskService.Dispose();
                    return;
                }
                // The folder object only proves that the folder exists; Add and Remove fetch their
                // own folders by path.
                taskFolder.Dispose();

                _taskDefList = new Dictionary<string, List<TaskDefinition>>();
                _initialized = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Hostlibrary, "Can't initialize ScheduledStartup, error = " + e.Message);
            }

        }

        ~ScheduledStartup()
        {
            if (_initialized)
                _taskService.Dispose();
        }

        /// <summary>
        /// Creates an empty definition, files it under the user's key and returns it so the caller
        /// can add an action. A null name becomes the key "All users" while "" stays "", yet both
        /// take the group branch below because the test is IsNullOrEmpty. A named user gets an
        /// interactive-token principal.
        /// </summary>
        private TaskDefinition NewTaskDefinition(string userName)
        {
            string user = userName ?? "All users";
            string description = string.Format(DescriptionTemplate, user);

            if (!_taskDefList.ContainsKey(user))
                _taskDefList.Add(user, new List<TaskDefinition>());

            TaskDefinition taskDef = _taskService.NewTask();

            if (string.IsNullOrEmpty(userName))
            {
                taskDef.Principal.GroupId = "S-1-5-11"; //Authenticated Users
                taskDef.Principal.LogonType = TaskLogonType.Group;
            }
            else
            {
                taskDef.Principal.UserId = userName;
                taskDef.Principal.LogonType = TaskLogonType.InteractiveToken;
            }

            taskDef.RegistrationInfo.Author = "Dalrotia System Speedup";
            taskDef.RegistrationInfo.Description = description;
            // These settings run a missed logon start later, put no time limit on the program,
            // allow battery power and let instances run side by side.
            taskDef.Settings.StartWhenAvailable = true;
            taskDef.Settings.ExecutionTimeLimit = TimeSpan.Zero;
            taskDef.Settings.DisallowStartIfOnBatteries = false;
            taskDef.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
            taskDef.Triggers.Add(new LogonTrigger { UserId = userName });

            _taskDefList[user].Add(taskDef);
            return taskDef;
        }

        /// <summary>
        /// Extracts the executable from a command line. With a leading quote it returns the text
        /// between the quotes: "C:\p\a.exe" /s gives C:\p\a.exe, "" /s gives an empty string, and
        /// an unclosed quote returns the whole trimmed command. Unquoted, the first token is used
        /// only if that file exists, so for C:\Program Files\a.exe the token C:\Program is missing
        /// and the whole command comes back.
        /// </summary>
        private string GetPath(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return cmd;
            cmd = cmd.Trim();
            if (cmd[0] == '\"')
            {
                int pos = cmd.IndexOf('\"', 1);
                if (pos > 1)
                    return cmd.Substring(1, pos-1);
                if (pos == 1) // empty path
                    return "";
                
                return cmd;
            }

            int index = cmd.IndexOf(' ');
            if (index < 0)
                return cmd;
            string path = cmd.Substring(0, index);
            if (! File.Exists(path))
                return cmd;

            return path;
        }

        /// <summary>
        /// Returns the text after the first space found from the path's last-but-one character
        /// onward. For "C:\p\a.exe" /s the path has 10 characters, so the search starts at index 9,
        /// passes the closing quote at 11, finds the space at 12 and returns /s. When GetPath
        /// returned the whole command, no space follows it and the result is null.
        /// </summary>
        private string GetArguments(string cmd)
        {
            if (string.IsNullOrEmpty(cmd))
                return cmd;

            cmd = cmd.Trim();
            string path = GetPath(cmd);

            int index = cmd.IndexOf(' ', path.Length - 1);
            if (index <= 0)
                return null;

            return cmd.Substring(index + 1);
        }

        /// <summary>
        /// Rebuilds _taskDefList with one definition per non-service item. Each definition holds an
        /// exec action with the quoted path and the arguments taken from Location. Only
        /// current-user autorun and startup entries keep their user; the others share "All users".
        /// Plain Startup entries named like the test or tray task move to the "" key, which Add
        /// handles separately.
        /// </summary>
        private void CreateTaskDefinitions(List<StartupItem> items)
        {
            _taskDefList.Clear();
            foreach (StartupItem startupItem in items)
            {
                if (startupItem.Type == EntryType.Service)
                    continue;

                string path = GetPath(startupItem.Location);
                string arguments = GetArguments(startupItem.Location);
                var action = new ExecAction("\"" + path + "\"", arguments, null);
                string user = (startupItem.Type == EntryType.AutorunCurrent
                               || startupItem.Type == EntryType.StartupCurrent) ? startupItem.User : null;

                if (startupItem.Type == EntryType.Startup)
                {
                    if (startupItem.Name.Equals(TestTaskName) || startupItem.Name.Equals(TrayIconTaskName))
                        user = "";
                }

                TaskDefinition taskDefinition = NewTaskDefinition(user);
                // Each item gets a fresh definition, so this action is its first one, which
                // TaskDefEquals and Add read as Actions[0].
                if (! taskDefinition.Actions.Any(action.Equals))
                    taskDefinition.Actions.Add(action);
            }
        }

        /// <summary>
        /// Deletes each task directly in the folder but leaves the folder and any subfolders in
        /// place.
        /// </summary>
        private void RemoveAllTasks(TaskFolder taskFolder)
        {
            foreach (Task task in taskFolder.Tasks)
                taskFolder.DeleteTask(task.Name, true);
        }

        /// <summary>
        /// Treats two definitions as the same entry when their first actions have the same
        /// executable path. Arguments, triggers and task names are ignored.
        /// </summary>
        private bool TaskDefEquals(TaskDefinition taskDef1, TaskDefinition taskDef2)
        {
            var action1 = (ExecAction)taskDef1.Actions[0];
            var action2 = (ExecAction)taskDef2.Actions[0];
            return action1.Path.Equals(action2.Path);
        }

        /// <summary>
        /// Registers tasks for entries that should be delayed. If a user folder already exists, its
        /// tasks whose path is not among the new definitions are appended after them. The folder is
        /// then emptied and everything is registered again with fresh names and delays, so kept
        /// tasks are renumbered and retimed too. Any exception skips the remaining users, is logged
        /// and yields false.
        /// </summary>
        private bool Add(List<StartupItem> items)
        {
            try
            {
                Log.Info(LogModule.Hostlibrary, string.Format("Add {0} scheduled startup items", items.Count), false);
                CreateTaskDefinitions(items);

                int startDelay = StartDelay;
                foreach (string user in _taskDefList.Keys)
                {
                    // The "" key never gets a delayed user folder: its definitions replace
                    // fixed-name tasks directly in SpeedupFolder and use up no delay.
                    if ("".Equals(user)) // test or tray icon program
                    {
                        var taskFolder = _taskService.GetFolder(SpeedupFolder) ??
                            _taskService.RootFolder.CreateFolder(SpeedupFolder, null, true);

                        foreach (TaskDefinition def in _taskDefList[user])
                        {
                            // Definitions are matched by the executable file name inside the
                            // action path, so a "" definition that matches neither name is not
                            // registered. The old task is deleted first, and false lets a missing
                            // task pass.
                            if (((ExecAction)def.Actions[0]).Path.Contains("Dalrotia.SystemSpeedup.Core.Common.Starter.exe"))
                            {
                                taskFolder.DeleteTask(TestTaskName, false);
                                taskFolder.RegisterTaskDefinition(TestTaskName, def);
                            }
                            if (((ExecAction)def.Actions[0]).Path.Contains("Dalrotia.SystemSpeedup.UI.Systray.exe"))
                            {
                                taskFolder.DeleteTask(TrayIconTaskName, false);
                                taskFolder.RegisterTaskDefinition(TrayIconTaskName, def);
                            }
                        }
                        continue;
                    }

                    string path = Path.Combine(SpeedupFolder, DelayedStartup, user);
                    TaskFolder taskFolder0 = _taskService.GetFolder(path);
                    if (taskFolder0 != null)
                    {
                        // Definitions are collected before RemoveAllTasks empties the folder,
                        // because they can only be read while the tasks still exist.
                        var notFound = new List<TaskDefinition>();
                        foreach (Task task in taskFolder0.Tasks)
                        {
                            if (!_taskDefList[user].Any(taskDef => TaskDefEquals(taskDef, task.Definition)))
                                notFound.Add(task.Definition);
                        }
                        if (notFound.Any())
                            _taskDefList[user].AddRange(notFound);

                        RemoveAllTasks(taskFolder0);
                    }
                    else
                        taskFolder0 = _taskService.RootFolder.CreateFolder(path, null, true);

                    // Names restart at 1 for each user, but startDelay keeps growing across users.
                    // For example, a first user with three tasks gets 60, 62 and 64 seconds, and
                    // the next user starts at 66.
                    int number = 1;
                    foreach (TaskDefinition taskDefinition in _taskDefList[user])
                    {
                        ((LogonTrigger)taskDefinition.Triggers[0]).Delay = new TimeSpan(0, 0, startDelay);
                        taskFolder0.RegisterTaskDefinition((number).ToString(), taskDefinition);
                        number += 1;
                        startDelay += TasksInterval;
                    }
                    taskFolder0.Dispose();
                }

            }
            catch (Exception e)
            {
                Log.Error(LogModule.Hostlibrary, "Can't add startup items to scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes tasks for entries that are no longer delayed. Folder tasks whose path matches an
        /// item are dropped, and the rest are registered again as 1..n with their existing
        /// triggers, so their delays are not recomputed. A missing user folder is created and left
        /// empty.
        /// </summary>
        private bool Remove(List<StartupItem> items)
        {
            try
            {
                Log.Info(LogModule.Hostlibrary, string.Format("Remove {0} scheduled startup items", items.Count), false);
                CreateTaskDefinitions(items);

                foreach (string user in _taskDefList.Keys)
                {
                    string path = Path.Combine(SpeedupFolder, DelayedStartup, user);
                    TaskFolder taskFolder = _taskService.GetFolder(path);
                    var notFound = new List<TaskDefinition>();
                    if (taskFolder != null)
                    {
                        foreach (Task task in taskFolder.Tasks)
                        {
                            if (!_taskDefList[user].Any(taskDef => TaskDefEquals(taskDef, task.Definition)))
                                notFound.Add(task.Definition);
                        }
                        RemoveAllTasks(taskFolder);
                    }
                    else
                        taskFolder = _taskService.RootFolder.CreateFolder(path, null, true);

                    if (notFound.Any())
                    {
                        int number = 1;
                        foreach (TaskDefinition taskDefinition in notFound)
                        {
                            taskFolder.RegisterTaskDefinition((number).ToString(), taskDefinition);
                            number += 1;
                        }
                    }
                    taskFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Hostlibrary, "Can't remove startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties and deletes each user subfolder, then deletes the delayed startup folder and
        /// both fixed-name tasks from SpeedupFolder. The false arguments let absent tasks pass.
        /// </summary>
        private bool RemoveAll()
        {
            try
            {
                var taskFolder = _taskService.GetFolder(Path.Combine(SpeedupFolder, DelayedStartup));
                if (taskFolder != null)
                {
                    foreach (var subFolder in taskFolder.SubFolders)
                    {
                        // Tasks are deleted first, so the subfolder is empty when DeleteFolder
                        // runs.
                        RemoveAllTasks(subFolder);
                        taskFolder.DeleteFolder(subFolder.Name, true);
                    }
                    taskFolder.Dispose();
                }
                taskFolder = _taskService.GetFolder(SpeedupFolder);
                if (taskFolder != null)
                {
                    taskFolder.DeleteFolder(DelayedStartup, true);
                    taskFolder.DeleteTask(TestTaskName, false);
                    taskFolder.DeleteTask(TrayIconTaskName, false);
                    taskFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.Hostlibrary, "Can't remove all startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Non-service entries that are delayed, or that are the test or tray task, become
        /// additions. Entries that were delayed before and no longer are become removals, and all
        /// others are ignored. Remove runs first and Add only if it succeeds, so for users who also
        /// have additions, Add renumbers and retimes whatever Remove kept. A new instance is made
        /// on each call.
        /// </summary>
        public static bool Update(List<StartupItem> items)
        {
            Log.Info(LogModule.Hostlibrary, "Update scheduled startup tasks", false);
            var scheduler = new ScheduledStartup();
            if (! scheduler._initialized)
                return false;

            var itemsAdd = new List<StartupItem>();
            var itemsRemove = new List<StartupItem>();

            foreach (StartupItem item in items)
            {
                if (item.Type == EntryType.Service)
                    continue;

                if (item.State == StartupState.Delayed || TestTaskName.Equals(item.Name) || TrayIconTaskName.Equals(item.Name))
                    itemsAdd.Add(item);
                else if (item.OldState == StartupState.Delayed)
                    itemsRemove.Add(item);
            }

            return (scheduler.Remove(itemsRemove) && scheduler.Add(itemsAdd));
        }

        /// <summary>
        /// Like Update, this uses a fresh instance and returns false when the scheduler could not
        /// be set up.
        /// </summary>
        public static bool Clear()
        {
            Log.Info(LogModule.Hostlibrary, "Remove speedup scheduled startup tasks", false);
            var scheduler = new ScheduledStartup();
            if (! scheduler._initialized)
                return false;
            return scheduler.RemoveAll();
        }
    }
}
