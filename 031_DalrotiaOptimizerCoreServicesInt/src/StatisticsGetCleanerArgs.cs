/*
 * Carries a cleaner name and a statistics filter for a cleaner statistics query.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class StatisticsGetCleanerArgs : DefaultArgs
    {
        public System.String Name { get; set; }
        public StatisticsFilter Filter { get; set; }
    }
}
