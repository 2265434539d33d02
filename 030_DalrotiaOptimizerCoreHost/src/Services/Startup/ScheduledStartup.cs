/*
 * Turns startup items that should run delayed into Windows Task Scheduler logon tasks, and keeps
 * those tasks in step with later changes. CreateTaskDefinitions converts each non-service item
 * into one definition with a single quoted ExecAction and a logon trigger, and groups the
 * definitions by user in the shared _taskDefList. Add and Remove then rewrite each user's folder:
 * they merge in the tasks already there, delete them all and register the result under the names
 * "1", "2" and so on. Items titled TestTaskName are grouped under a pseudo user and registered as
 * one task in the base Optimizer folder. RemoveAll, RemoveAllInvalid and Any clean up or probe the
 * same folder tree.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

using Microsoft.Win32.TaskScheduler;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace Dalrotia.Optimizer.Core.Host.Services.Startup
{
    /// <summary>
    /// Builds per-user logon tasks under "Dalrotia\Optimizer\Delayed Startup\&lt;user&gt;" so
    /// delayed programs start after sign-in. Each public static entry point makes a fresh instance
    /// and returns false when the constructor could not reach the scheduler.
    /// </summary>
    public class ScheduledStartup
    {
        /// <summary>
        /// Items with this title are grouped under OptimizerTasksKey and are always added by
        /// Update, whatever their optimized state. When the starter program wraps them, they are
        /// registered under this name directly in OptimizerFolder.
        /// </summary>
        public const string TestTaskName = "TestScheduler";

        private const string DescriptionTemplate = "Delayed startup list for {0}";
        private const string OptimizerTasksDescription = "Dalrotia Optimizer service tasks";
        private const int StartDelay = 60; //delay in seconds before first item is started
        private const int TasksInterval = 2; //interval in seconds between items are started
        private const string OptimizerFolder = "Dalrotia\\Optimizer";
        private const string DelayedStartup = "Delayed Startup";
        /// <summary>
        /// Pseudo user name given to test-titled items. It becomes their dictionary key and gives
        /// their task the all-users group principal and an empty logon trigger user. It also makes
        /// Add skip the per-user folder for them.
        /// </summary>
        private const string OptimizerTasksKey = "<Optimizer tasks>";

        private readonly TaskService _taskService;
        /// <summary>
        /// Maps "All users", a user name or OptimizerTasksKey to the definitions built for it.
        /// CreateTaskDefinitions clears it first, so it holds only the items of the current Add or
        /// Remove call.
        /// </summary>
        private readonly Dictionary<string, List<TaskDefinition>> _taskDefList;
        /// <summary>
        /// Set only when the constructor finishes without an exception. The static entry points
        /// return false while it is unset, and the finalizer disposes the scheduler connection only
        /// when it is set.
        /// </summary>
        private readonly bool _initialized;

        public ScheduledStartup()
        {
            try
            {
                _taskService = new TaskService();

                string baseFolder = Path.Combine(OptimizerFolder, DelayedStartup);
                // The base folder is looked up first and created only when missing; a null result
                // leaves the instance uninitialized.
                TaskFolder optimizerFolder = _taskService.GetFolder(baseFolder) ?? _taskService.RootFolder.CreateFolder(baseFolder);
                if (optimizerFolder == null)
                {
                    _taskService.Dispose();
                    return;
                }
                // Only the existence check matters here, so the handle is released at once; later
                // methods fetch folders again by path.
                optimizerFolder.Dispose();

                _taskDefList = new Dictionary<string, List<TaskDefinition>>();

                _initialized = true;
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Can't initialize ScheduledStartup, error = " + e.Message);
            }
        }

        ~ScheduledStartup()
        {
            if (_initialized)
            {
                _taskService.Dispose();
            }
        }

        /// <summary>
        /// Each call makes a fresh definition, so every item gets its own task, appended to the
        /// list for the user's description. An empty name means all users: the key "All users", the
        /// group principal and a logon trigger with an empty user id. OptimizerTasksKey gets the
        /// same group principal but keeps its own key and the service-task description. Any other
        /// name runs with that user's interactive token and fires only at that user's logon.
        /// </summary>
        private TaskDefinition NewTaskDefinition(string userName)
        {
            string userDesc = "".Equals(userName) ? "All users" : userName;
            string desc = OptimizerTasksKey.Equals(userName) ? OptimizerTasksDescription : String.Format(DescriptionTemplate, userDesc);
            if (!_taskDefList.ContainsKey(userDesc))
            {
                _taskDefList.Add(userDesc, new List<TaskDefinition>());
            }
            TaskDefinition taskDef = _taskService.NewTask();
            if ("".Equals(userName) || userName.Equals(OptimizerTasksKey))
            {
                taskDef.Principal.GroupId = "S-1-5-11"; //Builtin group for all users
                taskDef.Principal.LogonType = TaskLogonType.Group;
            }
            else
            {
                taskDef.Principal.UserId = userName;
                taskDef.Principal.LogonType = TaskLogonType.InteractiveToken;
            }
            taskDef.RegistrationInfo.Author = "Dalrotia Optimizer";
            taskDef.RegistrationInfo.Description = desc;
            taskDef.Settings.StartWhenAvailable = true;
            // TimeSpan.Zero removes the run-time limit, and the parallel policy lets a task start
            // again while an earlier run is still going.
            taskDef.Settings.ExecutionTimeLimit = TimeSpan.Zero;
            taskDef.Settings.DisallowStartIfOnBatteries = false;
            taskDef.Settings.MultipleInstances = TaskInstancesPolicy.Parallel;
            taskDef.Triggers.Add(new LogonTrigger { UserId = OptimizerTasksKey.Equals(userName) ? "" : userName });
            _taskDefList[userDesc].Add(taskDef);
            return taskDef;
        }

        private bool IsSupportedFileType(string fileName)
        {
            //Task scheduler doesn't support known file types
            //e.g. html, doc, xls, zip, docm, xlsm, css, ...
            return fileName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase) ||
                   fileName.EndsWith(".bat", StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Builds one definition per non-service item. The target is the backup file when one is
        /// set, otherwise the item file; for registry items, the target and arguments come from
        /// splitting the value's command line. If an item is both kinds, the registry values win
        /// because they are read last.
        /// </summary>
        private void CreateTaskDefinitions(List<IStartupItemBase> items)
        {
            _taskDefList.Clear();
            foreach (IStartupItemBase item in items)
            {
                //skip services... they are handled by the BootRestartService
                if (!(item is IServiceStartupItem))
                {
                    var fileName = "";
                    var cmdArgs = "";
                    var userName = "";

                    var fileItem = item as IFileStartupItem;
                    if (fileItem != null)
                    {
                        if (!string.IsNullOrWhiteSpace(fileItem.BackupFile))
                        {
                            fileName = fileItem.BackupFile;
                        }
                        else
                        {
                            fileName = fileItem.ItemFileName;
                        }

                        cmdArgs = fileItem.CmdArgs;
                        userName = fileItem.UserName;
                    }

                    var registryItem = item as IRegistryStartupItem;
                    if (registryItem != null)
                    {
                        fileName = FileUtils.GetCmdTarget(registryItem.Value);
                        cmdArgs = FileUtils.GetCmdArguments(registryItem.Value);
                        userName = registryItem.UserName;
                    }

                    Log.Verbose(LogModule.ServiceLogic, "Delayed item: " + fileName);

                    if (!IsSupportedFileType(fileName))
                    {
                        Log.Info(LogModule.ServiceLogic, String.Format("File \"{0}\" is not supported by scheduler,", fileName));
                        // For example, target C:\Docs\a.pdf with no arguments becomes the starter
                        // program with the arguments -launch "C:\Docs\a.pdf"; Trim drops the
                        // trailing space.
                        cmdArgs = String.Format("-launch \"{0}\" {1}", fileName, cmdArgs).Trim();
                        fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.Core.Common.Starter.exe");
                        Log.Info(LogModule.ServiceLogic, String.Format("use \"{0}\" {1} instead", fileName, cmdArgs));
                    }
                    else
                    {
                        Log.Spam(LogModule.ServiceLogic, "supported " + item.Title + " " + fileName);
                    }

                    if (string.IsNullOrWhiteSpace(cmdArgs))
                    {
                        // Whitespace-only arguments become null, so the action carries no argument
                        // string.
                        cmdArgs = null;
                    }

                    // The quoted path keeps targets that contain spaces together.
                    // RemoveInvalidTasks trims the quotes again, and TaskDefEquals compares these
                    // quoted paths with those stored in existing tasks.
                    ExecAction newAction = new ExecAction("\"" + fileName + "\"", cmdArgs);

                    if (item.Title.Equals(TestTaskName))
                    {
                        userName = OptimizerTasksKey;
                    }
                    TaskDefinition task = NewTaskDefinition(userName);

                    if (!task.Actions.Any(action => action.Equals(newAction)))
                    {
                        task.Actions.Add(newAction);
                    }
                }
            }
        }

        private void RemoveAllTasks(TaskFolder taskFolder)
        {
            foreach (Task task in taskFolder.Tasks)
            {
                taskFolder.DeleteTask(task.Name);
            }
        }

        /// <summary>
        /// Deletes each task whose first action target is missing or is not an .exe or .bat.
        /// Wrapped items point at the starter program, so for them only the starter's presence is
        /// checked, not the wrapped file. The cast to ExecAction throws on any other action type,
        /// and the caller's handler catches it.
        /// </summary>
        private void RemoveInvalidTasks(TaskFolder taskFolder)
        {
            foreach (Task task in taskFolder.Tasks)
            {
                //path is enclosed in quotation marks, so we trim them here
                var path = ((ExecAction)task.Definition.Actions[0]).Path.Trim('"');
                if (!FileUtils.FileExistsEnv(path, true))
                {
                    Log.Warning(LogModule.ServiceLogic, String.Format("Deleted scheduled task {0} because its target doesn't exist ({1})",task.Name, path));
                    taskFolder.DeleteTask(task.Name);
                }
                if (!IsSupportedFileType(path))
                {
                    Log.Warning(LogModule.ServiceLogic, String.Format("Deleted scheduled task {0} because it contains an unsupported target ({1})", task.Name, path));
                    taskFolder.DeleteTask(task.Name);
                }
            }
        }

        /// <summary>
        /// Definitions match when their first actions have the same quoted path and argument
        /// string; triggers, delays and principals are ignored.
        /// </summary>
        private bool TaskDefEquals(TaskDefinition taskDef1, TaskDefinition taskDef2)
        {
            //actions[0] is ExecAction
            ExecAction action1 = (ExecAction)taskDef1.Actions[0];
            ExecAction action2 = (ExecAction)taskDef2.Actions[0];
            return action1.Path == action2.Path && action1.Arguments == action2.Arguments;
        }

        /// <summary>
        /// For each user folder, existing tasks whose action matches none of the new definitions
        /// are kept and appended after them. The folder is then emptied, and the combined list is
        /// registered in order with growing logon delays.
        /// </summary>
        private bool Add(List<IStartupItemBase> items)
        {
            try
            {
                Log.Info(LogModule.ServiceLogic, String.Format("Add {0} scheduled startup items", items.Count));
                CreateTaskDefinitions(items);

                // The delay is not reset per user, so it keeps growing across folders instead of
                // restarting at StartDelay.
                int delay = StartDelay;
                foreach (string user in _taskDefList.Keys)
                {
                    // The test task goes straight into OptimizerFolder and takes no delay. A test
                    // definition whose target is not the starter program is not registered at all.
                    if (OptimizerTasksKey.Equals(user))
                    {
                        TaskFolder taskFolder = _taskService.GetFolder(OptimizerFolder) ??
                            _taskService.RootFolder.CreateFolder(OptimizerFolder);
                        foreach (TaskDefinition taskDef in _taskDefList[user])
                        {
                            //actions[0] is ExecAction
                            if (((ExecAction)taskDef.Actions[0]).Path.Contains("Dalrotia.Optimizer.Core.Common.Starter.exe"))
                            {
                                // Any earlier test task is deleted first; the false argument keeps
                                // a missing task from raising an error.
                                taskFolder.DeleteTask(TestTaskName, false);
                                taskFolder.RegisterTaskDefinition(TestTaskName, taskDef);
                            }
                        }
                        continue;
                    }

                    string folderName = Path.Combine(OptimizerFolder, DelayedStartup, user);
                    TaskFolder optimizerFolder = _taskService.GetFolder(folderName);
                    if (optimizerFolder != null)
                    {
                        //check for existing tasks that are new
                        var newTasks = new List<TaskDefinition>();
                        foreach (Task oldTask in optimizerFolder.Tasks)
                        {
                            // Existing tasks that match a new definition are dropped, so an item
                            // delayed again is registered once, with its new definition.
                            if (!_taskDefList[user].Any(taskDef => TaskDefEquals(taskDef, oldTask.Definition)))
                            {
                                newTasks.Add(oldTask.Definition);
                            }
                        }
                        if (newTasks.Any())
                        {
                            _taskDefList[user].AddRange(newTasks);
                        }
                        // Everything is removed because the names restart at "1" for the merged
                        // list.
                        RemoveAllTasks(optimizerFolder);
                    }
                    else
                    {
                        optimizerFolder = _taskService.RootFolder.CreateFolder(folderName);
                    }
                    int count = 1;
                    foreach (TaskDefinition taskDef in _taskDefList[user])
                    {
                        //triggers[0] is LogonTrigger
                        ((LogonTrigger)taskDef.Triggers[0]).Delay = new TimeSpan(0, 0, delay);
                        optimizerFolder.RegisterTaskDefinition(count.ToString(), taskDef);
                        count++;
                        delay += TasksInterval;
                    }
                    optimizerFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Can't add startup items to scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Keeps only the existing tasks in each user folder whose action matches none of the given
        /// items, deletes everything and registers the survivors renumbered from "1". Survivors
        /// keep the delays they already had. A user without a folder gets an empty one.
        /// </summary>
        private bool Remove(List<IStartupItemBase> items)
        {
            try
            {
                Log.Info(LogModule.ServiceLogic, String.Format("Remove {0} scheduled startup items", items.Count));
                CreateTaskDefinitions(items);

                foreach (string user in _taskDefList.Keys)
                {
                    string folderName = Path.Combine(OptimizerFolder, DelayedStartup, user);
                    TaskFolder optimizerFolder = _taskService.GetFolder(folderName);
                    var newTasks = new List<TaskDefinition>();
                    if (optimizerFolder != null)
                    {
                        //check for all other tasks that are new
                        foreach (Task oldTask in optimizerFolder.Tasks)
                        {
                            if (!_taskDefList[user].Any(taskDef => TaskDefEquals(taskDef, oldTask.Definition)))
                            {
                                newTasks.Add(oldTask.Definition);
                            }
                        }
                        RemoveAllTasks(optimizerFolder);
                    }
                    else
                    {
                        optimizerFolder = _taskService.RootFolder.CreateFolder(folderName);
                    }
                    if (newTasks.Any())
                    {
                        int count = 1;
                        foreach (TaskDefinition taskDef in newTasks)
                        {
                            optimizerFolder.RegisterTaskDefinition(count.ToString(), taskDef);
                            count++;
                        }
                    }
                    optimizerFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Can't remove startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Empties and deletes every user subfolder, then removes the Delayed Startup folder itself
        /// and the test task from OptimizerFolder. The tasks are deleted before each subfolder, so
        /// the folder is empty when it goes.
        /// </summary>
        private bool RemoveAll()
        {
            try
            {
                TaskFolder optimizerFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup));
                if (optimizerFolder != null)
                {
                    foreach (TaskFolder subFolder in optimizerFolder.SubFolders)
                    {
                        RemoveAllTasks(subFolder);
                        optimizerFolder.DeleteFolder(subFolder.Name);
                    }
                    optimizerFolder.Dispose();
                }
                optimizerFolder = _taskService.GetFolder(OptimizerFolder);
                if (optimizerFolder != null)
                {
                    optimizerFolder.DeleteFolder(DelayedStartup);
                    optimizerFolder.DeleteTask(TestTaskName, false);
                    optimizerFolder.Dispose();
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Can't remove all startup items from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Applies RemoveInvalidTasks to each user subfolder and to the tasks directly in
        /// OptimizerFolder, where the test task lives. Folders are kept even when they end up
        /// empty.
        /// </summary>
        private bool RemoveAllInvalid()
        {
            try
            {
                TaskFolder optimizerFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup));
                if (optimizerFolder != null)
                {
                    foreach (TaskFolder subFolder in optimizerFolder.SubFolders)
                    {
                        RemoveInvalidTasks(subFolder);
                    }
                    optimizerFolder.Dispose();
                }
                optimizerFolder = _taskService.GetFolder(OptimizerFolder);
                if (optimizerFolder != null)
                {
                    RemoveInvalidTasks(optimizerFolder);
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Error on removing invalid entries from scheduler: " + e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true as soon as any user subfolder holds a task, nested ones included through
        /// AllTasks. The test task in OptimizerFolder is not counted, and any error is logged and
        /// gives false.
        /// </summary>
        private bool Any()
        {
            try
            {
                using (TaskFolder optimizerFolder = _taskService.GetFolder(Path.Combine(OptimizerFolder, DelayedStartup)))
                {
                    foreach (TaskFolder subFolder in optimizerFolder.SubFolders)
                    {
                        if (subFolder.AllTasks.Any())
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(LogModule.ServiceLogic, "Error on checking for any entries in scheduler: " + e.Message);
            }
            return false;
        }

        #region Static interface 

        /// <summary>
        /// Non-service items now set to run delayed, or titled TestTaskName, are added. Those
        /// currently delayed but no longer meant to be are removed.
        /// </summary>
        public static bool Update(List<IStartupItemBase> items)
        {
            Log.Info(LogModule.ServiceLogic, "Update scheduled startup tasks");
            var scheduledRes = new ScheduledStartup();
            if (!scheduledRes._initialized)
            {
                return false;
            }
            var itemsToAdd = new List<IStartupItemBase>();
            var itemsToRemove = new List<IStartupItemBase>();
            foreach (IStartupItemBase item in items)
            {
                if (!(item is IServiceStartupItem) && //skip services... they are handled by the BootRestartService
                    (item.OptimizedState == BootStoreItemState.RunDelayed || TestTaskName.Equals(item.Title)))
                {
                    itemsToAdd.Add(item);
                }
                else if (!(item is IServiceStartupItem) && item.CurrentState == BootStoreItemState.RunDelayed)
                {
                    itemsToRemove.Add(item);
                }
            }
            // Remove runs first, and && skips Add when it fails. Each call rebuilds _taskDefList
            // from its own list, so the two sets never mix. Add then merges into the folders that
            // Remove has just rewritten.
            return scheduledRes.Remove(itemsToRemove) && scheduledRes.Add(itemsToAdd);
        }

        public static bool Clear()
        {
            Log.Info(LogModule.ServiceLogic, "Remove optimizer scheduled startup tasks");
            var scheduledRes = new ScheduledStartup();
            if (!scheduledRes._initialized)
            {
                return false;
            }
            return scheduledRes.RemoveAll();
        }

        public static bool RemoveInvalidEntries()
        {
            var scheduledRes = new ScheduledStartup();
            if (!scheduledRes._initialized)
            {
                return false;
            }
            return scheduledRes.RemoveAllInvalid();
        }

        public static bool AnyEntries()
        {
            var scheduledRes = new ScheduledStartup();
            if (!scheduledRes._initialized)
            {
                return false;
            }
            return scheduledRes.Any();
        }
        #endregion
    }
}
