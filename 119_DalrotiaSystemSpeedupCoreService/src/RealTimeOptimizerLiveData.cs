/*
 * Response carrying live real-time optimizer data, currently a single double boost value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RealTimeOptimizerLiveDataResponse : DefaultResponse
    {
        public RealTimeOptimizerLiveData Data { get; set; }
    }

    [Serializable]
    public class RealTimeOptimizerLiveData
    {
        public double BoostValue { get; set; }
    }
}
