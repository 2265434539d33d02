/*
 * Data contract named "safe-links" that carries a single URI string to open.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore
{
    [DataContract(Name = "safe-links")]
    public class SafeLinksData
    {
        /// <summary>
        /// URI to open
        /// </summary>
        [DataMember(Name = "uri")]
        public string Uri { get; set; }
    }
}
