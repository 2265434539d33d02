/*
 * Client-side scanner proxy: ScannerServiceBase sends scan commands through ClientPipeServiceBase
 * and, after a successful start, runs a task that turns the scan's status into events. Status
 * replies marked interim raise OnInitialized once, raise OnProgress whenever Count grows, and
 * refresh categories and items each time Count passes the last refresh point by more than 500.
 * After WaitForQueryResult returns, the final status gets one more progress event, a last
 * categories and items refresh, and OnFinished. JunkScannerService only sets the registration
 * name.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;

// ReSharper disable CheckNamespace
namespace Dalrotia.SystemSpeedup.Core.Client.Services
// ReSharper restore CheckNamespace
{
    internal abstract class ScannerServiceBase : ClientPipeServiceBase, IScannerService
    {
        /// <summary>
        /// StartScan multiplies this by 5, giving the 500-item step between categories and items
        /// refreshes.
        /// </summary>
        protected const int ProgressUpdateInterval = 100;

        public override Type ServiceRegistrationType
        {
            get { return typeof(IScannerServiceCommunication); }
        }

        #region IScannerService Members
        public DefaultResponse StartScan(ScannerStartScanArgs args)
        {
            Log.Info(LogModule.Service, "Start Scan " + ServiceRegistrationName);
            var resp = SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();            
            // On failure no task is started and no event is raised; the failure is logged and the
            // response returned as is.
            if (resp.Response == EResponse.success)
            {

                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, () => {

                    // countUpdate and countProgress start at -1 so that a first status with Count
                    // 0 still counts as new; initialized makes OnInitialized fire at most once per
                    // scan.
                    int countUpdate = -1;
                    int countProgress = -1;
                    bool initialized = false;

                    if (OnStarted != null)
                        OnStarted();

                    // WaitForQueryResult gets GetStatus, 200 and this callback; what it returns is
                    // cast to ScannerCommandStatusResponse and treated as the final status.
                    var task = (ScannerCommandStatusResponse)WaitForQueryResult(GetStatus, 200, status => {
                        var cur = (ScannerCommandStatusResponse)status;
                        // The callback ignores statuses whose Response is not interim, so they
                        // raise no event.
                        if (cur.Response == EResponse.interim)
                        {
                            if (!initialized)
                            {
                                initialized = true;
                                if (OnInitialized != null)
                                    OnInitialized();
                            }
                            
                            // Progress fires only when Count rises above the last reported value
                            // and OnProgress has a subscriber; with no subscriber countProgress
                            // never advances and the refresh below never runs.
                            if (cur.Count > countProgress && OnProgress != null)
                            {
                                countProgress = cur.Count;
                                OnProgress(new ScannerProgressEventArgs { Count = cur.Count, Size = cur.Size});
                                // Example: countUpdate starts at -1, so the first refresh needs
                                // Count above 499; if it happens at Count 600, the next one needs
                                // Count above 1100.
                                if (cur.Count > countUpdate + ProgressUpdateInterval * 5)
                                {
                                    countUpdate = cur.Count;
                                    // GetCategories and GetItems are separate requests, sent only
                                    // when a handler is attached to the matching event.
                                    if (OnOverviewDisplayChange != null)
                                        OnOverviewDisplayChange(this, GetCategories());
                                    if (OnNewItemDetails != null)
                                        OnNewItemDetails(this, GetItems());
                                }
                            }
                        }
                    });

                    // Same test as in the callback, so a final Count that was already reported is
                    // not raised a second time.
                    if (task.Count > countProgress && OnProgress != null)
                    {
                        countProgress = task.Count;
                        OnProgress(new ScannerProgressEventArgs { Count = task.Count, Size = task.Size });
                    }
                    // Categories and items are refreshed again at the end for any subscribers,
                    // even if the last refresh inside the callback was recent.
                    if (OnOverviewDisplayChange != null)
                        OnOverviewDisplayChange(this, GetCategories());
                    if (OnNewItemDetails != null)
                        OnNewItemDetails(this, GetItems());
                    if (OnFinished != null)
                        OnFinished(new ScannerFinishedEventArgs());
                }, null);
            }
            else {
                Log.Error(LogModule.Service, "Start Scan " + ServiceRegistrationName + " failed");
            }
            return resp;
        }

        public DefaultResponse CancelScan()
        {
            Log.Info(LogModule.Service, "CancelScan Scan " + ServiceRegistrationName);
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
        public ScannerCommandStatusResponse GetStatus()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScannerCommandStatusResponse>();

        }
        public ScannerDisplayOverviewResponseArgs GetCategories()
        {
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScannerDisplayOverviewResponseArgs>();
        }
        public ScannerDisplayItemDetailResponseArgs GetItems()
        {            
            return SendRequest(MethodBase.GetCurrentMethod()).CreateResponse<ScannerDisplayItemDetailResponseArgs>();
        }
        /// <summary>
        /// Like StartScan, this sends its args with the request, while the status and display
        /// queries send none.
        /// </summary>
        public DefaultResponse ExcludeItems(ScannerExcludeItemsArgs args)
        {
            return SendRequest(args, MethodBase.GetCurrentMethod()).CreateResponse<DefaultResponse>();
        }
        #endregion

        #region IScannerServiceEvents Members
        public event ScannerProgressEventHandler OnProgress;
        public event ScannerStartedEventHandler OnInitialized;      //raised firstly after initialize
        public event ScannerFinishedEventHandler OnFinished;
        public event ScannerOverviewDisplayChangedEventHandler OnOverviewDisplayChange;
        public event ScannerStartedEventHandler OnStarted;
        public event ScannerDisplayNewItemDetailsEventHandler OnNewItemDetails;
        #endregion
    }

    internal class JunkScannerService : ScannerServiceBase
    {
        public override string ServiceRegistrationName { get { return "Junk"; } }
    }
}
