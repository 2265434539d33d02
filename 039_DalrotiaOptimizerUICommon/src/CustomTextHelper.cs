/*
 * Maps which component requested a defragmentation to the localized "is running" message for it.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.UI.Resources.Text;
using Dalrotia.Optimizer.Infrastructure.Common;

namespace Dalrotia.Optimizer.UI.Common
{
    public static class CustomTextHelper
    {
         public static string GetDefragmenterIsRunningText(DefragRequester requester)
        {
            switch (requester)
            {
                case DefragRequester.MyDevice:
                    return Localization.DefragDeviceOptimizerIsRunning;
                case DefragRequester.Booster:
                    return Localization.DefragBootOptimizerIsRunning;
                case DefragRequester.Defragmenter:
                    return Localization.DefragDiskDefragmenterIsRunning;
                // Any requester value not matched above, including an undefined enum value, gets
                // the generic message.
                default:
                    return Localization.DefragIsRunning;
            }
        }
    }
}
