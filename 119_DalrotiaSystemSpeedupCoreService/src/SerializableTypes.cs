/*
 * Serializable responses for the boot optimizer and for settings, all extending DefaultResponse.
 * The history response flattens date-to-value pairs into two parallel lists and records the
 * position of the first optimized entry; GetAsDictonary rebuilds the map from those lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootOptimizerDisplayItemResponse : DefaultResponse
    {
        public BootOptimizerDisplayNewItemArgs Items { get; set; }
    }

    [Serializable]
    public class BootOptimizerCommandStatusResponse : DefaultResponse
    {
        public BootOptimizationStage Stage { get; set; }
        public float Progress { get; set; }
    }

    [Serializable]
    public class BootOptimizerHistoryResponse : DefaultResponse
    {
        /// <summary>
        /// A LastOptimizedIndex of -1 means no optimized entry was found.
        /// </summary>
        public BootOptimizerHistoryResponse()
        {
            HistoryKeys = new List<DateTime>();
            HistoryVals = new List<UInt32>();
            LastOptimizedIndex = -1;
        }

        /// <summary>
        /// A null history makes Any throw. An empty history sets Response to Error, leaving the
        /// lists empty and the index at -1. Otherwise keys and values are appended in enumeration
        /// order and Response becomes Ok. Example: entries (d1, 10, false), (d2, 8, true) and (d3,
        /// 7, true) give LastOptimizedIndex 1.
        /// </summary>
        public BootOptimizerHistoryResponse(IEnumerable<KeyValuePair<DateTime, Tuple<UInt32, bool>>> history) : this()
        {
            if (!history.Any())
            {
                Response = EResponse.Error;
                return;
            }

            var index = 0;
            foreach (var item in history)
            {
                HistoryKeys.Add(item.Key);
                HistoryVals.Add(item.Value.Item1);

                if ((item.Value.Item2) && (LastOptimizedIndex < 0))
                {
                    //First optimized value we encounter
                    LastOptimizedIndex = index;
                }

                index++;
            }

            Response = EResponse.Ok;
        }

        public List<DateTime> HistoryKeys { get; set; }
        public List<UInt32> HistoryVals { get; set; }
        public int LastOptimizedIndex { get; set; }

        public Dictionary<DateTime, UInt32> GetAsDictonary()
        {
            var result = new Dictionary<DateTime, UInt32>();

            // Lists of unequal length yield an empty dictionary, and duplicate dates make Add
            // throw ArgumentException.
            if (HistoryKeys.Count == HistoryVals.Count)
            {
                for (var i = 0; i < HistoryKeys.Count; i++)
                {
                    result.Add(HistoryKeys[i], HistoryVals[i]);
                }
            }
            return result;
        }
    }

    [Serializable]
    public class BootOptimizerDelayedListResponse : DefaultResponse
    {
        public List<string> Items { get; set; }        
    }

    [Serializable]
    public class SettingsGetResponse : DefaultResponse
    {
        public string Value { get; set; }
    }
}
