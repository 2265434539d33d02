/*
 * Reports whether the system drive is a solid-state disk. A null response, a failed response or
 * any other drive type all count as not SSD, so callers never see an error.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.UI.ViewModels.Utilities
{
    public static class UtilsServiceHelper
    {
        public static bool SystemDiskIsSSD(IUtilsServiceClient utilsService)
        {
            var response = utilsService.GetSystemDriveType();

            if (response == null)
                return false;

            return response.Response == EResponse.Success &&
                   response.Type == UtilsDriveType.SolidState;
        }
    }
}
