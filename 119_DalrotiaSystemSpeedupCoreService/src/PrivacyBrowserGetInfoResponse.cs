/*
 * Response describing one browser with a string id, a name, a process name and a Selected flag.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    [System.Serializable]
    public class PrivacyBrowserGetInfoResponse : DefaultResponse
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Process { get; set; }
        public bool Selected { get; set; }
    }
}
