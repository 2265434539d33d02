/*
 * Carries one flag for the installation state, serialized under its own property name.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.BrowserExtensionConnector
{
    [DataContract]
    public class AbsMonitorUpdateMessage
    {      
        [DataMember(Name = "AbsInstallationState")]
        public bool AbsInstallationState { get; set; }
    }

    
}
