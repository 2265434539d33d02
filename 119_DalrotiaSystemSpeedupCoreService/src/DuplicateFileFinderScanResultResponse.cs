/*
 * Returns the scan result as a list of DuplicateFile groups, each holding a name, size, type and
 * file entries.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class DuplicateFileFinderScanResultResponse : DefaultResponse
    {
        public List<DuplicateFile> DuplicateFiles { get; set; }
    }
}
