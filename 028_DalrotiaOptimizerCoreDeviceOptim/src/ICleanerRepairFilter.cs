/*
 * Contract for fetching up to a limit of cleaner items of one content kind, with the file count
 * and size handed back through the ref arguments.
 */
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Database;

namespace Dalrotia.Optimizer.Core.DeviceOptimization
{
  public interface ICleanerRepairFilter
  {
    DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size);
  }
}
