/*
 * Updates scheduled startup entries from startup items, removes invalid entries, or clears them;
 * bool results.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IScheduledStartupBackend
    {
        bool                Update( List<IStartupItemBase> items );    
        bool                RemoveInvalidEntries();
        bool                Clear();
    }
}
