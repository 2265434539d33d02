/*
 * Serializable request naming a boot store location and whether ending the update commits.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class BootStoreBeginEndUpdateArgs : DefaultArgs
    {
        public BootStoreLocation Location { get; set; }
        public bool CommitOnEndUpdate { get; set; }
    }
}
