using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Windows like preset which can be picked and customized in the profile editor
    /// </summary>
    [Serializable]
    public enum DiskOptimizerProfileType
    {
        /// <summary>
        /// Presets that can be picked. Custom holds overridden values.
        /// </summary>
        Capacity,    // Hard disk drive capacity

        Reliability, // Data integrity

        Performance, // Operating system performance

        Custom,      // Overridden values
        // used by the host services (095), declared nowhere
        UserDefined,
        // the view models' (140) names of the presets
        MoreSpace = Capacity,
        MoreReliability = Reliability,
        MorePerformance = Performance
    }
}
