/*
 * Carries a notification text and a show flag, serialized under the short names "n" and "s".
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [DataContract]
    public class AbsMonitorNotificationMessage
    {
        [DataMember(Name = "n")]
        public string NotificationMessage { get; set; }

        [DataMember(Name = "s")]
        public bool ShowNotification { get; set; }
    }
}
