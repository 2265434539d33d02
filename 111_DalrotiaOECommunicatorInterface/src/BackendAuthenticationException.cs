/*
 * Serializable exception carrying the AuthenticationResult that caused an authentication failure.
 * The result is formatted into the message text and kept in Reason. It survives serialization
 * because GetObjectData stores it under the key "Reason", and the protected constructor reads it
 * back.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Dalrotia.OE.WinCore.Interface;


namespace Dalrotia.OE.Communicator.Interface
{
    [Serializable()]
    public class BackendAuthenticationException : Exception
    {
        public BackendAuthenticationException(AuthenticationResult authenticationResult) : base(String.Format("Authentication failed. Reason: {0}", authenticationResult))
        {
            Reason = authenticationResult;
        }
        /// <summary>
        /// Called by the serialization formatter. The key and type must match what GetObjectData
        /// writes, or GetValue throws.
        /// </summary>
        protected BackendAuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Reason = (AuthenticationResult)info.GetValue("Reason", typeof(AuthenticationResult));
        }
        public AuthenticationResult Reason { get; private set; }


        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Adds Reason to the serialized state; the deserialization constructor reads it back.
            info.AddValue("Reason",Reason);
        }
    }
}
