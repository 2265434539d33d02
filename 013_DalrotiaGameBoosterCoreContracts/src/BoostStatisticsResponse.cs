/*
 * Reply carrying a boost count as a long and an accumulated boosted duration, on top of the shared
 * Response field.
 */
using System;

namespace Dalrotia.GameBooster.Core.Contracts
{
    [Serializable]
    public class BoostStatisticsResponse : DefaultResponse
    {
        public long TotalNumberOfBoosts { get; set; }
        public TimeSpan TotalDurationBoosted { get; set; }
    }
}
