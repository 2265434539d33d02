/*
 * Response data that returns one string path for a queried item.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;

    [Serializable]
    public class LargeFolderFinderItemQueryResponse : DefaultResponse
    {
        public string LastPath { get; set; }
    }
}
