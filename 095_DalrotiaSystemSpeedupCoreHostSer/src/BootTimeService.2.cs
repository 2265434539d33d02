/*
 * Reports and measures Windows boot durations. It reads stored boot records from the
 * BootOptimizerHistory table, tops them up with event-log readings when needed, and turns them
 * into a history response, a saved-time figure and arguments for a popup window. Run starts the
 * boot-time backend once per process and blocks until readiness is signalled, while GetSystemState
 * reports when that backend has finished. ReadHistoryFromDB feeds GetHistory and GetBootTimeSaved,
 * and GetBootTimePopupCmdArgs builds on GetHistory. Backends are resolved lazily by InitBackends,
 * so Container must be set before GetSystemState or Run.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
    using Dalrotia.SystemSpeedup.Core.Common.Library;
    using Dalrotia.SystemSpeedup.Core.Host.Database;
    using Dalrotia.SystemSpeedup.Core.Services.Interface;
    using Dalrotia.SystemSpeedup.Infrastructure.Database;
    using Microsoft.Practices.Unity;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    public partial class BootTimeService : HostBaseService
    {
        /// <summary>
        /// InitBackends dereferences this to resolve the backends, so it must be assigned first.
        /// </summary>
        public IUnityContainer Container { get; set; }
        public IMixpanelServiceHost MixpanelService { get; set; }
        public IDatabaseService DatabaseService { get; set; }

        public event BootTimeSystemIsReadyEventHandler SystemIsReady;

        /// <summary>
        /// Static, so every instance shares it: once any Run call passes the check it stays false
        /// for the process, and later calls get NOT_ALLOWED.
        /// </summary>
        private static bool _firstInstance = true;
        private static readonly object SynchInstance;

        /// <summary>
        /// Built once in the constructor; the saved-time and popup code both read NumberOfRestarts
        /// under it.
        /// </summary>
        private string _bootOptimizerRegKey;

        public BootTimeService()
        {
            this._bootOptimizerRegKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
        }

        static BootTimeService()
        {
            SynchInstance = new object();
        }

        public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args)
        {
            try
            {
                // This is the only non-success result: an empty history or a caught exception
                // still returns SUCCESS, with Items left unset.
                if (!GlobalFunctions.IsVistaOrHigher())
                {
                    return new BootTimeGetHistoryResponse
                    {
                        Response = EResponse.GENERAL_ERROR
                    };
                }

                // Zero or negative requests reach ReadHistoryFromDB as 0.
                int numOfLastItems = 0;
                if (args.NumOfLastItems > 0)
                {
                    numOfLastItems = args.NumOfLastItems;
                }

                Dictionary<DateTime, Tuple<uint, bool>> history = ReadHistoryFromDB(numOfLastItems);
                if (history.Any())
                {
                    // Sorting is needed because ReadHistoryFromDB returns a plain Dictionary;
                    // after it, index 0 is the newest boot.
                    IOrderedEnumerable<KeyValuePair<DateTime, Tuple<uint, bool>>> sortedHistory = history.OrderByDescending(item => item.Key);

                    List<BootTimeGetHistoryItemResponse> items = new List<BootTimeGetHistoryItemResponse>();

                    int lastOptimizationIndex = -1;
                    int index = 0;
                    foreach(KeyValuePair<DateTime, Tuple<uint, bool>> item in sortedHistory)
                    {
                        items.Add(new BootTimeGetHistoryItemResponse()
                        {
                            Date = item.Key,
                            Duration = item.Value.Item1
                        });

                        // Overwritten for each optimized entry, so it ends at the oldest optimized
                        // boot in the list, counted from the newest.
                        if (item.Value.Item2)
                        {
                            lastOptimizationIndex = index;
                        }

                        index++;
                    }

                    return new BootTimeGetHistoryResponse()
                    {
                        Response = EResponse.SUCCESS,
                        Items = items,
                        LastOptimizationIndex = lastOptimizationIndex
                    };
                }
            }
            catch(Exception ex)
            {
                Log.Error(LogModule.Application, "Unable to get boot history: " + ex.Message);
            }

            return new BootTimeGetHistoryResponse()
            {
                Response = EResponse.SUCCESS
            };
        }

        public BootTimeGetSystemStateResponse GetSystemState()
        {
            InitBackends();

            // Running becomes Stopped once the backend reports the system ready; any other state
            // is returned unchanged.
            if (_systemState == BootTimeSystemState.Running && _backend.GetSystemReady())
            {
                _systemState = BootTimeSystemState.Stopped;
            }

            return new BootTimeGetSystemStateResponse()
            {
                State = _systemState,
                Response = EResponse.SUCCESS
            };
        }

        public DefaultResponse Run(BootTimeRunArgs args)
        {
            InitBackends();

            // The check and the clear happen under one static lock, so two concurrent first calls
            // cannot both start the backend.
            lock (SynchInstance)
            {
                if (!_firstInstance)
                {
                    return new DefaultResponse()
                    {
                        Response = EResponse.NOT_ALLOWED
                    };

                }

                _firstInstance = false;
            }

            _sessionId = args.SessionId;
            // The event is created before the handler is subscribed and the backend started, and
            // WaitOne then holds this call until the event is set.
            _bootTimeReadyEvent = new System.Threading.ManualResetEvent(false);

            _backend.BootTimeReady += new BootTimeReadyEventHandler(BackendBootTimeReady);
            _backend.Run();

            _bootTimeReadyEvent.WaitOne();

            return new DefaultResponse()
            {
                Response = EResponse.SUCCESS
            };
        }

        /// <summary>
        /// Reads 6 + num newest rows, where num is NumberOfRestarts - 1 for ultra optimization
        /// (default 5, so 4) and 0 otherwise. The newest num + 1 boots are treated as the current
        /// run and skipped, and the older rows are compared against bootTime. Example: not ultra
        /// reads 6 rows, skips 1 and passes up to 5 older durations; default ultra reads 10 and
        /// skips 5.
        /// </summary>
        private uint GetBootTimeSaved(uint bootTime, bool ultraOptimized)
        {
            int num = 0;
            if (ultraOptimized)
            {
                int regNum = RegistryHelper.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts", "5");
                num = regNum - 1;
            }

            Dictionary<DateTime, Tuple<uint, bool>> history = ReadHistoryFromDB(6 + num);
            int histCount = history.Count();
            if(histCount <= num)
            {
                Log.Error(LogModule.Application, "Not enough boot time entries to get boot time saved: " + histCount);
                return 0;
            }

            // Relies on the first entry being the newest, the order in which ReadHistoryFromDB
            // inserts them; no saving is reported unless that boot is optimized.
            if(!history.First().Value.Item2)
            {
                // last record is not pefect
                return 0;
            }

            // Too few database rows are supplemented from the event log, and at least 2 + num
            // entries are needed afterwards.
            if(histCount < 6 + num)
            {
                AppendWithEventLog(history, 5 + num - histCount);
            }

            if(history.Count() < 2 + num)
            {
                return 0;
            }
            // Event-log additions sit at the end of the dictionary, so they become the oldest
            // comparison values.
            uint[] durations = history.Select(item => item.Value.Item1).Skip(1 + num).ToArray();

            uint savedTime = BootTimeHelper.CalcSavedTime(bootTime, durations);
            Log.Info(LogModule.Application, string.Format("Boot time saved = {0} sec.", savedTime));

            return savedTime;
        }

        /// <summary>
        /// Collects all rows into a date-sorted dictionary, then returns the newest numOfLastItems
        /// rows, newest first. If the last optimized row falls outside that window, it replaces the
        /// window's oldest entry so callers can still find it.
        /// </summary>
        private Dictionary<DateTime, Tuple<uint, bool>> ReadHistoryFromDB(int numOfLastItems)
        {
            SortedDictionary<DateTime, Tuple<uint, bool>> fullHistory = new SortedDictionary<DateTime, Tuple<uint, bool>>();

            Dictionary<string, string> conditions = new Dictionary<string, string>();
            // The condition string, built with the constant 900, is interpreted by the database
            // service.
            conditions.Add(BootOptimizerHistoryTableColumn.BootTime.ToString(), "! < " + 900u);
            DatabaseBackendExecuteResults result = this.DatabaseService.Select("BootOptimizerHistory", conditions);

            int count = result.Count;
            int lastOptimizationIndex = -1;
            DateTime lastOptimizationDate = DateTime.MinValue;
            int index = 0;
            foreach (DatabaseBackendExecuteResultItem item in result)
            {
                DateTime date = TableHelper.ToDateTime(item[BootOptimizerHistoryTableColumn.DateTime.ToString()]);

                try
                {
                    uint bootTime = Convert.ToUInt32(TableHelper.ToLong(item[BootOptimizerHistoryTableColumn.BootTime.ToString()]));
                    bool optimized = TableHelper.ToBool(item[BootOptimizerHistoryTableColumn.IsOptimized.ToString()]);
                    
                    // A duplicate date makes Add throw and is handled like a bad value: logged,
                    // skipped and removed from count. The date conversion sits outside the try, so
                    // its failure leaves the method.
                    fullHistory.Add(date, Tuple.Create<uint, bool>(bootTime, optimized));

                    if (optimized)
                    {
                        lastOptimizationDate = date;
                        lastOptimizationIndex = index;
                    }

                    index++;
                }
                catch(Exception ex)
                {
                    Log.Error(LogModule.Application, "Skip boot time db-record due to error: " + ex.Message);
                    count--;
                    continue;
                }
            }

            if(lastOptimizationIndex >= 0)
            {
                // Turns the position into a distance from the newest row. Both the index and count
                // skip failed rows.
                lastOptimizationIndex = count - 1 - lastOptimizationIndex;
            }

            Dictionary<DateTime, Tuple<uint, bool>> limitedHistory = new Dictionary<DateTime, Tuple<uint, bool>>();

            if (count == 0)
            {
                return limitedHistory;
            }

            if (count < numOfLastItems)
            {
                numOfLastItems = count;
            }

            // Walks the sorted dictionary from its end, so limitedHistory is filled newest first.
            for (int i = count - 1, j = 0; j < numOfLastItems && i >= 0; j++, i--)
            {
                KeyValuePair<DateTime, Tuple<uint, bool>> pair = fullHistory.ElementAt(i);
                limitedHistory.Add(pair.Key, Tuple.Create<uint, bool>(pair.Value.Item1, pair.Value.Item2));
            }

            // Example: count 20, numOfLastItems 6, last optimization 9 rows back. The sixth-newest
            // entry is dropped, and the optimized row is added with its flag forced to true.
            if(lastOptimizationIndex >= numOfLastItems)
            {
                limitedHistory.Remove(limitedHistory.ElementAt(numOfLastItems - 1).Key);
                limitedHistory.Add(lastOptimizationDate, Tuple.Create<uint, bool>(fullHistory[lastOptimizationDate].Item1, true));
            }

            return limitedHistory;
        }

        /// <summary>
        /// Adds event-log boots that are not within five minutes of any entry already in dbHistory,
        /// including earlier additions. Example: with a stored boot at 10:00, a logged boot at
        /// 10:03 is skipped but one at 10:05 is added. This also keeps Add from failing on an
        /// identical key.
        /// </summary>
        private void AppendWithEventLog(Dictionary<DateTime, Tuple<uint, bool>> dbHistory, int numOfLastItems)
        {
            Dictionary<DateTime, uint> eventLogHistory = BootTimeEventLogReader.Read(numOfLastItems);
            if (!eventLogHistory.Any())
            {
                return;
            }

            foreach (KeyValuePair<DateTime, uint> newItem in eventLogHistory.Reverse())
            {
                if (dbHistory.All(item => item.Key <= (newItem.Key.AddMinutes(-5)) || item.Key >= (newItem.Key.AddMinutes(5))))
                {
                    dbHistory.Add(newItem.Key, Tuple.Create<uint, bool>(newItem.Value, false));
                }
            }
        }

        private void InitBackends()
        {
            // Each backend is resolved only while its field is null and its interface is
            // registered; otherwise the field stays as it is.
            if (_backend == null && Container.IsRegistered<IBootTimeBackend>())
            {
                _backend = Container.Resolve<IBootTimeBackend>();
            }

            if (_registry == null && Container.IsRegistered<IRegistryBackend>())
            {
                _registry = Container.Resolve<IRegistryBackend>();
            }
        }

        /// <summary>
        /// Builds "current previous min max ultraFlag ultraMax" from the 10 newest boots. Min and
        /// max cover only the boots from the newest back to the last optimization. Example:
        /// durations 40, 45, 60, 70 with LastOptimizationIndex 2 give previous 60 over 40, 45, 60,
        /// so the result is "40 60 40 60 0 0".
        /// </summary>
        private string GetBootTimePopupCmdArgs(BootTimeReadyEventArgs e)
        {
            uint currentBootTime = 0;
            uint previousBootTime = 0;
            uint minBootTime = 0;
            uint maxBootTime = 0;
            uint ultraMaxBootTime = 0; // detected if Ultra Optimization enabled

            BootTimeGetHistoryArgs args = new BootTimeGetHistoryArgs();
            args.NumOfLastItems = 10;
            BootTimeGetHistoryResponse response = GetHistory(args);
            if (response.Response != EResponse.SUCCESS)
            {
                return string.Empty;
            }

            int totalItems = response.Items.Count;
            if (totalItems > 0)
            {
                if (response.LastOptimizationIndex >= 0)
                {
                    if (e.UltraOptimized)
                    {
                        int numOfRestarts = _registry.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts", Convert.ToInt32("5"));
                        // Takes the entry numOfRestarts boots back, or the newest entry when the
                        // list is shorter than that.
                        ultraMaxBootTime = numOfRestarts < totalItems ? Convert.ToUInt32(response.Items[numOfRestarts].Duration) : Convert.ToUInt32(response.Items[0].Duration);
                    }

                    // Cuts the statistics at the optimized boot, whose own duration becomes
                    // previousBootTime.
                    totalItems = response.LastOptimizationIndex + 1;

                    previousBootTime = Convert.ToUInt32(response.Items[totalItems - 1].Duration);
                }

                int i = 0;
                List<uint> durations = new List<uint>();
                foreach (BootTimeGetHistoryItemResponse item in response.Items)
                {
                    durations.Add(Convert.ToUInt32(item.Duration));

                    // Stops after totalItems durations; without an optimization, all returned
                    // items are used.
                    if (++i >= totalItems)
                    {
                        break;
                    }
                }

                currentBootTime = durations[0];
                minBootTime = durations.Min();
                maxBootTime = durations.Max();
            }

            // An empty history leaves currentBootTime at 0, which yields an empty string and so no
            // popup.
            if(currentBootTime <= 0)
            {
                return string.Empty;
            }

            return string.Format("{0} {1} {2} {3} {4} {5}", currentBootTime, previousBootTime, minBootTime, maxBootTime, e.UltraOptimized ? "1" : "0", ultraMaxBootTime);
        }

        private void ShowBootTimePopup(string cmdArgs)
        {
            // Both an empty argument string and a session id below 1 suppress the popup.
            if (string.IsNullOrWhiteSpace(cmdArgs) || _sessionId < 1)
            {
                // no need to show time counter
                return;
            }

            string regKey = Path.Combine(GlobalDefinitions.SpeedupRegKey, "BootOptimizer");
            // A stored 0 disables the popup; a missing value defaults to 1, which keeps it on.
            if (RegistryHelper.ReadInteger(regKey, "ShowBootTime", "1") == 0)
            {
                return;
            }

            OptimizerHostCommandsClient ohClient = new OptimizerHostCommandsClient();
            if (ohClient.Connect())
            {
                // The popup executable is expected next to the running assembly. It is started
                // through the optimizer host in the session stored by Run, with BootTimeWindow as
                // its first argument.
                string exePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.SystemSpeedup.UI.Popup.exe");
                ohClient.StartProcess("SystemSpeedupPopupBootTimeWindow", exePath, "BootTimeWindow " + cmdArgs, _sessionId);

                ohClient.Disconnect();

                return;
            }

            // A failed connection is only logged, so the popup is silently missing for the user.
            Log.Error(LogModule.Application, "Can't connect to optimizer host to show boot time popup in the user context");
        }
    }
}
