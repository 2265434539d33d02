// The disk profile backend (IDiskOptimizerBackend), implemented nowhere in SystemSpeedup; written from its caller
// (DiskOptimizerService): the three presets for the machine's disks (system disk first: Ssd, Hdd, SsdHdd, HddSsd), and
// the settings a profile sets through Windows' own switches (hibernation, prefetch, the SysMain and WSearch services).
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Services.DiskOptimizer;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    /// <summary>
    /// Chooses the three presets that match the machine's disks and moves Windows' hibernation,
    /// prefetch, SysMain and WSearch settings between a profile and the system.
    /// </summary>
    public class DiskOptimizerBackend : IDiskOptimizerBackend
    {
        /// <summary>
        /// Key paths shared by ApplyProfile and GetSystemState, so the values that are written are
        /// the same ones that are read back.
        /// </summary>
        private const string Power = @"SYSTEM\CurrentControlSet\Control\Power";
        private const string Prefetch = @"SYSTEM\CurrentControlSet\Control\Session Manager\Memory Management\PrefetchParameters";

        public Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile> GetProfiles()
        {
            DiskOptimizerProfile[] presets;
            // The disks are examined anew on every call, so a change in the installed disks shows
            // up the next time the profiles are asked for.
            switch (new DiskOptimizerDrives().GetDisksConstellation())
            {
                case DiskOptimizerDiskConstellation.Ssd:
                    presets = new DiskOptimizerProfile[] { new DiskOptimizerSsdCapacityProfile(), new DiskOptimizerSsdReliabilityProfile(), new DiskOptimizerSsdPerformanceProfile() };
                    break;
                case DiskOptimizerDiskConstellation.SsdHdd:
                    presets = new DiskOptimizerProfile[] { new DiskOptimizerSsdHddCapacityProfile(), new DiskOptimizerSsdHddReliabilityProfile(), new DiskOptimizerSsdHddPerformanceProfile() };
                    break;
                case DiskOptimizerDiskConstellation.HddSsd:
                    presets = new DiskOptimizerProfile[] { new DiskOptimizerHddSsdCapacityProfile(), new DiskOptimizerHddSsdReliabilityProfile(), new DiskOptimizerHddSsdPerformanceProfile() };
                    break;
                // Ssd, SsdHdd and HddSsd have their own cases; every other constellation falls
                // back to the Hdd presets.
                default:
                    presets = new DiskOptimizerProfile[] { new DiskOptimizerHddCapacityProfile(), new DiskOptimizerHddReliabilityProfile(), new DiskOptimizerHddPerformanceProfile() };
                    break;
            }
            var profiles = new Dictionary<DiskOptimizerProfileType, DiskOptimizerProfile>();
            foreach (var profile in presets)
                profiles[profile.Type] = profile;
            return profiles;
        }

        /// <summary>Sets each switch (the helpers log what fails); the service does not read the result.</summary>
        public bool ApplyProfile(DiskOptimizerProfile profile)
        {
            // Each flag becomes a number: hibernation writes 1 or 0, and prefetch writes 3 or 0.
            DiskOptimizerRegistry.ChangeValueTo(Power, "HibernateEnabled", profile.HibernationMode ? 1 : 0);
            DiskOptimizerRegistry.ChangeValueTo(Prefetch, "EnablePrefetcher", profile.PrefetchSuperFetch ? 3 : 0);
            // SysMain follows the prefetch flag, so a single setting drives both the registry
            // value and the service.
            DiskOptimizerServices.ChangeServiceStatus("SysMain", profile.PrefetchSuperFetch);
            DiskOptimizerServices.ChangeServiceStatus("WSearch", profile.IndexingService);
            return true;
        }

        /// <summary>
        /// The Custom type marks this as the live system state rather than a preset; hibernation
        /// and prefetch are read from the same keys ApplyProfile writes.
        /// </summary>
        public DiskOptimizerProfile GetSystemState() => new DiskOptimizerProfile
        {
            Type = DiskOptimizerProfileType.Custom,
            HibernationMode = DiskOptimizerRegistry.GetValue(Power, "HibernateEnabled"),
            PrefetchSuperFetch = DiskOptimizerRegistry.GetValue(Prefetch, "EnablePrefetcher"),
            IndexingService = DiskOptimizerServices.GetServiceStatus("WSearch"),
        };
    }
}
