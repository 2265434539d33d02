using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>
    /// Serialized member names come from DataMember, so "uh" is the key on the wire.
    /// </summary>
    [DataContract]
    public class DeviceIDTypeMessage
    {
        public DeviceIDTypeMessage(bool useHardwareID)
        {
            UseHardwareID = useHardwareID;
        }

        ///<summary>
        /// If true, use hardware id device id type
        ///</summary>
		[DataMember(Name = "uh")]
        public bool UseHardwareID { get; set; }
    }
}
