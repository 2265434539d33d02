/*
 * Serializable response reporting the system drive's type as a UtilsDriveType.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class UtilsGetSystemDriveTypeResponse : DefaultResponse
    {
        public UtilsDriveType Type { get; set; }
    }
}
