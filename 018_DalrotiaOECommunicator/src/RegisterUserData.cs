using System.Runtime.Serialization;

namespace Dalrotia.OE.Communicator
{
    /// <summary>
    /// Only the members marked DataMember are sent, under the short names given in their
    /// attributes, and those names are what the cloud service reads. A property can be renamed
    /// freely, but changing a Name value changes the field the service receives.
    /// </summary>
    [DataContract]
    public class RegisterUserData
    {
        /// <summary>
        /// create new instance of the RegisterUserData
        /// </summary>
        /// <param name="email">user email</param>
        /// <param name="password">the password for login</param>
        /// <param name="userName">user name</param>
        /// <param name="userLanguage">user lang</param>
        /// <param name="oeUserType">which client OE or WOE</param>
        /// <param name="googleAnaliticsData">google analitics parameters</param>
        /// <param name="deviceID">device id</param>
        /// <param name="signupCode">signup code</param>
        public RegisterUserData(string email, string password, string userName, string userLanguage, string oeUserType, string googleAnaliticsData, string deviceID, string signupCode)
        {
            // Values are stored exactly as passed, with no checks, so null or empty strings are
            // serialized as they are. Callers passing arguments by position must follow the
            // declared order, where password comes before userName even though the properties are
            // assigned in a different order.
            EMail = email;
            UserName = userName;
            Password = password;
            UserLanguage = userLanguage;
            OeUserType = oeUserType;
            GoogleAnaliticsData = googleAnaliticsData;
            OeUserType = oeUserType;
            DeviceId = deviceID;
            SignupCode = signupCode;
        }

        /// <summary>
        /// gets/sets the user email
        /// </summary>
        [DataMember(Name = "e")]
        public string EMail { get; set; }

        /// <summary>
        /// gets/sets the user name
        /// </summary>
        [DataMember(Name = "n")]
        public string UserName { get; set; }

        /// <summary>
        /// gets/sets the user password
        /// </summary>
        [DataMember(Name = "p")]
        public string Password { get; set; }
        
        /// <summary>
        /// gets/sets the user language
        /// </summary>
        [DataMember(Name = "g")]
        public string UserLanguage { get; set; }
        
        /// <summary>
        /// gets/sets the user type
        /// </summary>
        [DataMember(Name = "oet")]
        public string OeUserType { get; set; }
        
        /// <summary>
        /// gets/sets the user Google analitics data
        /// </summary>
        [DataMember(Name = "utm")]
        public string GoogleAnaliticsData { get; set; }

        /// <summary>
        /// gets/sets the Device ID
        /// </summary>
        [DataMember(Name = "d")]
        public string DeviceId { get; set; }
        
        /// <summary>
        /// gets/sets the signup code
        /// </summary>
        [DataMember(Name = "stk")]
        public string SignupCode { get; set; }
    }
}
