/*
 * Response mapping path strings to bool flags; the dictionary stays null until set.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class FileFinderUserPathSelectionResponse : DefaultResponse
    {
        public Dictionary<string,bool> UserPathSelection { get; set; }
    }
}
