// The "defragmentation already running" text by requester, declared nowhere in this version (the Optimizer's 039 holds its own).
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Resources.Text;

namespace Dalrotia.SystemSpeedup.UI.Common
{
    public static class CustomTextHelper
    {
        public static string GetDefragmenterIsRunningText(DefragRequester requester)
        {
            switch (requester)
            {
                case DefragRequester.DeviceOptimizer:
                    return Localization.DefragDeviceOptimizerIsRunning;
                case DefragRequester.BootOptimizer:
                    return Localization.DefragBootOptimizerIsRunning;
                case DefragRequester.DiskDefragmenter:
                    return Localization.DefragDiskDefragmenterIsRunning;
                default:
                    return Localization.DefragIsRunning;
            }
        }
    }
}
