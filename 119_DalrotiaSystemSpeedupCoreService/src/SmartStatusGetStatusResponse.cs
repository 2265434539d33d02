/*
 * Response returning an overall SMART status together with its individual indicator readings.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class SmartStatusGetStatusResponse : DefaultResponse
    {
        public SmartStatus SmartStatus { get; set; }
        public List<SmartIndicator> SmartIndicators { get; set; }
    }
}
