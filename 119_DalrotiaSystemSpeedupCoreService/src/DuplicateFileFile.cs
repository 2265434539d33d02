using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// One file inside a duplicate group.
    /// </summary>
    [Serializable]
    public class DuplicateFileFile
    {
        public long Id { get; set; }
        public string Path { get; set; }
        public bool ExcludeButShown { get; set; } //wil i.e. be shown with "Exclude" checkbox ticked in frontend
        public DateTime ModifiedDate { get; set; }
    }
}
