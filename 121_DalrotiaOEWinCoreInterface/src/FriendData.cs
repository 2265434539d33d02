/*
 * Holds one friend record, serialized under the keys given in its DataMember attributes, and
 * checks the record's type string to decide whether the friend is an administrator.
 */
using System;
using System.Runtime.Serialization;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class FriendData
    {
        [DataMember(Name = "userID")]
        public UInt64 UserId { get; set; }
        [DataMember(Name = "type")]
        public string Type { get; set; }
        [DataMember(Name = "firstName")]
        public string FirstName { get; set; }
        [DataMember(Name = "lastName")]
        public string LastName { get; set; }
        [DataMember(Name = "email")]
        public string Email { get; set; }
        [DataMember(Name = "picture")]
        public string PhotoUri { get; set; }

        public bool IsAdministrator()
        {
            // A null Type gives false. The match ignores case using the invariant culture, so any
            // casing of the literal counts.
            return Type != null && Type.Equals("Rudy", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
