/*
 * Carries a drive serial number and a flag asking for detailed SMART status.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class SmartStatusGetStatusArgs : DefaultArgs
    {
        public bool DetailedInfo { get; set; }
        public string DriveSerialNumber { get; set; }
    }
}
