/*
 * Contract for a device-optimization command that runs for a session with arguments, can be
 * cancelled, and can be given a cleaner.
 */
using Dalrotia.Optimizer.Core.Common.Library;
using Dalrotia.Optimizer.Core.Services.Interface;

namespace Dalrotia.Optimizer.Core.DeviceOptimization.Command
{
  public interface IDeviceOptimizationCommand
  {
    bool Execute(int sessionId, string[] args);

    void Cancel();

    bool SetCleaner(CleanerName cleanerName);
  }
}
