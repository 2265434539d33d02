/*
 * Maintains scheduled startup entries: updates them from an item list, removes invalid entries, or
 * clears them all, each reporting success.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IScheduledStartupBackend
    {
        bool Update(List<IStartupItemBase> items);
        bool RemoveInvalidEntries();
        bool Clear();
    }
}
