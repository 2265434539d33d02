/*
 * Keeps Windows Task Scheduler tasks that start a computer's startup programs some seconds after
 * logon, grouped by user under the nested folder "Delayed Startup". Each public static entry point
 * builds a fresh instance, whose constructor makes sure that folder exists, and returns false if
 * that setup failed. Update sorts the items into enable and disable lists, then runs Remove before
 * Add. Each of those two first rebuilds the shared _taskDefList map from its items through
 * CreateTaskDefinitions and then rewrites the tasks of each user folder. A task whose item has the
 * title TestTaskName is not put under "Delayed Startup" but registered under that name in the main
 * folder.
 */
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Win32.TaskScheduler;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace Dalrotia.SystemSpeedup.Core.Host.Services.Startup
{
    public class ScheduledStartup
    {
        /// <summary>
        /// An item with this title is filed under OptimizerTasksKey and, in Add, registered under
        /// this name in the main folder instead of in a per-user folder.
        /// </summary>
        public const string TestTaskName = "TestScheduler";
        private static readonly string OptimizerTasksDescription = "Dalrotia System Speedup service tasks";
        /// <summary>
        /// This evaluates to the nested path "Dalrotia\System Speedup" in the task library.
        /// </summary>
        private static readonly string OptimizerFolder = "Dalrotia System Speedup".Replace("Dalrotia ", "Dalrotia\\");
        /// <summary>
        /// Stands in the user-name slot as a special key: its definitions get a group principal and
        /// a logon trigger with an empty user, and Add never makes a folder for it.
        /// </summary>
        private static readonly string OptimizerTasksKey = "<Speedup tasks>";
        private const string DescriptionTemplate = "Delayed startup list for {0}";
        /// <summary>
        /// Delay of the first registered task; every later task in the same Add call gets
        /// TasksInterval seconds more.
        /// </summary>
        private const int StartDelay = 60; //seconds
        private const int TasksInterval = 2; //seconds
        private const string DelayedStartup = "Delayed Startup";
        private readonly TaskService _taskService;
        /// <summary>
        /// Maps the folder key ("All users", a user name or OptimizerTasksKey) to the definitions
        /// built for it; CreateTaskDefinitions clears it on every call.
        /// </summary>
        private readonly Dictionary<string, List<TaskDefinition>> _taskDefList;
        /// <summary>
        /// Stays false when folder setup fails, and the static entry points then return false
        /// without touching any tasks.
        /// </summary>
        private readonly bool _initialized = false;

        /// <summary>
        /// Connects to the scheduler and creates the "Delayed Startup" folder when it is missing;
        /// if creation returns null, the service is disposed and the object stays uninitialized,
        /// with _taskDefList null.
        /// </summary>
        public ScheduledStartup()
        {
            try
            {
                _taskService = new TaskService();
                string folderPath = Path.Combine(OptimizerFolder, DelayedStartup);
                TaskFolder taskFolder = _taskService.GetFolder(folderPath);
                if (taskFolder == null)
                {
                    Log.Warning(LogModule.ScheduledStartup, "Delayed task folder not found, therefore creating it");
                    taskFolder = _taskService.RootFolder.CreateFolder(folderPath);
                    if (taskFolder == null)
                    {
                        Log.Error(LogModule.ScheduledStartup, "Delayed tasks folder couldn't be created");
                        _taskService.Dispose();
                        return;
                    }
                }
                // Only the folder's existence matters here; later methods open the folders they
                // need again by path.
                taskFolder.Dispose();
                _taskDefList = new Dictionary<string, List<TaskDefinition>>();

                _initialized = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ScheduledStartup, "Can't initialize ScheduledStartup, error = " + e.GetType().Name + ", " + e.Message);
            }
        }

        /// <summary>
        /// Disposes the scheduler connection only when the constructor got as far as setting
        /// _initialized.
        /// </summary>
        ~ScheduledStartup()
        {
            if (_initialized)
            {
                _taskService.Dispose();
            }
        }

        /// <summary>
        /// Builds one definition with a logon trigger for the given user and files it under that
        /// user's key in _taskDefList, creating the list on first use.
        /// </summary>
        private TaskDefinition NewTaskDefinition(string userName)
        {
            // An empty user name means the task is for every user and is filed, as a folder name
            // too, under "All users"; for example "" gives the key "All users" and the description
            // "Delayed startup list for All users".
            string newKey = "".Equals(userName) ? "All users" : userName;
            string description = OptimizerTasksKey.Equals(userName) ? OptimizerTasksDescription : string.Format(DescriptionTemplate, newKey);
            if (!_taskDefList.ContainsKey(newKey))
            {
                _taskDefList.Add(newKey, new List<TaskDefinition>());
            }

            TaskDefinition taskDefinition = _taskService.NewTask();
            // Tasks for every user and the OptimizerTasksKey task run under a group principal; a
            // named user's task runs with that user's interactive token.
            if ("".Equals(userName) || userName.Equals(OptimizerTasksKey))
            {
                taskDefinition.Principal.GroupId = "S-1-5-11";
                taskDefinition.Principal.LogonType = TaskLogonType.Group;
            }
            else
            {
                taskDefinition.Principal.UserId = userName;
                taskDefinition.Principal.LogonType = TaskLogonType.InteractiveToken;
            }

            taskDefinition.RegistrationInfo.Author = "Dalrotia System Speedup";
            taskDefinition.RegistrationInfo.Description = description;
            taskDefinition.Settings.StartWhenAvailable = true;
            // With a zero limit the task is never stopped for running too long, and parallel
            // instances let several logons start it at once.
            taskDefinition.Settings.ExecutionTimeLimit = TimeSpan.Zero;
            taskDefinition.Settings.DisallowStartIfOnBatteries = false;
            taskDefinition.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
            // An empty trigger user, as for OptimizerTasksKey or "", fires on any user's logon; a
            // named user fires the trigger only for that user.
            LogonTrigger logonTrigger = new LogonTrigger()
            {
                UserId = OptimizerTasksKey.Equals(userName) ? "" : userName
            };

            taskDefinition.Triggers.Add(logonTrigger);
            _taskDefList[newKey].Add(taskDefinition);

            return taskDefinition;
        }

        /// <summary>
        /// Case-insensitive suffix test: "RUN.EXE" and "setup.bat" pass, "tool.lnk" does not.
        /// </summary>
        private bool IsSupportedFileType(string fileName)
        {
            return fileName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)
                || fileName.EndsWith(".bat", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Turns each non-service item into its own definition with one action, so later code can
        /// read Actions[0] as that item's command line.
        /// </summary>
        private void CreateTaskDefinitions(List<IStartupItemBase> items)
        {
            _taskDefList.Clear();
            foreach (IStartupItemBase item in items)
            {
                if (!(item is IServiceStartupItem))
                {
                    string itemFileName = "";
                    string itemArguments = "";
                    string userName = "";

                    if (item is IFileStartupItem fileStartupItem)
                    {
                        // A file item that has a backup file launches that backup instead of its
                        // original file.
                        if (!string.IsNullOrWhiteSpace(fileStartupItem.BackupFile))
                        {
                            itemFileName = fileStartupItem.BackupFile;
                        }
                        else
                        {
                            itemFileName = fileStartupItem.ItemFileName;
                        }
                        itemArguments = fileStartupItem.CmdArgs;
                        userName = fileStartupItem.UserName;
                    }

                    if (item is IRegistryStartupItem registryStartupItem)
                    {
                        // A registry item's value is a whole command line, split here into target
                        // and arguments.
                        itemFileName = FileUtils.GetCmdTarget(registryStartupItem.Value);
                        itemArguments = FileUtils.GetCmdArguments(registryStartupItem.Value);
                        userName = registryStartupItem.UserName;
                    }
                    Log.Verbose(LogModule.ScheduledStartup, "Delayed item: " + itemFileName);
                    // Targets the scheduler is not given directly are run through the Starter
                    // program next to this assembly: for "C:\a\b.lnk" with no arguments the action
                    // becomes the Starter path with the arguments -launch "C:\a\b.lnk".
                    if (!IsSupportedFileType(itemFileName))
                    {
                        Log.Info(LogModule.ScheduledStartup, $"File \"{itemFileName}\" is not supported by scheduler,", false);
                        itemArguments = $"-launch \"{itemFileName}\" {itemArguments}".Trim();
                        itemFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.Core.Common.Starter.exe");
                        Log.Info(LogModule.ScheduledStartup, $"use \"{itemFileName}\" {itemArguments} instead", false);
                    }
                    else
                    {
                        Log.Spam(LogModule.ScheduledStartup, "supported " + item.Title + " " + itemFileName);
                    }
                    // Empty or blank arguments are passed as null so the action carries no
                    // argument string at all.
                    if (string.IsNullOrWhiteSpace(itemArguments))
                    {
                        itemArguments = null;
                    }
                    // The path is wrapped in quotes; RemoveInvalidTasks trims them off again
                    // before checking the file.
                    ExecAction newAction = new ExecAction("\"" + itemFileName + "\"", itemArguments, null);

                    // Whatever its user, the test item is filed under OptimizerTasksKey.
                    if (item.Title.Equals(TestTaskName))
                    {
                        userName = OptimizerTasksKey;
                    }
                    TaskDefinition taskDefinition = NewTaskDefinition(userName);
                    if (!taskDefinition.Actions.Any(action => action.Equals(newAction)))
                    {
                        taskDefinition.Actions.Add(newAction);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes by name every task in the folder; the caller then registers the kept list again.
        /// </summary>
        private void RemoveAllTasks(TaskFolder taskFolder)
        {
            foreach (Task task in taskFolder.Tasks)
            {
                taskFolder.DeleteTask(task.Name);
            }
        }

        /// <summary>
        /// Deletes a task when the first action's path, without quotes, has no file, or when its
        /// extension is neither .exe nor .bat; the continue keeps a deleted task from being deleted
        /// twice.
        /// </summary>
        private void RemoveInvalidTasks(TaskFolder taskFolder)
        {
            foreach (Task task in taskFolder.Tasks)
            {
                string target = ((ExecAction)task.Definition.Actions[0]).Path.Trim('"');
                if (!FileUtils.FileExistsEnv(target, true))
                {
                    Log.Warning(LogModule.ScheduledStartup, $"Deleted scheduled task {task.Name} because its target doesn't exist ({target})");
                    taskFolder.DeleteTask(task.Name);
                    continue;
                }
                if (!IsSupportedFileType(target))
                {
                    Log.Warning(LogModule.ScheduledStartup, $"Deleted scheduled task {task.Name} because it contains an unsupported target ({target})");
                    taskFolder.DeleteTask(task.Name);
                }
            }
        }

        /// <summary>
        /// Two definitions match when the path and arguments of their first action are equal;
        /// triggers, delays and principals are ignored.
        /// </summary>
        private bool TaskDefEquals(TaskDefinition taskDef1, TaskDefinition taskDef2)
        {
            ExecAction act1 = (ExecAction)taskDef1.Actions[0];
            ExecAction act2 = (ExecAction)taskDef2.Actions[0];
            return act1.Path == act2.Path && act1.Arguments == act2.Arguments;
        }

        /// <summary>
        /// For each user folder, keeps its current tasks that match no new definition, appends them
        /// after the new ones, deletes everything and registers the combined list as tasks "1", "2"
        /// and so on.
        /// </summary>
        private bool Add(List<IStartupItemBase> items)
        {
            try
            {
                Log.Info(LogModule.ScheduledStartup, $"Add {items.Count} scheduled startup items", false);
                CreateTaskDefinitions(items);
                // startDelay is not reset per key, so delays keep growing across folders: folder A
                // with 3 tasks gets 60, 62 and 64 seconds, and the next folder starts at 66.
                int startDelay = StartDelay;
                foreach (string key in _taskDefList.Keys)
                {
                    if (OptimizerTasksKey.Equals(key))
                    {
                        TaskFolder mainFolder = _taskService.GetFolder(OptimizerFolder) ?? _taskService.RootFolder.CreateFolder(OptimizerFolder);
                        foreach (TaskDefinition taskDef in _taskDefList[key])
                        {
                            // Only a definition whose action runs the Starter program replaces the
                            // test task; a false flag lets the delete go ahead when no such task
                            // exists yet.
                            if (((ExecAction)taskDef.Actions[0]).Path.Contains("Dalrotia.SystemSpeedup.Core.Common.Starter.exe"))
                            {
                                mainFolder.DeleteTask(TestTaskName, false);
                                mainFolder.RegisterTaskDefinition(TestTaskName, taskDef);
                            }
                        }
                        continue;
                    }
                    string folderPath = Path.Combine(OptimizerFolder, DelayedStartup, key);
                    TaskFolder taskFolder = _taskService.GetFolder(folderPath);
                    if (taskFolder != null)
                    {
                        // Existing tasks that equal a new definition are dropped here, so
                        // re-adding an item leaves a single task for it.
                        List<TaskDefinition> currentDefs = new List<TaskDefinition>();
                        foreach (Task task in taskFolder.Tasks)
                        {
                            if (!_taskDefList[key].Any(taskDef => TaskDefEquals(taskDef, task.Definition)))
                            {
                                currentDefs.Add(task.Definition);
                            }
                        }
                        if (currentDefs.Any())
                        {
                            _taskDefList[key].AddRange(currentDefs);
                        }
                        // Everything is deleted before registering, so the numbered names can be
                        // reused from 1 without clashes.
                        RemoveAllTasks(taskFolder);
                    }
                    else
                    {
                        taskFolder = _taskService.RootFolder.CreateFolder(folderPath);
                    }
                    int taskCounter = 1;
                    foreach (TaskDefinition taskDef in _taskDefList[key])
                    {
                        ((LogonTrigger)taskDef.Triggers[0]).Delay = new TimeSpan(0, 0, startDelay);
                        taskFolder.RegisterTaskDefinition(taskCounter.ToString(), taskDef);
                        taskCounter++;
                        startDelay += TasksInterval;
                    }
                    taskFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                // Any exception ends the whole call with false, and folders handled before it keep
                // their new tasks.
                Log.Error(LogModule.ScheduledStartup, "Can't add startup items to scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For each user folder, keeps only tasks that match none of the given items, deletes all
        /// tasks and registers the kept ones again as "1", "2" and so on.
        /// </summary>
        private bool Remove(List<IStartupItemBase> items)
        {
            try
            {
                Log.Info(LogModule.ScheduledStartup, $"Remove {items.Count} scheduled startup items", false);
                CreateTaskDefinitions(items);
                foreach (string key in _taskDefList.Keys)
                {
                    string folderPath = Path.Combine(OptimizerFolder, DelayedStartup, key);
                    TaskFolder taskFolder = _taskService.GetFolder(folderPath);
                    // Stays empty when the folder did not exist, so a newly created folder is left
                    // with no tasks.
                    List<TaskDefinition> currentDefs = new List<TaskDefinition>();
                    if (taskFolder != null)
                    {
                        foreach (Task task in taskFolder.Tasks)
                        {
                            if (!_taskDefList[key].Any(taskDef => TaskDefEquals(taskDef, task.Definition)))
                            {
                                currentDefs.Add(task.Definition);
                            }
                        }
                        RemoveAllTasks(taskFolder);
                    }
                    else
                    {
                        taskFolder = _taskService.RootFolder.CreateFolder(folderPath);
                    }
                    // Kept tasks keep the delays they already had; only their names are given
                    // anew.
                    if (currentDefs.Any())
                    {
                        int taskCounter = 1;
                        foreach (TaskDefinition taskDef in currentDefs)
                        {
                            taskFolder.RegisterTaskDefinition(taskCounter.ToString(), taskDef);
                            taskCounter++;
                        }
                    }
                    taskFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ScheduledStartup, "Can't remove startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties and deletes every user folder, then deletes the "Delayed Startup" folder and the
        /// test task from the main folder.
        /// </summary>
        private bool RemoveAll()
        {
            try
            {
                TaskFolder delayedStartupFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup));
                if (delayedStartupFolder != null)
                {
                    foreach (TaskFolder subFolder in delayedStartupFolder.SubFolders)
                    {
                        // Tasks are deleted first so each user folder is empty when it is deleted.
                        RemoveAllTasks(subFolder);
                        delayedStartupFolder.DeleteFolder(subFolder.Name);
                    }
                    delayedStartupFolder.Dispose();
                }
                TaskFolder speedupFolder = _taskService.GetFolder(OptimizerFolder);
                if (speedupFolder != null)
                {
                    speedupFolder.DeleteFolder(DelayedStartup);
                    // The false flag ignores a test task that does not exist.
                    speedupFolder.DeleteTask(TestTaskName, false);
                    speedupFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ScheduledStartup, "Can't remove all startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies RemoveInvalidTasks to every user folder and then to the main folder, where the
        /// test task is kept.
        /// </summary>
        private bool RemoveAllInvalid()
        {
            try
            {
                TaskFolder delayedStartupFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup));
                if (delayedStartupFolder != null)
                {
                    foreach (TaskFolder subFolder in delayedStartupFolder.SubFolders)
                    {
                        RemoveInvalidTasks(subFolder);
                    }
                    delayedStartupFolder.Dispose();
                }
                TaskFolder speedupFolder = _taskService.GetFolder(OptimizerFolder);
                if (speedupFolder != null)
                {
                    RemoveInvalidTasks(speedupFolder);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ScheduledStartup, "Error on removing invalid entries from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reports whether any user folder under "Delayed Startup" holds a task; the test task in
        /// the main folder is not counted.
        /// </summary>
        private bool Any()
        {
            try
            {
                using (TaskFolder mainFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup)))
                {
                    foreach (TaskFolder delayFolder in mainFolder.SubFolders)
                    {
                        if (delayFolder.AllTasks.Any())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A missing "Delayed Startup" folder makes the loop throw, which lands here and
                // yields false.
                Log.Error(LogModule.ScheduledStartup, "Error on checking for any entries in scheduler: " + e.Message);
            }
            return false;
        }

        /// <summary>
        /// Items not chosen for either list, such as ones enabled neither now nor after optimizing,
        /// are left untouched.
        /// </summary>
        public static bool Update(List<IStartupItemBase> items)
        {
            Log.Info(LogModule.ScheduledStartup, "Update scheduled startup tasks", false);
            ScheduledStartup scheduledStartup = new ScheduledStartup();
            if(!scheduledStartup._initialized)
            {
                return false;
            }
            List<IStartupItemBase> enableItems = new List<IStartupItemBase>();
            List<IStartupItemBase> disableItems = new List<IStartupItemBase>();
            foreach (IStartupItemBase item in items)
            {
                // Service & TaskScheduler are already registered properly 
                if(item is IServiceStartupItem || item is ISchedulerStartupItem)
                {
                    continue;
                }
                // The test item is always enabled, whatever its state.
                if (item.OptimizedState == BootStoreItemState.Enabled ||
                    TestTaskName.Equals(item.Title))
                {
                    enableItems.Add(item);
                }
                else if(item.CurrentState == BootStoreItemState.Enabled)
                {
                    disableItems.Add(item);
                }
            }
            // Because of the short-circuit, Add runs only when Remove succeeded; both rebuild
            // _taskDefList from their own list.
            return scheduledStartup.Remove(disableItems) && scheduledStartup.Add(enableItems);
        }

        /// <summary>
        /// Returns false when the scheduler folder could not be set up, otherwise the result of
        /// RemoveAll.
        /// </summary>
        public static bool Clear()
        {
            Log.Info(LogModule.ScheduledStartup, "Remove optimizer scheduled startup tasks", false);
            ScheduledStartup scheduledStartup = new ScheduledStartup();
            if (!scheduledStartup._initialized)
            {
                return false;
            }
            return scheduledStartup.RemoveAll();
        }
        /// <summary>
        /// Returns false when setup failed; otherwise deletes tasks whose targets are missing or
        /// not .exe or .bat files.
        /// </summary>
        public static bool RemoveInvalidEntries()
        {
            ScheduledStartup scheduledStartup = new ScheduledStartup();
            if (!scheduledStartup._initialized)
            {
                return false;
            }
            return scheduledStartup.RemoveAllInvalid();
        }
        /// <summary>
        /// Returns false both when setup failed and when no user folder has a task.
        /// </summary>
        public static bool AnyEntries()
        {
            ScheduledStartup scheduledStartup = new ScheduledStartup();
            if (!scheduledStartup._initialized)
            {
                return false;
            }
            return scheduledStartup.Any();
        }
    }
}
