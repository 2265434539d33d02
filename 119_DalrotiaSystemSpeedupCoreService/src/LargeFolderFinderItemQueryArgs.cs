/*
 * Request arguments carrying one long identifier for a single queried item.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;

    [Serializable]
    public class LargeFolderFinderItemQueryArgs : DefaultArgs
    {
        public long ItemIdWithDriveId { get; set; }
    }
}
