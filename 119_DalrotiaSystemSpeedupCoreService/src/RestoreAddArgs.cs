/*
 * Serializable requests that add to or confirm a restore snapshot, all taking SnapshotId from the
 * abstract base.
 */
using System;
using Microsoft.Win32;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public abstract class RestoreAddArgs : DefaultArgs
    {
        public long SnapshotId { get; set; }
    }

    [Serializable]
    public class BootRestoreAddArgs : RestoreAddArgs
    {
        /// <summary>
        /// BootStoreItem is itself marked Serializable, so the whole item travels with the request.
        /// </summary>
        public BootStoreItem Item { get; set; }
    }

    [Serializable]
    public class RegistryRestoreAddArgs : RestoreAddArgs
    {
        public RegistryRestoreItem Item { get; set; }

        public bool PrepareOnly { get; set; }
    }

    [Serializable]
    public class RegistryRestoreConfirmArgs : RestoreAddArgs
    {
        public bool Confirm { get; set; }
    }
}
