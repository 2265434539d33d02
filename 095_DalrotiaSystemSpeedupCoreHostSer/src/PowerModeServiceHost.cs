// The other half of PowerModeService (its fields, GetCurrentPowerMode and the IPowerModeServiceHost members the
// client proxy (127) calls) and the switch tasks it starts, declared nowhere; written from their callers.
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Services;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    internal partial class PowerModeService : IPowerModeServiceHost
    {
        private IPowerSchemeManagerBackend _backend;
        private System.Threading.Tasks.Task _querySchemes;
        private PowerSchemesListResponse _querySchemesResponse;
        private readonly AutoResetEvent _querySchemesResultDelivered;
        private SwitchServicesLogger _switchServicesLogger;

        /// <summary>The mode stored by the last switch ("Power Profiles\PowerMode"); NONE when none was stored.</summary>
        private PowerMode GetCurrentPowerMode() =>
            int.TryParse(Settings.GetValue(new SettingsGetArgs { Section = "Power Profiles", Key = "PowerMode", Default = "" })?.Value, out var mode)
                ? (PowerMode)mode : PowerMode.NONE;

        public DefaultResponse QueryCurrentState() => new DefaultResponse { Response = EResponse.OPERATION_INITIATED };

        public CurrentStateResponse GetQueryCurrentState() =>
            new CurrentStateResponse { PowerState = PowerState.Balanced, ID = GetQueryCurrentModeStatus().SchemeGuid, Response = EResponse.Finished };

        /// <summary>The state request switches like a mode request: the active Windows scheme stays, the mode is Balanced.</summary>
        public DefaultResponse SwitchCurrentState(SwitchStateRequest request) =>
            SwitchCurrentMode(new SwitchModeRequest(PowerMode.Balanced, GetBackend().GetActiveScheme(), request.Permanent, request.UILanguage));

        /// <summary>Windows reports the battery saver in the power status (system status flag 1).</summary>
        public BatterySaverResponse IsBatterySaverEnabled() => new BatterySaverResponse
        {
            IsBatterySaverEnabled = Common.Library.PowerApi.GetSystemPowerStatus(out var status) && status.SystemStatusFlag == 1,
            Response = EResponse.Success
        };
    }

    internal interface ISwitchCurrentModeTask
    {
        void Execute();
    }

    /// <summary>A licensed switch: the Windows power scheme of the request, then the services profile of its mode, which is stored.</summary>
    internal class SwitchCurrentModeTask : ISwitchCurrentModeTask
    {
        protected readonly SwitchModeRequest Request;
        protected readonly IUnityContainer Container;
        private readonly IPowerModeServiceChanger _changer;

        public SwitchCurrentModeTask(SwitchModeRequest request, IUnityContainer container, IPowerModeServiceChanger changer)
        {
            Request = request;
            Container = container;
            _changer = changer;
        }

        public virtual void Execute()
        {
            SwitchScheme();
            var changer = _changer ?? new PowerModeServiceChanger(new SwitchServicesLogger()) { Settings = Container.Resolve<ISettingsServiceHost>() };
            changer.ApplyProfile(Request.PowerMode, Request.Permanent, Request.UILanguage);
            Container.Resolve<ISettingsServiceHost>().SetValue(new SettingsSetArgs { Section = "Power Profiles", Key = "PowerMode", Value = ((int)Request.PowerMode).ToString() });
        }

        protected void SwitchScheme()
        {
            if (!string.IsNullOrEmpty(Request.SchemeGuid))
                Container.Resolve<IPowerSchemeManagerBackend>().SetActiveScheme(Request.SchemeGuid);
        }
    }

    /// <summary>Without the power profiles licence feature only the Windows power scheme is switched.</summary>
    internal class SwitchPowerProfileOnOfflineMode : SwitchCurrentModeTask
    {
        public SwitchPowerProfileOnOfflineMode(SwitchModeRequest request, IUnityContainer container, IPowerModeServiceChanger changer)
            : base(request, container, changer) { }

        public override void Execute() => SwitchScheme();
    }
}
