using System.Runtime.Serialization;
using System.ServiceProcess;

namespace Dalrotia.OE.WinCore.Interface
{
    [DataContract]
    public class Session
    {
        /// <summary>
        /// The constructor runs only when code creates the object; data contract deserialization
        /// sets the members without calling it.
        /// </summary>
        public Session(string userSid, int sessionId, bool isValid)
        {
            UserSid = userSid;
            SessionId = sessionId;
            IsValid = isValid;
        }

        /// <summary>
        /// The windows security identifier of the user being logged in
        /// </summary>
        [DataMember]
        public string UserSid { get; set; }

        /// <summary>
        /// The windows session identifier. Can be used to determine the windows station.
        /// </summary>
        [DataMember]
        public int SessionId { get; private set; }

        /// <summary>
        /// Determines if the windows session is still valid. 
        /// </summary>
        [DataMember]
        public bool IsValid { get; set; }

        /// <summary>
        /// Will invalidate the session. Needs to be serialized over IPC to take effect.
        /// </summary>
        public void Invalidate()
        {
            // Clearing the SID together with the flag means an invalidated session carries no user
            // identity once it is sent to the other side.
            UserSid = string.Empty;
            IsValid = false;
        }
    }
}
