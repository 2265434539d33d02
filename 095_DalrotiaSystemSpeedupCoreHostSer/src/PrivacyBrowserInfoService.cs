/*
 * Serves browser privacy queries by running slow backend work on background tasks and answering
 * callers within about a quarter second, returning InProgress so they poll again until the task
 * has finished. Supported browsers accumulate in a shared id-to-name/process dictionary fed
 * through the OnNewItem callback. GetSupportedBrowsers lists the dictionary's keys, and
 * GetBrowserInfo looks up one entry and asks the backend whether it is selected. Each query keeps
 * its own task field, and GetIsBusy checks whether an earlier task is still running before a new
 * one is started.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.Optimizer.Common.Tools;
using Microsoft.Practices.Unity;
using SpeedupInterface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    using Log = Dalrotia.Optimizer.Common.Tools.Log;
    using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;
    
    public partial class PrivacyBrowserInfoService : HostBaseService, IPrivacyBrowserInfoServiceHost, IPrivacyBrowserInfoGetCallback
    {
        #region members
        
        /// <summary>
        /// Resolved lazily by GetBackend and then reused for the service's lifetime.
        /// </summary>
        private IPrivacyBrowserInfoBackend _backend;
        private Task _getSupportedThread;
        private Task _getInfoThread;
        
        private bool _browserInfoLoaded;
        /// <summary>
        /// Keyed by browser id; each value holds the name in Item1 and the process in Item2, as
        /// read back by GetBrowserInfo.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, string>> _browserInfo = new Dictionary<string, Tuple<string, string>>();
        /// <summary>
        /// Written by the background task, then handed out and cleared by the next GetBrowserInfo
        /// call that finds it set.
        /// </summary>
        private PrivacyBrowserGetInfoResponse _getBrowserInfoResponse;
        
        #endregion
        #region properties
        
        [Dependency]
        public IUnityContainer Container { get; set; }
        
        [Dependency]
        public ISettingsServiceHost SettingsService { get; set; }
        
        #endregion
        #region private
        
        private IPrivacyBrowserInfoBackend GetBackend()
        {
            // Stays null while the container has no registration, so a later call tries again.
            if (_backend == null && Container.IsRegistered<IPrivacyBrowserInfoBackend>())
            {
                _backend = Container.Resolve<IPrivacyBrowserInfoBackend>();
            }

            return _backend;
        }
        
        /// <summary>
        /// Takes the task field by reference so that a finished task can be cleared from the
        /// caller's own field; the one millisecond wait serves as a near-instant status check.
        /// </summary>
        private bool GetIsBusy(ref Task thread)
        {
            Log.Verbose(LogModule.Host, "GetIsBusy");

            if (thread != null)
            {
                try
                {
                    if (!thread.Wait(1))
                    {
                        return true;
                    }
                }
                catch (AggregateException e)
                {
                    // Waiting on a faulted task throws, but the task is still done, so the failure
                    // is only logged and the field is cleared below.
                    Log.Verbose(LogModule.Host, "GetIsBusy: previous task failed: " + e.InnerException);
                }

                thread = null;
            }

            return false;
        }
        
        #endregion
        #region privacy browser interface
        
        public PrivacyBrowserGetResponse GetSupportedBrowsers()
        {
            Log.Info(LogModule.Host, "GetSupportedBrowsers: ...");

							if(!_browserInfoLoaded)
							{
								if(!GetIsBusy(ref _getSupportedThread))
								{
									_getSupportedThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, LoadSupportedBrowsers);
								}

								// Gives the load up to 250 ms; a task still running is left in
								// place, and the next call finds it through GetIsBusy instead of
								// starting another.
								if(!_getSupportedThread.Wait(250))
								{
			                        Log.Info(LogModule.Host, "GetSupportedBrowsers: InProgress");

			                        return new PrivacyBrowserGetResponse
									{
										Response = EResponse.InProgress
									};
								}
							}

							Log.Info(LogModule.Host, "GetSupportedBrowsers: Ok");
							var response = new PrivacyBrowserGetResponse
							{
								Response = EResponse.Ok,
								Browsers = new List<string>()
							};

							foreach(var item in _browserInfo)
							{
								Log.Verbose(LogModule.Host, "Adding browser: " + item.Key);
								response.Browsers.Add(item.Key);
							}

							return response;
        }
        
        public PrivacyBrowserGetInfoResponse GetBrowserInfo(PrivacyBrowserGetInfoArgs args)
        {
            Log.Info(LogModule.Host, "GetBrowserInfo: ...");

							if(_getBrowserInfoResponse == null)
							{
								// Starts true so that a task still running from an earlier call
								// also produces InProgress.
								var inProgress = true;
								if(!GetIsBusy(ref _getInfoThread))
								{
									_getInfoThread = TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate
									{
										var backend = GetBackend();
										var info = _browserInfo[args.Id];
										_getBrowserInfoResponse = new PrivacyBrowserGetInfoResponse
										{
											Id = args.Id,
											Name = info.Item1,
											Process = info.Item2,
											Selected = backend.IsSelected(info.Item1)
										};
										Log.Verbose(LogModule.Host, "GetBrowserInfo: " + args.Id + ", " + info.Item1 + ", " + info.Item2 + ", " + _getBrowserInfoResponse.Selected);
									});

									// If the task finishes within 250 ms, the response field is
									// already set and is returned below in this same call.
									inProgress = !_getInfoThread.Wait(250);
								}

								if(inProgress)
								{
			                        Log.Info(LogModule.Host, "GetBrowserInfo: InProgress");

			                        return new PrivacyBrowserGetInfoResponse
									{
										Response = EResponse.InProgress
									};
								}
							}

							Log.Info(LogModule.Host, "GetBrowserInfo: Ok");
							// Each response is handed out once and the field is then cleared, so
							// the following call starts a new lookup; a result that finished after
							// an InProgress reply comes back on the next call, whatever id that
							// call carries.
							var response = _getBrowserInfoResponse;
							response.Response = EResponse.Ok;
							
							_getBrowserInfoResponse = null;
							return response;
        }
        
        #endregion
        #region callback
        
        public void OnDeinitialize()
        {
            Log.Verbose(LogModule.Host, "OnDeinitialize");
        }
        
        public void OnInitialize()
        {
            Log.Verbose(LogModule.Host, "OnInitialize");
        }
        
        public void OnNewItem(string id, string name, string process)
        {
            Log.Verbose(LogModule.Host, "OnNewItem: " + id + ", " + name + ", " + process);

            // A repeated id keeps its first name and process, and later reports for it are
            // ignored.
            if(!_browserInfo.ContainsKey(id))
            {
                _browserInfo.Add(id, new Tuple<string, string>(name, process));
            }
        }
        
        #endregion
    }
}
