/*
 * Contract for reading cleaner items from the database up to a limit, with file count and total
 * size passed back through ref parameters.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Infrastructure.Database;

namespace Dalrotia.SystemSpeedup.Core.DeviceOptimization
{
    public interface ICleanerRepairFilter
    {
        DatabaseBackendExecuteResults GetItems(CleanerItemContent itemContent, int limit, ref long files, ref long size);
       }
}
