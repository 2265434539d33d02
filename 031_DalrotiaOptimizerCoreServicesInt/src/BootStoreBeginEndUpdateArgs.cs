/*
 * Names a boot store location, and says whether ending the update should commit the changes.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootStoreBeginEndUpdateArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }

        public bool CommitOnEndUpdate { get; set; }
    }
}
