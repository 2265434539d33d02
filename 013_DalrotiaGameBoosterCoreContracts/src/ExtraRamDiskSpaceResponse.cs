/*
 * Reply for IRamDiskService.GetMaxAvailableRamDiskExtraSpaceInMB, holding the size as a long.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class ExtraRamDiskSpaceResponse : DefaultResponse
    {
        public long ExtraRamDiskSpace { get; set; }
    }
}
