/*
 * Defines the payloads sent over the channel for custom kit token login, token login and user
 * status changes. Each property maps through DataMember to a short serialized key, so the key name
 * is what the receiving side reads, not the property name. The custom kit token payload is filled
 * in its constructor, and OsType defaults to "WIN". The token login payload has no explicit
 * constructor, so callers set its properties one by one.
 */
using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// This will take the data that is needed for the custom kit token based auth and transfrom them in a object
    /// that we can use to send them over the channel
    /// </summary>
    [DataContract]
    public class LoginWithCustomKitTokenData
    {
        /// <summary>
        /// Copies each argument into its property unchanged, with no null or empty checks.
        /// </summary>
        public LoginWithCustomKitTokenData(string customKitToken, string deviceId, string deviceName, string osVersion, string agentVersion, string deviceType, string userLanguage, string partnerId, string osType = "WIN")
        {
                this.CustomKitToken = customKitToken;
                this.DeviceId = deviceId;
                this.DeviceName = deviceName;
                this.OsVersion = osVersion;
                this.AgentVersion = agentVersion;
                this.DeviceType = deviceType;
                this.UserLanguage = userLanguage;
                this.PartnerId = partnerId;
                this.OsType = osType;
        }

        /// <summary>
        /// Lets code inside this assembly create an empty instance and set properties afterwards.
        /// </summary>
        internal LoginWithCustomKitTokenData()
	    {
	    }
        /// <summary>
        /// Changing a Name value changes the serialized key and breaks any receiver that expects
        /// the old key.
        /// </summary>
        [DataMember(Name = "ct")]
        public string CustomKitToken { get; set; }
        [DataMember(Name = "d")]
        public string DeviceId { get; set; }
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
        /// <summary>
        /// Unlike the other keys, this one uses the full camel-case name.
        /// </summary>
        [DataMember(Name = "partnerId")]
        public string PartnerId { get; set; }
    }

    
    /// <summary>
    /// Loginwithtoken for the webswitch
    /// </summary>
    [DataContract]
    public class LoginWithTokenData
    {
        /// <summary>
        /// The key "t" means Token here but DeviceType in the custom kit token payload, so keys
        /// only have meaning within their own contract.
        /// </summary>
        [DataMember(Name = "t")]
        public string Token { get; set; }
        [DataMember(Name = "g")]
        public string UserLanguage { get; set; }
        [DataMember(Name = "s")]
        public string SessionId { get; set; }
        [DataMember(Name = "d")]
        public string DeviceId { get; set; }
        [DataMember(Name = "v")]
        public string LauncherVersion { get; set; }
        [DataMember(Name = "us")]
        public string UserState { get; set; }
    }

    [DataContract]
    public class UserStatusChangeData
    {
        /// <summary>
        /// This is the only constructor, so every instance must be given a status when it is
        /// created.
        /// </summary>
        public UserStatusChangeData(string status)
	    {
            Status = status;
	    }
        [DataMember(Name = "s")]
        public string Status { get; set; }
    }
}
