namespace Dalrotia.OE.WinCore.Interface
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Translation of Desktop and Server SKU values in MSDN
    /// to possible OS type
    /// </summary>
    [DataContract]
    public enum OsType
    {
        /// <summary>
        /// Server is value 0, so a default OsType reads as Server.
        /// </summary>
        [EnumMember]
        Server = 0x0000,
        [EnumMember]
        Desktop = 0x0001,
        // A member the service host (061) uses that the enum lacked.
        NT = 0x0002
    }
}
