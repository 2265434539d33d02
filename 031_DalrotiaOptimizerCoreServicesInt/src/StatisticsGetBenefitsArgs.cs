/*
 * Carries a benefit selector and a maximum item count for a benefits statistics query.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class StatisticsGetBenefitsArgs : DefaultArgs
    {
        public UserBenefit UserBenefit { get; set; }
        public int MaxItemsCount { get; set; }
    }
}
