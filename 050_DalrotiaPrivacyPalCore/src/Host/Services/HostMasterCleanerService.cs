/*
 * Runs the digital traces cleaners selected by scan group, one after another on a background task,
 * and reports progress through shared fields. StartClean rejects calls while a clean is running,
 * checks the request and the available cleaners, resets the counters and starts the task.
 * PerformClean gives each cleaner an equal slice of the 0–100 range and DoCleanErrorHandled maps
 * each cleaner's own percentage into its slice. GetStatus reads these fields while the busy flag
 * is set. When the task ends it sets progress to 100, clears the busy flag and records the clean
 * in the statistics service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.PrivacyPal.Core.BackendInterfaces;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.Services
{
	public class HostMasterCleanerService : HostBaseService, IMasterCleanerServiceHost
	{
		#region members

		/// <summary>
		/// Set by StartClean and cleared by the background task; GetStatus returns progress only
		/// while it is true.
		/// </summary>
		private bool _isBusy;
		private int _totalCleaners;
		/// <summary>
		/// One-based index of the running cleaner, used for logging and status.
		/// </summary>
		private int _activeCleaner;
		private int _totalProgress;

		#endregion

		#region properties

		[Dependency]
		public IUnityContainer Container { get; set; }

		[Dependency]
		public IStatisticsServiceHost StatisticsService { get; set; }

		#endregion

		#region methods

		private void DoCleanErrorHandled(IDigitalTracesCleaner cleaner, int sessionId, int progressStart, int progressRange)
		{
			Log.Verbose(LogModule.HostMasterCleanerService, string.Format("Performing a digital traces clean with cleaner {0} of {1}", this._activeCleaner, this._totalCleaners));

			try
			{
				// Each cleaner reports 0–100; values outside that range are clamped before they
				// are scaled into this cleaner's slice.
				if (!cleaner.DoClean(sessionId, value =>
				{
					if (value < 0)
					{
						value = 0;
					}
					else if (value > 100)
					{
						value = 100;
					}

					// For example, with 3 cleaners the slice is 33. The second cleaner starts at
					// 33, and a reported 50 adds Convert.ToInt32(16.5), which rounds to even (16),
					// giving 49.
					this._totalProgress = progressStart + Convert.ToInt32(((double)value / 100) * progressRange);
					
					Log.Verbose(LogModule.HostMasterCleanerService, string.Format("Digital traces cleaner progress: {0} ({1})", value, this._totalProgress));
				}))
				{
					Log.Warning(LogModule.HostMasterCleanerService, string.Format("Digital traces clean with cleaner {0} failed", this._activeCleaner));
				}
				else
				{
					Log.Verbose(LogModule.HostMasterCleanerService, string.Format("Digital traces clean with cleaner {0} finished", this._activeCleaner));
				}
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostMasterCleanerService, string.Format("Digital traces clean with cleaner {0} went wrong: {1}", this._activeCleaner, ex.Message));
			}
		}

		private void PerformClean(List<IDigitalTracesCleaner> cleaners, int sessionId)
		{
			Log.Verbose(LogModule.HostMasterCleanerService, string.Format("Performing digital traces clean for session {0}", sessionId));

			try
			{
				// Integer division can leave a remainder (3 cleaners reach only 99), which
				// StartClean's task closes by setting 100 at the end. The count is never zero
				// because StartClean rejects empty matches.
				int cleanerProgressRange = 100 / cleaners.Count;

				for(var c=0; c < cleaners.Count; c++)
				{
					var cleaner = cleaners[c];

					this.DoCleanErrorHandled(cleaner, sessionId, this._totalProgress, cleanerProgressRange);

					this._activeCleaner++;

					// Snaps progress to the slice boundary even when a cleaner failed or stopped
					// reporting early, so the next cleaner starts from a fixed offset.
					this._totalProgress = (c + 1) * cleanerProgressRange;
				}

				Log.Verbose(LogModule.HostMasterCleanerService, "Finished digital traces clean");
			}
			catch (Exception ex)
			{
				Log.Error(LogModule.HostMasterCleanerService, "Unknown error while cleaning digital traces: " + ex.Message);
			}
		}

		#endregion

		#region IMasterCleanerServiceHost implementation

		public DefaultResponse StartClean(MasterCleanerStartCleanArgs args)
		{
			if (this._isBusy)
			{
				Log.Warning(LogModule.HostMasterCleanerService, "Digital traces cleaner is busy");

				return new DefaultResponse { Response = EResponse.Busy };
			}

			if (args.Cleaners == null || !args.Cleaners.Any())
			{
				Log.Error(LogModule.HostMasterCleanerService, "No valid digital traces cleaner specified to scan with");

				return new DefaultResponse { Response = EResponse.Error };
			}

			List<IDigitalTracesCleaner> cleaners = this.Container.Resolve<IDigitalTracesBackend>().GetCleaners();

			if (!cleaners.Any())
			{
				Log.Warning(LogModule.HostMasterCleanerService, "No digital traces cleaner available");

				return new DefaultResponse { Response = EResponse.Error };
			}

			// Keeps only available cleaners whose scan group was requested; requested groups with
			// no cleaner are ignored.
			List<IDigitalTracesCleaner> matchingCleaners = cleaners.Where(cleaner => args.Cleaners.Contains(cleaner.ScanGroup())).ToList();

			if (!matchingCleaners.Any())
			{
				Log.Warning(LogModule.HostMasterCleanerService, "No matching digital traces cleaner available");

				return new DefaultResponse { Response = EResponse.Error };
			}

			this._totalCleaners = matchingCleaners.Count;
			// The counters are reset before the task starts, so GetStatus never shows values left
			// over from a previous run.
			this._activeCleaner = 1;
			this._totalProgress = 0;
			this._isBusy = true;

			TaskFactory.Start("HostMasterCleanerTask", () =>
			{
				this.PerformClean(matchingCleaners, args.SessionId);

				// Reports full completion regardless of individual cleaner failures, which are
				// only logged.
				this._totalProgress = 100;
				this._isBusy = false;

				this.StatisticsService.SetLastDigitalTracesClean();
			});

			return new DefaultResponse { Response = EResponse.Done };
		}

		public CleanerStatusResponse GetStatus()
		{
			if (this._isBusy)
			{
				Log.Verbose(LogModule.HostMasterCleanerService, string.Format("Digital traces clean is busy with cleaner {0} of {1}", this._activeCleaner, this._totalCleaners));

				return new CleanerStatusResponse { ActiveCleaner = this._activeCleaner, TotalCleaners = this._totalCleaners, TotalProgress = this._totalProgress, Response = EResponse.InProgress };
			}

			return new CleanerStatusResponse { ActiveCleaner = 0, TotalCleaners = 0, Response = EResponse.Done };
		}
		#endregion
	}
}
