/*
 * Response returning a list of restore snapshots.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class RestoreGetSnapshotsResponse : DefaultResponse
    {
        public List<RestoreSnapshot> Snapshots { get; set; }
    }
}
