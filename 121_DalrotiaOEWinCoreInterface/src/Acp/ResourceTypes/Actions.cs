/*
 * Data contract named actions whose only member is a command string.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface.Acp.ResourceTypes
{
    [DataContract(Name = "actions")]
    public class Actions
    {
        [DataMember(Name = "command")]
        public string Command { get; set; }
    }
}
