/*
 * Settings payload with one string value under the JSON key value.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class OeSettingsData
    {
        [DataMember(Name = "value")]
        public string Value { get; set; }
    }
}
