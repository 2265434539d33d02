/*
 * Names the single boot store location whose items are fetched or cleared.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreGetClearItemsArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }
    }
}
