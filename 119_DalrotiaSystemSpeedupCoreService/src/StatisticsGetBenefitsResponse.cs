/*
 * Response listing benefit values over time, where each item pairs a long value with a DateTime.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class StatisticsBenefitItem
    {
        public long Value { get; set; }
        public DateTime Date { get; set; }
    }

    [Serializable]
    public class StatisticsGetBenefitsResponse : DefaultResponse
    {
        public List<StatisticsBenefitItem> Items { get; set; }
    }
}
