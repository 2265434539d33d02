/*
 * Contract for a command-line device optimization action: choose a cleaner, execute it with
 * arguments, and cancel it.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization.Command
{
    public interface IDeviceOptimizationCommand
    {
        bool Execute(string[] args);
        void Cancel();

        bool SetCleaner(CleanerName cleanerName);
    }
}
