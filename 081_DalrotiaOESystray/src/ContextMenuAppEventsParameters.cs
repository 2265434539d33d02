/*
 * Data contract for the parameters of a context-menu click event, marked with the lowercase member
 * names version and command.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.Systray
{
    [DataContract]
    public class ContextMenuAppEventsParameters
    {
        [DataMember(Name = "version")]
        public string Version { get; set; }
        [DataMember(Name = "command")]
        public string Command { get; set; }
    }
}
