/*
 * Client-side proxy for the power mode host service. Each method forwards its call to SendRequest
 * together with its own MethodInfo. For the two long-running operations, scheme querying and mode
 * switching, the caller gets the host's immediate answer while a started task polls a status
 * method and reports through events. QuerySchemes polls GetQuerySchemesStatus and raises
 * OnQueryPowerSchemes. SwitchCurrentMode polls GetSwitchingProgress, passing each reading to
 * OnProgress, and then raises OnSwitchCurrentMode. QueryCurrentMode does not poll: it reads the
 * status once and raises OnQueryCurrentMode only if the host reports Finished.
 */
using System;
using System.Reflection;
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Communication.Interface;

namespace Dalrotia.Optimizer.Core.Client.Services
{
    internal class PowerModeService : Services.ClientBaseService, IPowerModeServiceClient
    {
        #region Protected properties

        /// <summary>
        /// Names the host-side contract, IPowerModeServiceHost, that this client's requests go to.
        /// </summary>
        protected override Type HostServiceType
        {
            get { return typeof (IPowerModeServiceHost); }
        }

        #endregion Protected properties

        #region IPowerModeServiceEvents implementation

        public event Action<SwitchServicesProgress> OnProgress;
        public event OnSwitchCurrentModeHandler OnSwitchCurrentMode;
        public event OnQueryPowerSchemesHandler OnQueryPowerSchemes;
        public event OnQueryCurrentModeHandler OnQueryCurrentMode;

        #endregion IPowerModeServiceEvents implementation

        #region IPowerModeServiceBase implementation

        public CurrentModeResponse GetCurrentMode()
        {
            // GetCurrentMethod passes this method's own reflection info, so the request is
            // identified by the method itself.
            return SendRequest<CurrentModeResponse>(MethodInfo.GetCurrentMethod());
        }
        
        public DefaultResponse QuerySchemes()
        {
            PowerSchemesListResponse response;

            // Only the host's acceptance of the query is awaited here; the scheme list arrives
            // later through polling.
            var result = SendRequest<DefaultResponse>(MethodInfo.GetCurrentMethod());

            if(result.Response==EResponse.Success)
            {
                TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                    {
                        // WaitForQueryResult calls GetQuerySchemesStatus repeatedly, and its
                        // result is cast back to the concrete list response.
                        response = (PowerSchemesListResponse)WaitForQueryResult(GetQuerySchemesStatus);
                        // If the wait still ends in Processing, no event fires. A failed end does
                        // fire the event, possibly with a null list.
                        if(response.Response != EResponse.Processing && OnQueryPowerSchemes!=null)
                        {
                            // A missing PowerSchemeList reaches handlers as null instead of
                            // throwing.
                            OnQueryPowerSchemes(response.PowerSchemeList==null ? null : response.PowerSchemeList.SchemeList);
                        }
                    }, null);
            }

            return result;
        }

        public DefaultResponse QueryCurrentMode()
        {
            var response = GetQueryCurrentModeStatus();

            // Any status other than Finished raises nothing, yet Success is returned either way,
            // so the return value does not tell whether the event fired.
            if(response.Response==EResponse.Finished && OnQueryCurrentMode!=null)
            {
                OnQueryCurrentMode(response.PowerMode, response.SchemeGuid);
            }

            return new DefaultResponse{Response = EResponse.Success};
        }

        public DefaultResponse SwitchCurrentMode(SwitchModeRequest request)
        {
            // A switch the host did not accept (refused or failed) ends at once with that answer.
            var response = SendRequest<DefaultResponse>(request, MethodInfo.GetCurrentMethod());

            {
                // start another task that will poll for results. Fire events once we know something more concrete.
                TaskFactory.Start(MethodInfo.GetCurrentMethod().Name, () =>
                {
                    // A non-Success answer skips polling and goes straight to the event. For
                    // Success, GetSwitchingProgress is polled, and each intermediate result is
                    // handed to the callback below.
                    var queryResult = response.Response != EResponse.Success ? response : WaitForQueryResult(GetSwitchingProgress,
                        500,
                        progress =>
                        {
                            if (OnProgress != null)
                            {
                                // The callback receives the base response type, so each reading is
                                // cast back to SwitchServicesProgress.
                                OnProgress((SwitchServicesProgress)progress);
                            }
                        });

                    // OnSwitchCurrentMode gets Success for Finished; any other end (refused, failed) as NotDefined.
                    if (OnSwitchCurrentMode != null)
                    {
                        OnSwitchCurrentMode(queryResult.Response == EResponse.Finished ? NotificationResult.Success : NotificationResult.NotDefined);
                    }
                }, null);
            }

            // Returned before the task finishes, so the caller sees only whether the host accepted
            // the switch.
            return response;
        }

        public SwitchServicesProgress GetSwitchingProgress()
        {
            return SendRequest<SwitchServicesProgress>(MethodInfo.GetCurrentMethod());
        }

        #endregion IPowerModeServiceBase implementation

        #region IPowerModeServiceClient implementation

        // client specific functions
        public PowerSchemesListResponse GetQuerySchemesStatus()
        {
            // Client-only status read that the QuerySchemes task polls.
            return SendRequest<PowerSchemesListResponse>(MethodInfo.GetCurrentMethod());
        }

        // client specific functions
        public CurrentModeResponse GetQueryCurrentModeStatus()
        {
            // Client-only status read that QueryCurrentMode uses once.
            return SendRequest<CurrentModeResponse>(MethodInfo.GetCurrentMethod());
        }

        #endregion IPowerModeServiceClient implementation
    }   
}
