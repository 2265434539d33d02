/*
 * Power mode contract in which QuerySchemes, QueryCurrentState and QueryCurrentMode return only a
 * DefaultResponse, and the schemes and state are read back through typed Get calls. Switches take
 * request objects, and battery saver state is read directly. The events interface mirrors these
 * calls with progress, scheme, state and mode events.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IPowerModeServiceBase
    {
        DefaultResponse QuerySchemes();

        DefaultResponse QueryCurrentState();

        DefaultResponse SwitchCurrentState(SwitchStateRequest request);

        SwitchServicesProgress GetSwitchingProgress();

        PowerSchemesListResponse GetQuerySchemesStatus();

        CurrentStateResponse GetQueryCurrentState();

        BatterySaverResponse IsBatterySaverEnabled();

        DefaultResponse QueryCurrentMode();

        DefaultResponse SwitchCurrentMode(SwitchModeRequest request);
    }

    public interface IPowerModeServiceEvents
    {
        event Action<SwitchServicesProgress> OnProgress;

        event OnSwitchCurrentModeHandler OnSwitchCurrentState;

        event OnQueryPowerSchemesHandler OnQueryPowerSchemes;

        event OnQueryCurrentStateHandler OnQueryCurrentState;

        event OnQueryCurrentModeHandler OnQueryCurrentMode;

        event OnSwitchCurrentModeHandler OnSwitchCurrentMode;
    }
}
