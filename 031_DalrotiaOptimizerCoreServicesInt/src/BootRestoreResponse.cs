/*
 * Serializable replies for boot restore calls: one returns the Id of a newly created snapshot, one
 * the list of snapshots, and one the items inside a snapshot. Each constructor only runs the
 * DefaultResponse one, so Response starts as Ok.
 */
using System;
using System.Collections.Generic;
using Dalrotia.Optimizer.Common.Tools;

using Dalrotia.Optimizer.Core.Services.Interface;
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    [Serializable]
    public class BootRestoreNewSnapshotResponse : DefaultResponse
    {
        public Int64 Id { get; set; }
        public BootRestoreNewSnapshotResponse() : base() { }
    }

    [Serializable]
    public class BootRestoreGetSnapshotsResponse : DefaultResponse
    {
        /// <summary>
        /// Left null by the constructor until the list is assigned.
        /// </summary>
        public List<BootRestoreSnapshot> Snapshots { get; set; }
        public BootRestoreGetSnapshotsResponse() : base() { }
    }

    [Serializable]
    public class BootRestoreGetSnapshotDetailsResponse : DefaultResponse
    {
        public List<BootStoreSimpleItem> Items { get; set; }
        public BootRestoreGetSnapshotDetailsResponse() : base() { }
    }
}
