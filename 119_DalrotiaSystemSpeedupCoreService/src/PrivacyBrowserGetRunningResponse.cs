/*
 * Response carrying a single boolean in Value and no further fields.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class PrivacyBrowserGetRunningResponse : DefaultResponse
    {
        public bool Value { get; set; }
    }
}
