/*
 * Carries the session number for a request to create a new boot restore snapshot.
 */
using System;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootRestoreNewSnapshotArgs : DefaultArgs
    {
        public int SessionId { get; set; }
    }
}
