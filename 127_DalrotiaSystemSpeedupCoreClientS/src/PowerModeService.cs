using System;
using System.Reflection;
using Dalrotia.SystemSpeedup.Core.Client.Services.Services;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Client.Services
{
    /// <summary>
    /// Initial PowerModeService Connector towards client host
    /// </summary>
    internal class PowerModeService : ClientBaseService, IPowerModeServiceClient
    {
        #region [Base class overrides]

        /// <summary>
        /// HostServiceType overrides to IPowerModeServiceHost, to connect to the Client Service Host's endpoints.
        /// </summary>
        protected override Type HostServiceType => typeof(IPowerModeServiceHost);

        #endregion

        #region Event callbacks

        /// <summary>
        /// If switch power scheme operation is awaiting
        /// </summary>
        public event Action<SwitchServicesProgress> OnProgress;
        /// <summary>
        /// When the switching state operation has finished.
        /// </summary>
        public event OnSwitchCurrentModeHandler OnSwitchCurrentState;
        /// <summary>
        /// When the query of the power scheme profiles list is resolved.
        /// </summary>
        public event OnQueryPowerSchemesHandler OnQueryPowerSchemes;

        /// <summary>
        /// When the query current state command is resolved
        /// </summary>
        public event OnQueryCurrentStateHandler OnQueryCurrentState;

        public event OnQueryCurrentModeHandler OnQueryCurrentMode;

        public event OnSwitchCurrentModeHandler OnSwitchCurrentMode;
        #endregion

        #region IPowerModeServiceClient Members

        /// <summary>
        /// Request the current power mode.
        /// </summary>
        public CurrentStateResponse GetCurrentMode()
        {
            return this.SendRequest<CurrentStateResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Query all power scheme profiles installed in the system.
        /// </summary>
        public DefaultResponse QuerySchemes()
        {
            // Results arrive later through OnQueryPowerSchemes; this only reports whether the
            // query started.
            var reply = SendRequest<DefaultResponse>(MethodBase.GetCurrentMethod());

            // Only a query the host initiated starts the poller; any other response raises no event.
            if (reply.Response == EResponse.OPERATION_INITIATED)
            {
                TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
                {
                    var result = (PowerSchemesListResponse) WaitForQueryResult(GetQuerySchemesStatus);

                    // A null result from the wait would throw here on the background task.
                    if (result.Response != EResponse.InProgress)
                    {
                        // Handlers receive null when no scheme list is present.
                        OnQueryPowerSchemes?.Invoke(result.PowerSchemeList?.SchemeList);
                    }
                });
            }
            return reply;
        }

        /// <summary>
        /// Query the current power scheme installed in the system.
        /// </summary>
        public DefaultResponse QueryCurrentState()
        {
            // Synchronous: a single status request, with no background polling.
            var result = GetQueryCurrentState();

            // Fires only for Finished; any other state is ignored, yet NoError is always returned.
            if (result.Response == EResponse.Finished)
            {
                OnQueryCurrentState?.Invoke(result.PowerState);
            }

            return new DefaultResponse{ Response = EResponse.NoError };
        }

        /// <summary>
        /// Send request to some of the agent to set the computer to different power mode.
        /// </summary>
        public DefaultResponse SwitchCurrentState(SwitchStateRequest request)
        {
            // A switch the host did not initiate (refused or failed) ends at once with that answer.
            var reply = SendRequest<DefaultResponse>(request, MethodBase.GetCurrentMethod());

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
            {
                // Polls switching progress every 500 units, passing each intermediate progress to
                // OnProgress.
                var result = reply.Response != EResponse.OPERATION_INITIATED ? reply : (DefaultResponse)WaitForQueryResult(GetSwitchingProgress, 500,
                    progress => { OnProgress?.Invoke((SwitchServicesProgress) progress); }
                );

                // Success is reported for Finished; any other end (refused, failed) as NotDefined.
                OnSwitchCurrentState?.Invoke(result.Response == EResponse.Finished ? NotificationResult.Success : NotificationResult.NotDefined);
            });
            return reply;
        }

        /// <summary>
        /// Reads the host's current mode once; OnQueryCurrentMode fires only when it is Finished.
        /// </summary>
        public DefaultResponse QueryCurrentMode()
        {
            var result = GetQueryCurrentModeStatus();

            if (result.Response == EResponse.Finished)
            {
                OnQueryCurrentMode?.Invoke(result.PowerMode, result.SchemeGuid);
            }

            return new DefaultResponse { Response = EResponse.NoError };
        }

        /// <summary>
        /// Switches to a power mode; progress polling as for SwitchCurrentState, then OnSwitchCurrentMode with its end.
        /// </summary>
        public DefaultResponse SwitchCurrentMode(SwitchModeRequest request)
        {
            var reply = SendRequest<DefaultResponse>(request, MethodBase.GetCurrentMethod());

            TaskFactory.Start(MethodBase.GetCurrentMethod().Name, delegate ()
            {
                var result = reply.Response != EResponse.OPERATION_INITIATED ? reply : (DefaultResponse)WaitForQueryResult(GetSwitchingProgress, 500,
                    progress => { OnProgress?.Invoke((SwitchServicesProgress) progress); }
                );

                OnSwitchCurrentMode?.Invoke(result.Response == EResponse.Finished ? NotificationResult.Success : NotificationResult.NotDefined);
            });
            return reply;
        }

        #endregion

        /// <summary>
        /// The current mode and Windows scheme of the host.
        /// </summary>
        public CurrentModeResponse GetQueryCurrentModeStatus()
        {
            return SendRequest<CurrentModeResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Get progress during the product swtiching
        /// </summary>
        public SwitchServicesProgress GetSwitchingProgress()
        {
            return SendRequest<SwitchServicesProgress>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Query power profiles list.
        /// </summary>
        public PowerSchemesListResponse GetQuerySchemesStatus()
        {
            return SendRequest<PowerSchemesListResponse>(MethodBase.GetCurrentMethod());
        }
        
        /// <summary>
        /// Get the current power profile installed in the operating system.
        /// </summary>
        public CurrentStateResponse GetQueryCurrentState()
        {
            return SendRequest<CurrentStateResponse>(MethodBase.GetCurrentMethod());
        }

        /// <summary>
        /// Is BatterySaver enabled in the system?
        /// </summary>
        public BatterySaverResponse IsBatterySaverEnabled()
        {
            return SendRequest<BatterySaverResponse>(MethodBase.GetCurrentMethod());
        }
    }
}
