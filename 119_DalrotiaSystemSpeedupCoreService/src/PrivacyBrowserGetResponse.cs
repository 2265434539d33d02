/*
 * Response carrying browser entries as plain strings in a list.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class PrivacyBrowserGetResponse : DefaultResponse
    {
        public List<string> Browsers { get; set; }
    }
}
