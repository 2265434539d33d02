/*
 * Serves browser lists and browser details by polling: a request starts the backend work on a
 * background task, waits briefly, and answers InProgress until that task has finished. The backend
 * is resolved lazily from the Unity container and reports each browser back through OnNewItem.
 * OnNewItem fills the shared _browserInfo map, which GetSupportedBrowsers later lists. Each
 * request type keeps its own task field, so a repeated call reuses a running task rather than
 * starting another.
 */
namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
	using Dalrotia.Optimizer.Common.Tools;
	using Dalrotia.SystemSpeedup.Core.Common.Library;
	using Dalrotia.SystemSpeedup.Core.Services.Interface;
	using Microsoft.Practices.Unity;
	using SpeedupInterface;
	using System;
	using System.Collections.Generic;
	using System.Reflection;
	using Task = System.Threading.Tasks.Task;

	public partial class PrivacyBrowserInfoService : HostBaseService, IPrivacyBrowserInfoGetCallback
	{
		public IUnityContainer Container { get; set; }
		public ISettingsServiceHost SettingsService { get; set; }

		/// <summary>
		/// Resolves the backend once and caches it in _backend; while none is registered it returns
		/// null, and the next call checks the container again.
		/// </summary>
		IPrivacyBrowserInfoBackend GetBackend()
		{
			if (_backend == null && Container.IsRegistered<IPrivacyBrowserInfoBackend>())
			{
				_backend = Container.Resolve<IPrivacyBrowserInfoBackend>();
			}
			return _backend;
		}

		/// <summary>
		/// Polls the task for 1 ms and returns true while it still runs; once the task has
		/// finished, the reference is set to null so the caller may start a fresh task.
		/// </summary>
		bool GetIsBusy(ref Task thread)
		{
			Log.Verbose(LogModule.Settings, "GetIsBusy");
			if (thread != null)
			{
				bool finished = thread.Wait(1);
				if (!finished)
				{
					return true;
				}
				thread = null;
			}
			return false;
		}

		public PrivacyBrowserGetResponse GetSupportedBrowsers()
		{
			Log.Info(LogModule.Settings, "GetSupportedBrowsers: ...");
			if (!_browserInfoLoaded)
			{
				bool isBusy = true;
				if (!GetIsBusy(ref _getSupportedThread))
				{
					// Started only when no earlier task is still running; the backend calls
					// OnNewItem on this instance for each browser it finds.
					_getSupportedThread = TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
					{
						GetBackend().GetSupportedBrowsers(this);
					});
				}
				// Waits up to 250 ms, whether the task was just started or was already running; a
				// fetch that finishes within that time is answered Ok in the same call.
				isBusy = !_getSupportedThread.Wait(250);
				if (isBusy)
				{
					Log.Info(LogModule.Settings, "GetSupportedBrowsers: InProgress");
					return new PrivacyBrowserGetResponse
					{
						Response = EResponse.InProgress
					};
				}
			}
			Log.Info(LogModule.Settings, "GetSupportedBrowsers: Ok");
			PrivacyBrowserGetResponse result = new PrivacyBrowserGetResponse
			{
				Response = EResponse.Ok,
				Browsers = new List<string>()
			};
			foreach (KeyValuePair<string, Tuple<string, string>> browser in _browserInfo)
			{
				Log.Verbose(LogModule.Settings, "Adding browser: " + browser.Key);
				result.Browsers.Add(browser.Key);
			}
			return result;
		}

		public PrivacyBrowserGetInfoResponse GetBrowserInfo(PrivacyBrowserGetInfoArgs args)
		{
			Log.Info(LogModule.Settings, "GetBrowserInfo: ...");
			if (_getBrowserInfoResponse == null)
			{
				bool isBusy = true;
				if (!GetIsBusy(ref _getInfoThread))
				{
					_getInfoThread = TaskFactory.Start(System.Reflection.MethodBase.GetCurrentMethod().Name, () =>
					{
						GetBackend().GetBrowserInfo(this, args.Type != null ? (EPrivacyBrowserInfoType)args.Type : EPrivacyBrowserInfoType.Settings);
					});
					// Unlike GetSupportedBrowsers, only a newly started task is waited on; a call
					// that finds a task still running returns InProgress at once.
					isBusy = !_getInfoThread.Wait(250);
				}
				if (isBusy)
				{
					Log.Info(LogModule.Settings, "GetBrowserInfo: InProgress");
					return new PrivacyBrowserGetInfoResponse
					{
						Response = EResponse.InProgress
					};
				}
			}
			Log.Info(LogModule.Settings, "GetBrowserInfo: Ok");
			PrivacyBrowserGetInfoResponse response = _getBrowserInfoResponse;
			response.Response = EResponse.Ok;
			// Cleared so the stored response is handed out only once; the next call starts a new
			// fetch.
			_getBrowserInfoResponse = null;
			return response;
		}

		#region OnInitialize

		public PrivacyBrowserInfoService()
		{
			_browserInfo = new Dictionary<string, Tuple<string, string>>();
		}

		public void OnDeinitialize()
		{
			Log.Verbose(LogModule.Settings, "OnDeinitialize");
		}

		public void OnInitialize()
		{
			Log.Verbose(LogModule.Settings, "OnInitialize");
		}

		#endregion OnInitialize

		#region IPrivacyBrowserInfoGetCallback implementation

		public void OnNewItem(string id, string name, string process)
		{
			Log.Verbose(LogModule.Settings, "OnNewItem: " + id + ", " + name + ", " + process);
			if (!_browserInfo.ContainsKey(id))
			{
				_browserInfo.Add(id, new Tuple<string, string>(name, process));
			}
		}

		#endregion IPrivacyBrowserInfoGetCallback implementation
	}
}
