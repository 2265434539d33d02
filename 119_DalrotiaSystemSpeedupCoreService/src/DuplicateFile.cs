using System;
using System.Collections.Generic;
using Dalrotia.SystemSpeedup.Core.Common.Library.VirtualFileSystem;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// A group of files that share a name, size and type.
    /// </summary>
    [Serializable]
    public class DuplicateFile
    {
        public string FileName { get; set; }
        public long Size { get; set; }
        public KnownFileTypes Type { get; set; }

        /// <summary>
        /// Files2 carries the same data as a list, because a dictionary cannot go over the pipe.
        /// </summary>
        public Dictionary<long, bool> Files { get; set; }

        //Dictionary converted to List as serialization of dictionary won't work ( when sending over pipe)
        public List<DuplicateFileFile> Files2 { get; set; }
    }
}
