/*
 * Real-time optimizer contract that returns process lists either from arguments or as running
 * processes; QueryRunningProcessList returns only a DefaultResponse, and the list itself comes
 * from GetRunningProcessList. It also switches the optimizer on and off, reads its status and live
 * data, and adds processes to a special list or removes them, with or without icons. The client
 * adds events for a finished running list and a finished toggle.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IRealTimeOptimizerServiceBase
    {
        RealTimeOptimizerProcessListResponse GetProcessList(RealTimeOptimizerGetProcessListArgs args);

        RealTimeOptimizerProcessListResponse GetRunningProcessList();

        DefaultResponse QueryRunningProcessList();

        DefaultResponse ToggleRealTimeOptimizerOnOff(RealTimeOptimizerOnOffArgs args);

        DefaultResponse GetRealTimeOptimizerStatus();

        RealTimeOptimizerLiveDataResponse GetRealTimeOptimizerLiveData();

        DefaultResponse AddProcessesToSpecialList(RealTimeOptimizerSettingsAddProcessesToListArgs args);

        DefaultResponse AddProcessesToSpecialListWithIcons(RealTimeOptimizerSettingsAddProcessesToListWithIconsArgs args);

        DefaultResponse RemoveProcessesFromSpecialList(RealTimeOptimizerSettingsRemoveProcessesFromListArgs args);
    }

    public interface IRealTimeOptimizerServiceClient : IRealTimeOptimizerServiceBase
    {
        event RunningProcessListEventHandler OnRunningProcessListFinished;

        event ToggleOnOffEventHandler OnToggleOnOffFinished;
    }
}
