/*
 * Serializable system restore data. It holds one point's title, event and point types, sequence
 * number and creation time, a response listing such points with a ready flag, and a create-status
 * response with an integer error code.
 */
using System;
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class SystemRestorePoint
    {
        public string Title { get; set; }
        public SystemRestoreEventType EventType { get; set; }
        public int Sequence { get; set; }
        public SystemRestorePointType PointType { get; set; }
        public DateTime CreationTime { get; set; }
    }

    [Serializable]
    public class SystemRestorePointsResponse : DefaultResponse
    {
        public List<SystemRestorePoint> RestorePointsList { get; set; }
        public bool Ready { get; set; }
    }

    [Serializable]
    public class SystemRestoreCreateStatusResponse : DefaultResponse
    {
        public SystemRestoreCreateStatus Status { get; set; }
        public int ErrorCode { get; set; }
    }
}
