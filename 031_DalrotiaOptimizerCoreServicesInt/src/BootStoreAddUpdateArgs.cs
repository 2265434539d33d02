/*
 * Carries a BootStoreItem and the BootStoreLocation it is to be added to or updated in.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreAddUpdateArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }

        public BootStoreItem Item { get; set; }
    }
}
