/*
 * Serializable request carrying a single RestoreType value.
 */
using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RestoreGetSnapshotsArgs : DefaultArgs
    {
        public RestoreType RestoreType { get; set; }
    }
}
