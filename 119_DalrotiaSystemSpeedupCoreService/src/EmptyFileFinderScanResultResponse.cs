/*
 * Returns the scan result as a list of EmptyFile records, alongside DefaultResponse fields.
 */
using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [Serializable]
    public class EmptyFileFinderScanResultResponse : DefaultResponse
    {
        public List<EmptyFile> EmptyFiles { get; set; }
    }
}
