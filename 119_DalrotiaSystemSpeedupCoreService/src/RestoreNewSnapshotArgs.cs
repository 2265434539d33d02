/*
 * Serializable request carrying a session id, the restore type and the change origin for a new
 * snapshot.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RestoreNewSnapshotArgs : DefaultArgs
    {
        public int SessionId { get; set; }

        public RestoreType RestoreType { get; set; }

        public ChangeOrigin Origin { get; set; }
    }
}
