/*
 * Holds the details sent when registering a device and marks each property for data-contract
 * serialization under a short key name, so the serialized form uses keys such as "e" or "ov"
 * rather than the property names, except PartnerId, which keeps "partnerId". The constructor
 * copies every argument into its property unchanged, and osType defaults to "WIN" when omitted.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator
{

 [DataContract]
 public class RegisterDeviceData
 {
     /// <summary>
     /// No argument is checked or altered. Note that rndSerialNumber is the fourth parameter,
     /// before deviceName, so positional callers must follow this order rather than the property
     /// order.
     /// </summary>
     public RegisterDeviceData(string email,
                               string password,
                               string deviceId,
                               string rndSerialNumber,
                               string deviceName,
                               string osVersion,
                               string agentVersion,
                               string deviceType,
                               string userLanguage,
                               string partnerId,
                               string osType = "WIN")
     {
         EMail = email;
         Password = password;
         DeviceId = deviceId;
         DeviceName = deviceName;
         OsType = osType;
         DeviceType = deviceType;
         OsVersion = osVersion;
         AgentVersion = agentVersion;
         UserLanguage = userLanguage;
         RndSerialNumber = rndSerialNumber;
         PartnerId = partnerId;
     }

     /// <summary>
     /// The Name values form the wire format: renaming a property keeps serialization unchanged,
     /// while editing a Name changes the key.
     /// </summary>
     [DataMember(Name = "e")]
     public string EMail { get; set; }

     [DataMember(Name = "p")]
     public string Password { get; set; }

     [DataMember(Name = "d")]
     public string DeviceId { get; set; }

     [DataMember(Name = "r")]
     public string RndSerialNumber { get; set; }

     [DataMember(Name = "n")]
     public string DeviceName { get; set; }

     [DataMember(Name = "t")]
     public string DeviceType { get; set; }

     [DataMember(Name = "o")]
     public string OsType { get; set; }

     [DataMember(Name = "ov")]
     public string OsVersion { get; set; }

     [DataMember(Name = "g")]
     public string UserLanguage { get; set; }

     [DataMember(Name = "v")]
     public string AgentVersion { get; set; }

     [DataMember(Name = "partnerId")]
     public string PartnerId { get; set; }
 }

}
