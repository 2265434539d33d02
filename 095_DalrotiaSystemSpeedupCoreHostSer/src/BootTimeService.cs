/*
 * Records each measured boot duration in the BootOptimizerHistory table, works out how many
 * seconds an optimization saved, and serves the stored history to callers. Run starts the backend
 * once per process and blocks until its BootTimeReady event has been handled. That handler scales
 * and stores the time, updates the retry counter and saved-time totals kept in registry and
 * database, starts a Windows Update check and may launch a popup in the user's session.
 * GetBootTimeSaved and GetBootTimePopupCmdArgs both build on ReadHistoryFromDB, which returns the
 * newest entries first and keeps the latest optimized entry in the set. Backends are resolved
 * lazily from the Unity container by InitBackends, which GetSystemState, EnableCalculation and Run
 * call first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Host.Database;
using Dalrotia.SystemSpeedup.Infrastructure.Database;
using Microsoft.Practices.Unity;
using Microsoft.Win32;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class BootTimeService : HostBaseService, IBootTimeServiceHost
    {
        /// <summary>
        /// Static, so the gate in Run holds across every instance in the process; it is set false
        /// on the first Run and nothing here resets it.
        /// </summary>
        static bool _firstInstance = true;
        /// <summary>
        /// Lock object guarding _firstInstance so two concurrent Run calls can't both see it as
        /// true.
        /// </summary>
        static readonly object SynchInstance = new object();

        private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
        /// <summary>
        /// Factor applied to boot times that are not treated as optimized and to times read from
        /// the event log; e.g. 40 sec becomes 44, and 45 sec becomes 49 after truncation to uint.
        /// </summary>
        private const double _fakeTimePercent = 1.10; //10%

        #region Members

        private IBootTimeBackend _backend = null;
        private IRegistryBackend _registry = null;
        private IWindowsUpdateBackend _windowsUpdateBackend = null;
        /// <summary>
        /// Starts at Wait; GetSystemState and OnBootTimeReady move it to Ready, and no code here
        /// moves it back.
        /// </summary>
        private BootTimeSystemState _systemState = BootTimeSystemState.Wait;
        /// <summary>
        /// Created in Run and set by BackendBootTimeReady; Run blocks on it until the ready
        /// handling has finished.
        /// </summary>
        private ManualResetEvent _bootTimeReadyEvent = null;
        /// <summary>
        /// Session received by Run; passed on with SystemIsReady and used as the target session for
        /// the popup, which is skipped when it is 0 or less.
        /// </summary>
        private int _sessionId = 0;

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IMixpanelServiceHost MixpanelService { get; set; }

        [Dependency]
        public IDatabaseService DatabaseService { get; set; }

        #endregion

        /// <summary>
        /// Raised once the boot time has been handled, whether or not calculation is enabled,
        /// carrying the session id from Run.
        /// </summary>
        public event BootTimeSystemIsReadyEventHandler SystemIsReady;

        /// <summary>
        /// Does not resolve backends; it only reads the database through ReadHistoryFromDB.
        /// </summary>
        public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args)
        {
            try
            {
                // Before Vista an Error response is returned with no items.
                if (!GlobalFunctions.IsVistaOrHigher())
                {
                    return new BootTimeGetHistoryResponse { Response = EResponse.Error };
                }

                // A count of 0 or less is passed on as 0.
                int numOfLastItems = 0;
                if (args.NumOfLastItems > 0)
                {
                    numOfLastItems = args.NumOfLastItems;
                }
                
                var historyItems = ReadHistoryFromDB(numOfLastItems);
                // An empty history, like an exception below, falls through to an Ok response
                // without items.
                if (historyItems.Any())
                {
                    //convert it to list
                    var sortedByDate = historyItems.OrderByDescending(item => item.Key);
                    var rebootTimes = new List<BootTimeGetHistoryItemResponse>();
                    // Items are listed newest first, and each optimized entry overwrites this
                    // index, so it ends at the oldest optimized entry in the returned set, or -1
                    // when none is optimized; e.g. flags newest first [false, true, false] give 1.
                    int indexOfLastOptimization = -1;
                    int index = 0;
                    foreach (var sortedByDateItem in sortedByDate)
                    {
                        rebootTimes.Add(new BootTimeGetHistoryItemResponse { Date = sortedByDateItem.Key, Duration = sortedByDateItem.Value.Item1, Reason = sortedByDateItem.Value.Item3 });

                        if (sortedByDateItem.Value.Item2)
                        {
                            indexOfLastOptimization = index;
                        }
                        index++;
                    }

                    return new BootTimeGetHistoryResponse { Response = EResponse.Ok, Items = rebootTimes, LastOptimizationIndex = indexOfLastOptimization };
                }
            }
            catch(Exception exception)
            {
                Log.Error(LogModule.SpotlightService, "Unable to get boot history: " + exception.Message);
            }

            return new BootTimeGetHistoryResponse { Response = EResponse.Ok };
        }

        public BootTimeGetSystemStateResponse GetSystemState()
        {
            InitBackends();

            // While waiting, each call asks the backend again; once Ready, the backend is no
            // longer consulted.
            if (_systemState == BootTimeSystemState.Wait)
            {
                if (_backend.GetSystemReady())
                {
                    _systemState = BootTimeSystemState.Ready;
                }
            }

            return new BootTimeGetSystemStateResponse { State = _systemState, Response = EResponse.Ok };
        }

        public DefaultResponse EnableCalculation()
        {
            // Resolves the backends first, so it does not rely on an earlier call.
            InitBackends();
            // Stores 1 under CalculateBootTime, the value DoBootTime checks before saving any
            // time; in Spotlight mode a maintenance logon task is also added.
            _registry.SetValue(_bootOptimizerRegKey, "CalculateBootTime", 1, RegistryValueKind.DWord);
            if (GlobalDefinitions.SpotlightMode)
                OptimizerHostTasks.AddMaintenanceLogonTask();

            return new DefaultResponse { Response = EResponse.Ok };
        }

        public DefaultResponse Run(BootTimeRunArgs args)
        {
            InitBackends();

            // Only the first Run in the process gets past this gate; later calls, even after the
            // first one has returned, get AlreadyRunning.
            lock (SynchInstance)
            {
                if (_firstInstance)
                {
                    _firstInstance = false;
                }
                else
                {
                    return new DefaultResponse { Response = EResponse.AlreadyRunning };
                }
            }

            _sessionId = args.SessionId;

            // The event is created and the handler attached before the backend runs, so a ready
            // signal raised during Run is not lost.
            _bootTimeReadyEvent = new ManualResetEvent(false);

            _backend.BootTimeReady += BackendBootTimeReady;
           
            _backend.Run();

            // Blocks until BackendBootTimeReady sets the event, which happens after
            // OnBootTimeReady returns, so this also covers the wait for the Windows Update task.
            _bootTimeReadyEvent.WaitOne();

            return new DefaultResponse { Response = EResponse.Ok };
        }

        private void BackendBootTimeReady(object sender, BootTimeReadyEventArgs e)
        {
            // The event is set on every path, also when handling the boot time throws, or Run
            // never returns.
            try
            {
                OnBootTimeReady(e);
            }
            finally
            {
                _bootTimeReadyEvent.Set();
            }
        }

        private void OnBootTimeReady(BootTimeReadyEventArgs e)
        {
            // Time and reason are read first; the state becomes Ready even when calculation is
            // disabled or the time is not stored.
            uint bootTime = _backend.GetBootTimeInSec();
            var reason = _backend.GetBootTimeReason();

            _systemState = BootTimeSystemState.Ready;

            Task windowsUpdateTask = null;
            if (!DoBootTime())
            {
                Log.Info(LogModule.SpotlightService, "Boot time calculation is disabled");
            }
            else
            {
                // Times over 300 sec and a time of 0 are neither stored nor reported; only 1 to
                // 300 sec goes on.
                if (bootTime > 5 * 60)
                {
                    Log.Info(LogModule.SpotlightService, string.Format("Boot time is over 300 sec and therefore does not get saved. Detected boot time: {0}", bootTime));
                }
                else if (bootTime > 0)
                {
                    // A boot counts as optimized when the backend flags it as either optimized or
                    // ultra optimized.
                    bool isGamingOptimizerDone = e.Optimized || e.UltraOptimized;

                    // This UTC time is the row's Date key; CheckForWindowsUpdate later finds the
                    // row by this same value.
                    DateTime rebootTime = DateTime.UtcNow;

                    //Add 10% flat down to become closer to the windows boot time measured by MS
                    bootTime = isGamingOptimizerDone || this.GetWasOptimizedBefore() ? bootTime : (uint)(bootTime * _fakeTimePercent);

                    // bootTime has been scaled just above: an unoptimized boot on a system with no
                    // optimized row in history is multiplied by 1.10 (60 sec is stored as 66),
                    // while optimized boots, and every boot once any optimized row exists, stay as
                    // measured.
                    var newBootTime = new Dictionary<string, string>
                    {
                        { BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(rebootTime) },
                        { BootOptimizerHistoryTableColumn.BootTime.ToString(), ((uint)(bootTime)).ToString() },
                        { BootOptimizerHistoryTableColumn.Optimized.ToString(), TableHelper.FromBool(isGamingOptimizerDone) },
                        { BootOptimizerHistoryTableColumn.Reason.ToString(), ((int)reason).ToString("d") }
                    };

					// A failed insert is only logged; the event, counters and popup steps below
					// still run.
					if (!DatabaseService.Insert("BootOptimizerHistory", newBootTime))
                    {
                        Log.Error(LogModule.SpotlightService, "Could not insert boot time into BootOptimizerHistoryTable");
                    }

                    //Send mixpanel event
                    MixpanelService.SendEvent(new MixpanelSendEventArgs
                    {
                        Name = MixpanelEventName.CalculateTime,
                        Keys = new List<MixpanelEventKey> { MixpanelEventKey.GamingBoosterType, MixpanelEventKey.CalculateTimeValue },
                        Values = new List<string> { "boot time", bootTime.ToString() }
                    });

                    // An optimized boot resets the counter to 2 and other boots count it down, so
                    // saved time is computed for the optimized boot and for up to two later boots
                    // while the counter is still 0 or more.
                    int triesToGetImprovedTime = UpdateRetryCountForImprovedTime(isGamingOptimizerDone);
                    if (isGamingOptimizerDone || triesToGetImprovedTime >= 0)
                    {
                        UpdateBootTimeSaved(bootTime, e.UltraOptimized);
                    }

                    // Started after the row is stored so the Update call there can match it; it is
                    // waited on only at the end of this method.
                    windowsUpdateTask = CheckForWindowsUpdate(rebootTime);

                    // The popup arguments are built from the history that now includes this boot.
                    if (e.Notify)
                    {
                        ShowBootTimePopup(GetBootTimePopupCmdArgs(e));
                    }
                }
            }

            // Raised before waiting for the update check, so listeners are not held up by it.
            SystemIsReady?.Invoke(this, new BootTimeSystemIsReadyEventArgs { SessionId = _sessionId });

            // Waits for the update check, which can take about seven minutes when an update stays
            // pending.
            windowsUpdateTask?.Wait();
        }

        /// <summary>
        /// Polls every retryWaitingTime ms while an update is pending, until totalWaitTime reaches
        /// maxTimeout; with 25 sec and 7 min that is at most 17 sleeps (16 × 25000 = 400000 &lt;
        /// 420000, 17 × 25000 = 425000). reboots keeps the list from the last poll.
        /// </summary>
        private Task CheckForWindowsUpdate(DateTime timeOfLastBoot, int maxTimeout = 7*60*1000 /*7 min*/, int retryWaitingTime = 25*1000 /*25 sec*/)
        {
            return TaskFactory.Start("CheckForWindowsUpdate", () =>
            {                
                List<WindowsReboot> reboots = null;
                try
                {
                    int totalWaitTime = 0;
                    do
                    {
                        reboots = _windowsUpdateBackend.GetWindowsUpdateList(1); //recent events (reboots)
                        if (_windowsUpdateBackend.IsWindowsUpdatePending())
                        {
                            //wait till windows update is done
                            Thread.Sleep(retryWaitingTime);
                            totalWaitTime += retryWaitingTime;
                            Log.Info(LogModule.SpotlightService, string.Format("Detected pending Windows Update, waited {0}ms so far (timeout {1})", totalWaitTime, maxTimeout));
                        }
                        else
                        {
                            break; //no update pending
                        }
                    } while (totalWaitTime < maxTimeout);
                }
                catch(Exception ex)
                {
                    Log.Warning(LogModule.SpotlightService, string.Format("Could not get Windows update entries: {0}", ex));
                }

                // Null only when the first GetWindowsUpdateList call threw; an empty list goes on
                // and fails at reboots[0], which the catch below logs.
                if(reboots == null)
                {
                    Log.Info(LogModule.SpotlightService, "No Windows update entries found");
                    return;
                }
                
                try
                {
                    var latestBoot = reboots[0];
                    // Only the first entry is checked: it must be an update and lie within ±7 min
                    // of the time this boot was recorded.
                    if (latestBoot.IsUpdate && IsDateInRange(latestBoot.Time, timeOfLastBoot, 7 * 60 * 1000)) //+-7min between update and boot time
                    {
                        //update the latest boot time in db 
                        var rowCondition = new Dictionary<string, string>
                        {
                            { BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(timeOfLastBoot) }                           
                        };

                        // The row is matched by the exact Date string written in OnBootTimeReady,
                        // and only its Reason changes, to Update.
                        DatabaseService.Update("BootOptimizerHistory",
                            new Dictionary<string, string>
                            {
                                { BootOptimizerHistoryTableColumn.Reason.ToString(), ((int) BootTimeReason.Update).ToString("d") }
                            },
                            rowCondition);

                        Log.Info(LogModule.SpotlightService, string.Format("Updated BootTimeReason to Windows Update at time {0}", latestBoot.Time));
                    }
                }
                catch(Exception ex)
                {
                    Log.Warning(LogModule.SpotlightService, string.Format("Could not check for Windows update entry: {0}", ex));
                }
            });
        }

        /// <summary>
        /// Only the first date is converted to UTC; the second is compared as given, which fits
        /// rebootTime taken from DateTime.UtcNow. The window is half-open, [other − ms, other +
        /// ms), so a date exactly ms later is outside it.
        /// </summary>
        private bool IsDateInRange(DateTime dateToCheck, DateTime otherDateToCheck, int milliseconds)
        {
            dateToCheck = dateToCheck.ToUniversalTime();
            bool result = (dateToCheck >= otherDateToCheck.AddMilliseconds(-milliseconds) && dateToCheck < otherDateToCheck.AddMilliseconds(milliseconds));
            Log.Spam(LogModule.SpotlightService, string.Format("Is the date in range? {0} (date 1: {1}, date 2: {2}, -+{3}ms)", result, dateToCheck, otherDateToCheck, milliseconds));
            return result;
        }

        /// <summary>
        /// Returns the new counter value. An optimized boot stores 2; otherwise a stored value of 0
        /// or more is decremented and saved, and a missing value reads as -1 and is left alone.
        /// Traced from an optimized boot: 2, then 1, 0, and -1 on the third later boot.
        /// </summary>
        private int UpdateRetryCountForImprovedTime(bool optimized)
        {
            int triesToGetImprovedTime = 0;
            if (optimized)
            {
                triesToGetImprovedTime = int.Parse("2");
                _registry.SetValue(_bootOptimizerRegKey, "TriesToGetImprovedTime", triesToGetImprovedTime, RegistryValueKind.DWord);
            }
            else
            {
                triesToGetImprovedTime = _registry.ReadInteger(_bootOptimizerRegKey, "TriesToGetImprovedTime", -1);
                if (triesToGetImprovedTime >= 0)
                {
                    _registry.SetValue(_bootOptimizerRegKey, "TriesToGetImprovedTime", --triesToGetImprovedTime, RegistryValueKind.DWord);
                }
            }
            return triesToGetImprovedTime;
        }

        /// <summary>
        /// Nothing is written when no time was saved, so the counter keeps running down for the
        /// next boot.
        /// </summary>
        private void UpdateBootTimeSaved(uint bootTime, bool ultraOptimized)
        {
            uint timeSaved = GetBootTimeSaved(bootTime, ultraOptimized);
            if (timeSaved == 0)
            {
                return;
            }

            // -1 ends further attempts: UpdateRetryCountForImprovedTime then returns -1 and
            // OnBootTimeReady skips this method for unoptimized boots.
            _registry.SetValue(_bootOptimizerRegKey, "TriesToGetImprovedTime", -1, RegistryValueKind.DWord);

            //UserBenefits
            var item = new List<Dictionary<string, string>>
            {
                new Dictionary<string, string>
                {
                    { UserBenefitsColumn.Type.ToString(), "1" }, //1 -> boot time value type
                    { UserBenefitsColumn.Value.ToString(), timeSaved.ToString() },
                    { UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(DateTime.Today) }, //date (time-part gets removed)
                }
            };

            DatabaseService.BulkInsert("UserBenefits",item);

            //CustomerValue
            long customerValue = 0;

            // CustomerValue holds a running total under the BootTimeSaved key; it is read, created
            // with 0 if missing, then overwritten with the sum, e.g. 30 stored plus 12 saved gives
            // 42.
            var condition = new Dictionary<string, string>
            {
                { CustomerValueTableColumn.Key.ToString(), CustomerValue.BootTimeSaved.ToString() }
            };

            DatabaseBackendExecuteResults result = DatabaseService.Select("CustomerValue", condition);

            if (result.Any())
            {
                try
                {
                    // If the stored value can't be read, customerValue stays 0 and the row is set
                    // to this run's saving alone.
                    customerValue = TableHelper.ToLong(((result[0]["Value"])));

                }
                catch (Exception e)
                {
                    Log.Error(LogModule.SpotlightService, "Can't get BootTimeSaved, error = " + e.Message);
                }
            }
            else
            {
                DatabaseService.Insert(
                    "CustomerValue",
                    new Dictionary<string, string>
                    {
                        { CustomerValueTableColumn.Key.ToString(), CustomerValue.BootTimeSaved.ToString() },
                        { CustomerValueTableColumn.Value.ToString(), "0" }
                    });
            }

            customerValue += timeSaved;

            DatabaseService.Update("CustomerValue",
                new Dictionary<string, string> { { CustomerValueTableColumn.Value.ToString(), customerValue.ToString() } },
                condition);

            //Send mixpanel event
            MixpanelService.SendEvent(new MixpanelSendEventArgs
            {
                Name = MixpanelEventName.CalculateTime,
                Keys = new List<MixpanelEventKey> { MixpanelEventKey.GamingBoosterType, MixpanelEventKey.CalculateTimeValue },
                Values = new List<string> { "boot time saved", customerValue.ToString() }
            });
        }

        /// <summary>
        /// True when any history row, of any age or boot time, has Optimized set to 1; a null
        /// result counts as false.
        /// </summary>
        private bool GetWasOptimizedBefore()
        {
            var condition = new Dictionary<string, string>
            {
                { BootOptimizerHistoryTableColumn.Optimized.ToString(), "1" }
            };

            DatabaseBackendExecuteResults result = DatabaseService.Select("BootOptimizerHistory", condition);

            return result != null && result.Any();
        }

        /// <summary>
        /// Compares this boot's time against recent history through BootTimeHelper.CalcSavedTime.
        /// </summary>
        private uint GetBootTimeSaved(uint bootTime, bool ultraOptimized)
        {
            // With the counter set by UpdateRetryCountForImprovedTime just before,
            // numberOfRestartsInGBDone is 0 for the optimized boot itself, then 1 and 2 for the
            // following boots; it marks where the ultra mode restarts start in the list below.
            int triesToGetImprovedTime = _registry.ReadInteger(_bootOptimizerRegKey, "TriesToGetImprovedTime", "2");
            int numberOfRestartsInGBDone = int.Parse("2") - triesToGetImprovedTime;

            // Ultra mode restarts are left out of the comparison: NumberOfRestarts − 1 of them, 4
            // by default, which makes numOfLastItems 10.
            int numberOfRestartsToEvaluate = ultraOptimized ? (_registry.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts", "5") - 1) : 0;

            int numOfLastItems = 6 + numberOfRestartsToEvaluate; //always compare last 6 "bootings". If one has been 'part' of the ultra mode then take one more.

            var historyTimes = ReadHistoryFromDB(numOfLastItems);
            var historyTimesCount = historyTimes.Count;
            // Returns 0 when the database holds no more entries than the restarts to be dropped.
            if (historyTimesCount <= numberOfRestartsToEvaluate)
            {
                Log.Error(LogModule.SpotlightService, "Not enough boot time entries to get boot time saved: " + historyTimesCount);
                return 0;
            }

            //Append reboot times (with event log entries) if the current amount does not meet the requirement
            bool atLeastOneItemAppended = false;
            if (historyTimesCount < numOfLastItems)
            {
                // Asks the event log for as many entries as are missing.
                atLeastOneItemAppended = AppendWithEventLog(historyTimes, numOfLastItems - historyTimesCount);
            }
            
            // After dropping the newest entry and the ultra restarts, at least one value must
            // remain to compare against.
            if (historyTimes.Count < 2 + numberOfRestartsToEvaluate)
            {
                return 0; //not enough reboot times
            }

            // historyTimes is newest first, so Skip(1) drops the boot just stored; e.g. ultra
            // mode, counter 2, 10 entries: 9 remain, and RemoveRange(0, 4) leaves 5.
            var rebootTimesWithoutLast = new List<uint>(historyTimes.Select(item => item.Value.Item1).Skip(1));
            rebootTimesWithoutLast.RemoveRange(numberOfRestartsInGBDone, numberOfRestartsToEvaluate); //ignore reboot times of ultra mode, because we use shutdown (with off/on) and not restart :/

            uint[] rebootTimesArray = rebootTimesWithoutLast.ToArray();
           
            uint bootTimeSaved = BootTimeHelper.CalcSavedTime(bootTime, rebootTimesArray);

            // The second result uses only the first historyTimesCount − 1 array values, which with
            // no ultra restarts removed are exactly the database entries besides the newest; the
            // larger result wins, and the flag stays true only when the appended values raised it.
            if (atLeastOneItemAppended && historyTimesCount > 1)
            {
                //if we've appended an item ('event log'), then also get time saved without appending and compare the results
                uint bootTimeSaved2 = BootTimeHelper.CalcSavedTime(bootTime, rebootTimesArray.Take(historyTimesCount - 1).ToArray());

                atLeastOneItemAppended = (bootTimeSaved > bootTimeSaved2);

                bootTimeSaved = Math.Max(bootTimeSaved, bootTimeSaved2);
            }

            //overwrite the data of reboot times if we've appended an event log item (so we can't manually modify it anymore)
            if (atLeastOneItemAppended)
            {
                List<uint> middleValues = BootTimeHelper.MiddleValues(rebootTimesArray);
                int i = 0;
                // Positions from historyTimesCount on are the appended event log entries; those
                // whose value is among BootTimeHelper.MiddleValues of the compared array are
                // written to BootOptimizerHistory so later reads find them in the database.
                foreach (var historyItem in historyTimes)
                {
                    if (middleValues.Contains(historyItem.Value.Item1) && i >= historyTimesCount) //only appended log items and values we've used for the 'calculation' of the saved time
                    {
                        var newData = new Dictionary<string, string>
                        {
                            { BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(historyItem.Key) },
                            { BootOptimizerHistoryTableColumn.BootTime.ToString(), historyItem.Value.Item1.ToString() },
                            { BootOptimizerHistoryTableColumn.Optimized.ToString(), TableHelper.FromBool(historyItem.Value.Item2) },
                            { BootOptimizerHistoryTableColumn.Reason.ToString(), ((int)historyItem.Value.Item3).ToString("d")}
                        };

                        DatabaseService.Insert("BootOptimizerHistory", newData);
                    }
                    i++;
                }
            }
            Log.Info(LogModule.SpotlightService, string.Format("Boot time saved = {0} sec.", bootTimeSaved));
            return bootTimeSaved;
        }

        /// <summary>
        /// Returns up to numOfLastItems entries, newest first, keyed by boot date with (seconds,
        /// optimized, reason); callers read the result in this enumeration order.
        /// </summary>
        private Dictionary<DateTime, Tuple<uint, bool, BootTimeReason>> ReadHistoryFromDB(int numOfLastItems)
        {
            // The SortedDictionary orders by date ascending; a row with a duplicate date makes Add
            // throw and is skipped like any other unreadable row.
            var sortedResult = new SortedDictionary<DateTime, Tuple<uint, bool, BootTimeReason>>(); //sorted by time = timestamp, key

            //query all entries, index of optimization is index on db-based enumeration 
            var condition = new Dictionary<string, string>
            {
                {BootOptimizerHistoryTableColumn.BootTime.ToString(), "? < " + 900u } //bigger than timeout value will be ignored
            };

            //get data from bootoptimizerhistory-table
            DatabaseBackendExecuteResults result = DatabaseService.Select("BootOptimizerHistory", condition);

            // resultLength is decremented for each skipped row, so after the loop it matches
            // sortedResult.Count.
            int resultLength = result.Count;
            int indexOfLastOptimization = -1;
            DateTime lastOptimizationTimeStamp = DateTime.MinValue;

            int index = 0;
            foreach (var resultItem in result)
            {
                var time = TableHelper.ToDateTime(resultItem[BootOptimizerHistoryTableColumn.Date.ToString()]);
                try
                {
                    var value = Convert.ToUInt32(TableHelper.ToLong(resultItem[BootOptimizerHistoryTableColumn.BootTime.ToString()]));
                    var wasOptimized = TableHelper.ToBool(resultItem[BootOptimizerHistoryTableColumn.Optimized.ToString()]);
                    var reason = (BootTimeReason)TableHelper.ToInt(resultItem[BootOptimizerHistoryTableColumn.Reason.ToString()]);

                    sortedResult.Add(time, new Tuple<uint, bool, BootTimeReason>(value, wasOptimized, reason));
                    if (wasOptimized)
                    {
                        lastOptimizationTimeStamp = time;
                        indexOfLastOptimization = index;
                    }
                    index++;
                }
                catch(Exception ex)
                {
                    Log.Error(LogModule.SpotlightService, "Skip boot time db-record due to error: " + ex.Message);
                    resultLength--;
                }
            }

            //that's the index from back (because we're 'counting' from re-implemented reversed result (see in next 'if'))
            if (indexOfLastOptimization >= 0)
            {
                // Turned into a position counted from the newest entry; e.g. 10 kept rows with the
                // last optimized one at index 7 gives 2.
                indexOfLastOptimization = resultLength - 1 - indexOfLastOptimization;
            }

            // When the latest optimized entry falls outside the newest numOfLastItems, it replaces
            // the oldest one taken, so the count stays the same; e.g. 6 requested and the
            // optimization 8 from the end gives the 5 newest plus that entry.
            var finalResult = new Dictionary<DateTime, Tuple<uint, bool, BootTimeReason>>();

            //return with empty list
            if (resultLength == 0)
            {
                return finalResult;
            }

            // A request larger than what is stored is capped to the stored count.
            if (resultLength < numOfLastItems)
            {
                numOfLastItems = resultLength;
            }

            //get requested number of 'last' items
            for (int i=resultLength - 1, j=0; j<numOfLastItems && i>=0; j++, i--)
            {
                // Walks sortedResult from its newest entry backwards, so finalResult is filled
                // newest first.
                var el = sortedResult.ElementAt(i);
                finalResult.Add(el.Key, new Tuple<uint, bool, BootTimeReason>(el.Value.Item1, el.Value.Item2, el.Value.Item3));
            }
                       
            //Keep "always" the most recent optimization time in the list (we only need the received number of last items)
            if (indexOfLastOptimization >= numOfLastItems)
            {
                //remove oldest item in list
                finalResult.Remove(finalResult.ElementAt(numOfLastItems - 1).Key);
                //append last optimization time with updated time (timeout changes over time);
                finalResult.Add(lastOptimizationTimeStamp, new Tuple<uint, bool, BootTimeReason>(sortedResult[lastOptimizationTimeStamp].Item1, true, sortedResult[lastOptimizationTimeStamp].Item3));
            }

            return finalResult;
        }

        /// <summary>
        /// Eperimental stuff to get boot time even the host process was NOT started for a longer time
        /// </summary>
        private bool AppendWithEventLog(Dictionary<DateTime, Tuple<uint, bool, BootTimeReason>> dbHistory, int numOfLastItems)
        {
            // Reads boot durations keyed by date from the event log, asking for the number of
            // missing entries.
            Dictionary<DateTime, uint> fiveMinutes = BootTimeEventLogReader.Read(numOfLastItems);
            if (!fiveMinutes.Any())
            {
                return false;
            }

            // Entries go in, in reverse of the reader's order, scaled by 1.10, unoptimized and
            // with reason Unknown. Each must be at least 5 minutes from every key already present,
            // including ones added in this loop, so Add never meets a duplicate date.
            foreach (var newItem in fiveMinutes.Reverse())
            {
                //check that there is no item in the result with a reboot time +- 5 minutes from the event log...
                if (dbHistory.All(item => item.Key <= newItem.Key.AddMinutes(-5) || item.Key >= newItem.Key.AddMinutes(5)))
                {
                    //add missing data from event log (uint => sec, long => ms)
                    dbHistory.Add(newItem.Key, new Tuple<uint, bool, BootTimeReason>((uint)(_fakeTimePercent * newItem.Value), false, BootTimeReason.Unknown));
                }
            }
            // Returns true whenever the log yielded entries, even if all were too close to
            // existing ones; GetBootTimeSaved then compares results with and without them.
            return true;
        }

        /// <summary>
        /// Resolves each backend only while its field is null and only if the container has a
        /// registration, so a missing registration leaves the field null and is tried again on the
        /// next call.
        /// </summary>
        private void InitBackends()
        {
            if (_backend == null)
            {
                if (Container.IsRegistered<IBootTimeBackend>())
                {
                    _backend = Container.Resolve<IBootTimeBackend>();
                }
            }

            if (_registry == null)
            {
                if (Container.IsRegistered<IRegistryBackend>())
                {
                    _registry = Container.Resolve<IRegistryBackend>();
                }
            }

            if (_windowsUpdateBackend == null)
            {
                if (Container.IsRegistered<IWindowsUpdateBackend>())
                {
                    _windowsUpdateBackend = Container.Resolve<IWindowsUpdateBackend>();
                }
            }
        }

        /// <summary>
        /// Builds "new last min max ultra gb" from up to 10 history items, newest first, or returns
        /// an empty string when history can't be read or the newest time is 0.
        /// </summary>
        private string GetBootTimePopupCmdArgs(BootTimeReadyEventArgs e)
        {
            uint newBootTime = 0;
            uint lastBootTime = 0;
            uint minBootTime = 0;
            uint maxBootTime = 0;

            uint bootTimeGB = 0;

            BootTimeGetHistoryResponse history = GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = 10 }); //last x boot times
            if (history.Response != EResponse.Ok)
            {
                return string.Empty;
            }
            int historyItemCount = history.Items.Count;
            if (historyItemCount > 0)
            {
                if (history.LastOptimizationIndex >= 0)
                {
                    if(e.UltraOptimized)
                    {
                        // In ultra mode the entry NumberOfRestarts positions back (5 by default)
                        // is taken as the time before the ultra restarts; if history is shorter,
                        // the newest item is used.
                        int numberOfRestarts = _registry.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts",
                            Convert.ToInt32("5"));

                        if(numberOfRestarts < historyItemCount)
                        {
                            //from last user optimization with ultra mode
                            bootTimeGB = Convert.ToUInt32(history.Items[numberOfRestarts].Duration);
                        }
                        else
                        {
                            //if ultra mode restart(s) reside(s) outside the past 6 restarts (history)
                            bootTimeGB = Convert.ToUInt32(history.Items[0].Duration);
                        }
                    }

                    // Limits the range to the newest item through the optimized entry at
                    // LastOptimizationIndex, whose time becomes lastBootTime; e.g. durations [30,
                    // 45, 50, 60] with index 2 give lastBootTime 50 and range [30, 45, 50].
                    historyItemCount = history.LastOptimizationIndex + 1;
                    //from this restart (=='now' or the time when gaming booster got enabled)
                    lastBootTime = Convert.ToUInt32(history.Items[historyItemCount - 1].Duration);
                }

                // Collects the first historyItemCount durations (all items when none is
                // optimized); the range above gives newBootTime 30, min 30, max 50, and the string
                // "30 50 30 50 0 0" when not ultra.
                int currentItemCount = 0;
                var bootTimesBeforeOptimized = new List<uint>();
                foreach (var historyResult in history.Items)
                {
                    bootTimesBeforeOptimized.Add(Convert.ToUInt32(historyResult.Duration));
                    if (++currentItemCount >= historyItemCount)
                    {
                        break;
                    }
                }

                newBootTime = bootTimesBeforeOptimized[0]; //from this restart (new boot time, if gaming booster is not active)                
                minBootTime = bootTimesBeforeOptimized.Min(); //of the last x bootings
                maxBootTime = bootTimesBeforeOptimized.Max(); //of the last x bootings
            }

            if (newBootTime <= 0)
            {
                return string.Empty;
            }

            return string.Format("{0} {1} {2} {3} {4} {5}", newBootTime, lastBootTime, minBootTime, maxBootTime, e.UltraOptimized ? "1" : "0", bootTimeGB);
        }

        /// <summary>
        /// Shows the popup only with arguments, a positive session id and a nonzero ShowBootTime
        /// value, which defaults to 0 and so is off unless set.
        /// </summary>
        private void ShowBootTimePopup(string cmdArgs)
        {
            if (string.IsNullOrWhiteSpace(cmdArgs) || _sessionId <= 0)
            {
                return;
            }

            // Same key as _bootOptimizerRegKey.
            var settingsKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
            if (_registry.ReadInteger(settingsKey, "ShowBootTime", "0") == 0)
            {
                return;
            }

            // The popup is started through the optimizer host client in the session from Run,
            // using the executable in this assembly's folder and the arguments prefixed by
            // BootTimeWindow.
            var optimizerHostClient = new OptimizerHostCommandsClient();
            if (optimizerHostClient.Connect())
            {
                string pathToPopupExe = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                optimizerHostClient.StartProcess(optimizerHostClient.CreateUniqueProcId("SystemSpeedupPopupBootTimeWindow"),
                    pathToPopupExe, "BootTimeWindow " + cmdArgs,
                    _sessionId);
                optimizerHostClient.Disconnect();
            }
            else
            {
                Log.Error(LogModule.SpotlightService, "Can't connect to optimizer host to show boot time popup in the user context");
            }
        }

        /// <summary>
        /// Reads through the static RegistryHelper rather than _registry; a missing value reads as
        /// 1, so calculation is on unless CalculateBootTime is 0.
        /// </summary>
        private static bool DoBootTime()
        {
            var registryKey = Path.Combine(GlobalDefinitions.RegKey, "BootOptimizer");
            return RegistryHelper.ReadInteger(registryKey, "CalculateBootTime", "1") != 0;
        }
    }
}
