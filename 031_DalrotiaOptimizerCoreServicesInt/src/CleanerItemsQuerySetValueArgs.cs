/*
 * Sets a boolean value on one cleaner item, named by its long Id.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class CleanerItemsQuerySetValueArgs : DefaultArgs
    {
        public long Id;
        public bool Value;
    }
}
