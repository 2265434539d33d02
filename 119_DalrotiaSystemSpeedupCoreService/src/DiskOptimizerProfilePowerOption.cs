using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Profile PowerOption
    /// </summary>
    [Serializable]
    public enum DiskOptimizerProfilePowerOption
    {
        // HighPerformance - In this plan, the system increases the speed of your computer's processor, regardless of the impacts on power consumption or heat production.

        High,

        // PowerSaver - In this plan, the system attempts to conserve your computer's power consumption by reducing performance of your computer's processor.

        Battery,

        // Balanced - In this plan, the system attempts to save energy while minimizing any performance impacts to the user.

        Balanced, // Balanced
        // used by the view models (140): "leave the plan as it is"
        NoAction,
        // used by the host services (095), declared nowhere: the performance profiles' plan, High performance
        Performance = High,
        // used by the view models (140): the Windows default plan
        Default = Balanced
    }
}
