/*
 * Holds two drive-list responses: one returns PhysicalDriveInfo records with SMART data, and the
 * other returns System.IO DriveInfo objects for logical drives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class SmartStatusGetPhysicalDrivesResponse : DefaultResponse
    {
        public List<PhysicalDriveInfo> DriveInfos { get; set; }
    }

    [Serializable]
    public class SmartStatusGetLogicalDrivesResponse : DefaultResponse
    {
        public List<DriveInfo> DriveInfos { get; set; }
    }
}
