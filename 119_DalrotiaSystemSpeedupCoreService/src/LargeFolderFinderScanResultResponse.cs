/*
 * Response data holding a list of folder items, which stays null until assigned.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class LargeFolderFinderScanResultResponse : DefaultResponse
    {
        public List<LargeFolderItem> LargeFolders { get; set; }
    }
}
