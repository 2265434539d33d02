using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Core.Host.Database;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Common.Tools.OptimizerHostClient;
using Dalrotia.Optimizer.Infrastructure.Database;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.Core.Host.Services
{
	public class BootTimeService : HostBaseService, IBootTimeServiceHost
	{
		public event BootTimeSystemIsReadyEventHandler SystemIsReady;
		
		[Dependency] public IUnityContainer Container { get; set; }
		[Dependency] public IMixpanelServiceHost MixpanelService { get; set; }
		[Dependency] public IDatabaseService DatabaseService { get; set; }
	
		public BootTimeGetHistoryResponse GetHistory(BootTimeGetHistoryArgs args)
		{
			try
			{
				// Before Vista the history is not supported, so this returns Error. Any exception
				// and an empty history both still return Ok with no items.
				if (!GlobalFunctions.IsVistaOrHigher())
				{
					return new BootTimeGetHistoryResponse { Response = EResponse.Error };
				}

				var lastItems = 0;

				if (args.NumOfLastItems > 0)
				{
					lastItems = args.NumOfLastItems;
				}
				
				var items = ReadHistoryFromDB(lastItems);
				if (items.Any())
				{
					// Newest first. The index of the last optimized item is counted from the start
					// of this order.
					var sortedItems = items.OrderByDescending(item => item.Key);
					
					var eheltheList = new List<BootTimeGetHistoryItemResponse>();
					
					var lastOptimizedIndex = -1;
					var i = 0;
					foreach (var item in sortedItems)
					{
						eheltheList.Add(new BootTimeGetHistoryItemResponse { Date = item.Key, Duration = item.Value.Item1 });
						if (item.Value.Item2)
						{
							// Because iteration runs newest to oldest, this ends on the oldest
							// optimized entry among the returned items.
							lastOptimizedIndex = i;
						}

						++i;
					}
					
					return new BootTimeGetHistoryResponse() { Response = EResponse.Ok, Items = eheltheList, LastOptimizationIndex = lastOptimizedIndex };
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.OMHost, "Unable to get boot history: " + ex.Message);
			}
			return new BootTimeGetHistoryResponse() { Response = EResponse.Ok };
		}

		public BootTimeGetSystemStateResponse GetSystemState()
		{
			InitBackends();
			
			// Once the state is Ready it stays Ready. The backend is asked only while the state is
			// Unknown.
			if (_systemState == BootTimeSystemState.Unknown && _backend.GetSystemReady())
			{
				_systemState = BootTimeSystemState.Ready;
			}

			return new BootTimeGetSystemStateResponse { State = _systemState, Response = EResponse.Ok };
		}

		public DefaultResponse Run(BootTimeRunArgs args)
		{
			InitBackends();
			
			// The flag is static, so only the first Run in the process proceeds, even across
			// instances. Any later call gets Duplicate.
			lock (SynchInstance)
			{
				if (_firstInstance)
				{
					_firstInstance = false;
				}
				else
				{
					// We need this code to not allow code to be run twice
					// in case UninstallTool detects that this DLL is in use
					// and service is restarted
					return new DefaultResponse { Response = EResponse.Duplicate };
				}
			}
			
			_sessionId = args.SessionId;
			_bootTimeReadyEvent = new ManualResetEvent(false);

			_backend.BootTimeReady += BackendBootTimeReady;
			_backend.Run();
			
			// Run blocks until the backend reports the boot time.
			_bootTimeReadyEvent.WaitOne();
			
			return new DefaultResponse { Response = EResponse.Ok };
		}
		
		private void BackendBootTimeReady(object sender, BootTimeReadyEventArgs e)
		{
			try
			{
			var bootTime = _backend.GetBootTimeInSec();
			_systemState = BootTimeSystemState.Ready;

			// Boot times over 300 seconds are treated as unreliable and are neither stored nor
			// used for statistics. The system is still reported as ready and the waiting Run call
			// is still released.
			if (bootTime > 300)
			{
				Log.Info(LogModule.OMHost,
				         string.Format("BootTime.Run: boot time is over 300 sec and therfore does not get saved. Detected boot time: {0}", bootTime),
				         false);
			}
			else if (bootTime > 0)
			{
				// Both kinds of optimization are stored as optimized. UltraOptimized only changes
				// how the comparison offset is chosen.
				var extOptimized = e.Optimized || e.UltraOptimized;

				var inserted = DatabaseService.Insert("BootOptimizerHistory", new Dictionary<string, string>
				                                                                        	 {
				                                                                        	 	{ BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(DateTime.UtcNow) },
				                                                                        	 	{ BootOptimizerHistoryTableColumn.BootTime.ToString(), bootTime.ToString() },
				                                                                        	 	{ BootOptimizerHistoryTableColumn.Optimized.ToString(), TableHelper.FromBool(extOptimized) }
				                                                                        	 });

				if (!inserted)
				{
					Log.Error(LogModule.OMHost, "BootTime.Run: Could not insert boot time into BootOptimizerHistoryTable");
				}

				MixpanelService.SendEvent(new MixpanelSendEventArgs
				                          {
				                          	Name = MixpanelEventName.Statistics,
				                          	Keys = new List<MixpanelEventKey> { MixpanelEventKey.Context, MixpanelEventKey.Value },
				                          	Values = new List<string> { "boot time", bootTime.ToString() }
				                          });
				
				if (extOptimized)
				{
					UpdateBootTimeSaved(bootTime, e.UltraOptimized);
				}
				
				// A reboot event is sent for every stored boot time, whether or not it was
				// optimized.
				Container.Resolve<IBootOptimizerAI>().SendRebootEvent(bootTime);
				
				if (e.Notify)
				{
					var cmdArgs = GetBootTimePopupCmdArgs(e);
					ShowBootTimePopup(cmdArgs);
				}
			}

			if (SystemIsReady != null)
			{
				SystemIsReady(this, new BootTimeSystemIsReadyEventArgs {SessionId = _sessionId});
			}
			}
			finally
			{
			// This releases Run, which blocks until this handler finishes. The event must be set
			// on every path, or Run never returns.
			_bootTimeReadyEvent.Set();
			}
		}

		private void UpdateBootTimeSaved(uint bootTime, bool ultraOptimized)
		{
			// Add current boot time saved to the daily benefits
			var savedTime = GetBootTimeSaved(bootTime, ultraOptimized);
			// Zero means either no saving or not enough history, and in both cases nothing is
			// recorded.
			if (savedTime == 0)
			{
				return;
			}

			var benefits = new List<Dictionary<string, string>>
			               {
			               	new Dictionary<string, string>
			               	{
			               		{ UserBenefitsColumn.Type.ToString(), 1.ToString() },
			               		{ UserBenefitsColumn.Value.ToString(), savedTime.ToString() },
			               		{ UserBenefitsColumn.Date.ToString(), TableHelper.FromDateTime(DateTime.Today) }
			               	}
			               };
			
			DatabaseService.BulkInsert("UserBenefits", benefits);

			long benefit = 0;
			var columns = new Dictionary<string, string>
			              {
			              	{ CustomerValueTableColumn.Key.ToString(), CustomerValue.BootTimeSaved.ToString() } 
			              };
			// This is the running total of seconds saved. If there is no row yet, one is created
			// at 0 and then updated to the new sum. If the stored value can't be read, the total
			// restarts from 0.
			var selectResult = DatabaseService.Select("CustomerValue", columns);
			
			if (selectResult.Any())
			{
				try
				{
					benefit = TableHelper.ToLong(selectResult[0]["Value"]);
				}
				catch (Exception ex)
				{
					Log.Error(LogModule.OMHost, "Can't get BootTimeSaved, error = " + ex.Message);
				}
			}
			else
			{
				DatabaseService.Insert("CustomerValue", new Dictionary<string, string>
				                                                       {
				                                                       	{ CustomerValueTableColumn.Key.ToString(), CustomerValue.BootTimeSaved.ToString() },
				                                                       	{ CustomerValueTableColumn.Value.ToString(), "0" }
				                                                       });
			}

			benefit += savedTime;

			DatabaseService.Update("CustomerValue", new Dictionary<string, string>
			                                                       {
			                                                       	{ CustomerValueTableColumn.Value.ToString(), benefit.ToString() }
			                                                       }, columns);


			MixpanelService.SendEvent(new MixpanelSendEventArgs
			                          {
			                          	Name = MixpanelEventName.Statistics,
			                          	Keys = new List<MixpanelEventKey> { MixpanelEventKey.Context, MixpanelEventKey.Value },
			                          	Values = new List<string> { "boot time saved", benefit.ToString() }
			                          });
		}

		private uint GetBootTimeSaved(uint bootTime, bool ultraOptimized)
		{
			var lastItemsOffset = 0;
			if (ultraOptimized)
			{
				var restarts = RegistryHelper.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts", "5");

				// For ultra optimized after installation compare with boot time before installation
				lastItemsOffset = (restarts - 1);
			}

			const int cHistoryLength = 5;
			
			// Reads 5 comparison entries, plus the current boot, plus the restarts that belong to
			// the ultra optimization.
			var items = ReadHistoryFromDB(cHistoryLength + 1 + lastItemsOffset);
			var historyCount = items.Count;

			// Saved time can only be calculated if there are as many records in the DB as the offset
			if (historyCount <= lastItemsOffset)
			{
				Log.Error(LogModule.OMHost, "Not enough boot time entries to get boot time saved: " + historyCount);
				
				return 0;
			}
		
			// Saved time can only be calculated if the last restart was an optimized one
			// Actually the last item should be an optimized one
			var last = items.First();
			// The newest entry must be the optimized boot that was just measured. Otherwise there
			// is no optimization to credit.
			if (!last.Value.Item2)
			{
				return 0;
			}
			
			// Try to append DB items with items from Windows event log
			var appendedWithLog = false;
			// With fewer than 6 DB entries, the history is topped up from the event log, asking
			// for cHistoryLength - historyCount entries. With 2 DB entries that is 3 more.
			if (historyCount < 6)
			{
				appendedWithLog = AppendWithEventLog(items, cHistoryLength - historyCount);
			}
			
			// At least the current boot, the offset entries and one comparison entry are needed.
			if (items.Count < 2 + lastItemsOffset)
			{
				return 0;
			}
			
			// Skips the current boot and, for ultra optimization, the restarts after it. The
			// remaining times are the history to compare against. For example, NumberOfRestarts 5
			// gives an offset of 4, so the first 5 items are skipped.
			var bootTimes = items.Select(item => item.Value.Item1).Skip(1 + lastItemsOffset).ToArray();
			var savedTime = BootTimeHelper.CalcSavedTime(bootTime, bootTimes);
			
			if (appendedWithLog)
			{
				// If boot time saved calculation is based on a measurement
				// appended from event log, remember it in the database
				
				var median = BootTimeHelper.Mediana(bootTimes, true);
				
				var index = 0;
				// Dictionary enumeration follows insertion order here, so DB entries come first
				// and event-log entries come after them.
				foreach (var element in items)
				{
					if (element.Value.Item1 == median)
					{
						if (index < historyCount)
						{
							break;
						}
						
						DatabaseService.Insert("BootOptimizerHistory", new Dictionary<string, string>
						                                               {
						                                               	{ BootOptimizerHistoryTableColumn.Date.ToString(), TableHelper.FromDateTime(element.Key) },
						                                               	{ BootOptimizerHistoryTableColumn.BootTime.ToString(), element.Value.Item1.ToString() },
						                                               	{ BootOptimizerHistoryTableColumn.Optimized.ToString(), TableHelper.FromBool(element.Value.Item2) }
						                                               });
						break;
					}
					
					++index;
				}
			}
			
			Log.Info(LogModule.OMHost,
			         string.Format("Boot time saved = {0} sec.", savedTime),
			         false);
			
			return savedTime;
		}
		
		// Only boot times < 900 sec
		// Only newest numOfLastItems times
		private Dictionary<DateTime, Tuple<uint, bool>> ReadHistoryFromDB(int numOfLastItems)
		{
			var sortedItems = new SortedDictionary<DateTime, Tuple<uint, bool>>();
			
			var maxBootTimeSeconds = 900;
			var columns = new Dictionary<string, string>
			              {
			              	{ BootOptimizerHistoryTableColumn.BootTime.ToString(), "! < " + maxBootTimeSeconds }
			              };
			var items = DatabaseService.Select("BootOptimizerHistory", columns);
			
			var itemsCount = items.Count;
			var lastOptimizedIndex = -1;
			var latestOptimizedTimeStamp = DateTime.MinValue;

			var i = 0;
			foreach (var item in items)
			{
				var timeStamp = TableHelper.ToDateTime(item[BootOptimizerHistoryTableColumn.Date.ToString()]);
				try
				{
					var elapsedSeconds = Convert.ToUInt32(TableHelper.ToLong(item[BootOptimizerHistoryTableColumn.BootTime.ToString()]));
					var optimized = TableHelper.ToBool(item[BootOptimizerHistoryTableColumn.Optimized.ToString()]);
				
					sortedItems.Add(timeStamp, new Tuple<uint, bool>(elapsedSeconds, optimized));

					if (optimized)
					{
						latestOptimizedTimeStamp = timeStamp;
						lastOptimizedIndex = i;
					}
				
					++i;
				}
				catch (Exception ex)
				{
					// The only case when Convert.ToUInt32 or Convert.ToBool throw an exception is readin error from DB.
					// It means that in this or previous line of code nothing has been added to the sortedItems,
					// hence itemsCount can't get to zero here.
					Log.Error(LogModule.OMHost, "Skip boot time db-record due to error: " + ex.Message);
					
					// A skipped row lowers itemsCount, so the loop below only walks entries that
					// were actually added to sortedItems.
					--itemsCount;
				}
			}

			if (lastOptimizedIndex >= 0)
			{
				// Converts the position among the DB rows into a distance from the newest row.
				// With 8 rows and the optimized one at index 5, the result is 8 - 1 - 5 = 2. The
				// base is itemsCount, so skipped rows are not counted.
				lastOptimizedIndex = itemsCount - 1 - lastOptimizedIndex;
			}

			var result = new Dictionary<DateTime, Tuple<uint, bool>>();

			if (itemsCount == 0)
			{
				return result;
			}
			
			// Set numOfLastItems to the length of the sortedItems if sortedItems are shorter
			if (itemsCount < numOfLastItems)
			{
				numOfLastItems = itemsCount;
			}
			
			// Take last numOfLastItems and check if the optimized one (latestOptimizedTimeStamp) is there
			for (int i1 = itemsCount - 1, j = 0; j < numOfLastItems && i1 >= 0; j++, i1--)
			{
				var item = sortedItems.ElementAt(i1);
				result.Add(item.Key, new Tuple<uint, bool>(item.Value.Item1, item.Value.Item2));
			}
			
			// If optimized item is not in the last numOfLastItems, make it the last one in the result anyway
			if (lastOptimizedIndex >= numOfLastItems)
			{
				// When the latest optimized record falls outside the newest numOfLastItems, the
				// oldest kept entry is dropped for it. Result.ElementAt relies on the insertion
				// order of Dictionary, which holds here because nothing was removed before this
				// call.
				result.Remove(result.ElementAt(numOfLastItems - 1).Key);
				result.Add(latestOptimizedTimeStamp, new Tuple<uint, bool>(sortedItems[latestOptimizedTimeStamp].Item1, true));
			}
			
			return result;
		}
		
		// Add as many items as numOfLastItems requires from Windows Event Log
		// Return true in case items are added from event log
		private bool AppendWithEventLog(Dictionary<DateTime, Tuple<uint, bool>> dbHistory, int numOfLastItems)
		{
			var logHistory = BootTimeEventLogReader.Read(numOfLastItems);
			
			// In case event log doesn't contain anything, no need to count the number of stored records at this point
			if (!logHistory.Any())
			{
				return false;
			}

			// Reversed so the entries are appended in the opposite order to what the reader
			// returns.
			var logHistoryReversed = logHistory.Reverse();
			
			foreach (var newItem in logHistoryReversed)
			{
				// An event-log boot is added only if no DB entry lies within 5 minutes of it,
				// which keeps the same boot from being counted twice. Its optimized flag is always
				// false.
				var closeTimeMissing = dbHistory.All(item => item.Key <= newItem.Key.AddMinutes(-5) || item.Key >= newItem.Key.AddMinutes(5));
				if (closeTimeMissing)
				{
					dbHistory.Add(newItem.Key, new Tuple<uint, bool>(newItem.Value, false));
				}
			}
			
			return true;
		}

		private void InitBackends()
		{
			// Backends are resolved lazily and only if they are registered. If IBootTimeBackend is
			// not registered, _backend stays null and Run and GetSystemState will fail.
			if (_backend == null && Container.IsRegistered<IBootTimeBackend>())
			{
				_backend = Container.Resolve<IBootTimeBackend>();
			}
			
			if (_registry == null && Container.IsRegistered<IRegistryBackend>())
			{
				_registry = Container.Resolve<IRegistryBackend>();
			}
		}

		private string GetBootTimePopupCmdArgs(BootTimeReadyEventArgs e)
		{
			uint currentBootTime = 0;
			uint lastOptimizedBootTime = 0;

			uint minBootTime = 0;
			uint maxBootTime = 0;

			uint beforeOptimizationBootTime = 0;
			
			// E.g. there was Ultra Optimization and startup has been completed successfully
			// Get 10 last records from history
			var historyResult = GetHistory(new BootTimeGetHistoryArgs { NumOfLastItems = 10 });
			if (historyResult.Response != EResponse.Ok)
			{
				return string.Empty;
			}

			var itemsCount = historyResult.Items.Count;
			if (itemsCount > 0)
			{
				if (historyResult.LastOptimizationIndex >= 0)
				{
					if (e.UltraOptimized)
					{
						// Read number of restarts after Ultra Optimization and enable figure out what number record belongs to the boot time before Ultra Optimization
						var numOfRestarts = _registry.ReadInteger(_bootOptimizerRegKey, "NumberOfRestarts", Convert.ToInt32("5"));
						// The history is newest first, so index numOfRestarts is the boot just
						// before the ultra optimization restarts began. With less history than
						// that, the newest entry is used instead.
						beforeOptimizationBootTime = numOfRestarts < itemsCount ? Convert.ToUInt32(historyResult.Items[numOfRestarts].Duration) : Convert.ToUInt32(historyResult.Items[0].Duration);
					}
					
					// Limits min and max to the boots from the newest one up to the last optimized
					// one, inclusive.
					itemsCount = historyResult.LastOptimizationIndex + 1;
					
					// Get boot time of the last optimized system
					lastOptimizedBootTime = Convert.ToUInt32(historyResult.Items[itemsCount - 1].Duration);
				}

				// Get boot time of the last system and min, max boot times
				var i = 0;
				var times = new List<uint> ();
				foreach (var item in historyResult.Items)
				{
					times.Add(Convert.ToUInt32(item.Duration));

					if (++i >= itemsCount)
					{
						break;
					}
				}
				currentBootTime = times[0];
				minBootTime = times.Min();
				maxBootTime = times.Max();
			}
			
			if (currentBootTime <= 0)
			{
				return string.Empty;
			}
			
			// The popup expects six space-separated values: current, last optimized, minimum,
			// maximum, the ultra flag and the boot time before optimization.
			return string.Format("{0} {1} {2} {3} {4} {5}",
				currentBootTime,
				lastOptimizedBootTime,
				minBootTime,
				maxBootTime,
				e.UltraOptimized ? "1" : "0",
				beforeOptimizationBootTime);
		}

		private void ShowBootTimePopup(string cmdArgs)
		{
			// Session ids below 1 are not a user session, so there is nowhere to show the popup.
			if (string.IsNullOrWhiteSpace(cmdArgs) || _sessionId < 1)
			{
				return;
			}

			var boRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
			var showBootTime = RegistryHelper.ReadInteger(boRegKey, "ShowBootTime", "1");
			if (showBootTime == 0)
			{
				return;
			}
			
			var oClient = new OptimizerHostCommandsClient();
			if (oClient.Connect())
			{
				var executablePath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Dalrotia.Optimizer.UI.Popup.exe");
				// The popup is launched by the host so that it runs inside the user's session, not
				// in the service's own context.
				oClient.StartProcess("OptimizerPopupBootTimeWindow", executablePath, "BootTimeWindow " + cmdArgs, _sessionId);
				oClient.Disconnect();
			}
			else
			{
				Log.Error(LogModule.OMHost, "Can't connect to optimizer host to show boot time popup in the user context");
			}
		}

		#region Class members
		
		private static bool _firstInstance = true;
		private static readonly object SynchInstance = new object();

		private readonly string _bootOptimizerRegKey = Path.Combine(GlobalDefinitions.OptimizerRegKey, "BootOptimizer");
		
		private IBootTimeBackend _backend;
		private IRegistryBackend _registry;
		private BootTimeSystemState _systemState;
		private ManualResetEvent _bootTimeReadyEvent;
		private int _sessionId;
		
		#endregion
	}
}
