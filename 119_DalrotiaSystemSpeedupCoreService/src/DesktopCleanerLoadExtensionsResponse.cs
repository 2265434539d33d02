/*
 * Response carrying a list of extension strings, null until set, with Response starting Ok.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class DesktopCleanerLoadExtensionsResponse : DefaultResponse
    {
        public List<string> Extensions { get; set; }
    }
}
