/*
 * Declares the authentication side of the communicator: registering devices or users, logging in
 * with a stored or custom kit token, requesting a permanent URL and tracking the authenticated
 * user and status.
 */
using Dalrotia.OE.Communicator.Interface;
using System;
using System.ServiceModel;

namespace Dalrotia.OE.Communicator
{
    [ServiceContract]
    public interface IAuthenticator
    {
        string PermanentConnectionURL { get; }
        void ClearPermanentConnectionURL();
        ISecureConnection SecureConnection { get; set; }
        string AuthenticatedUserSid { get; set; }
        string UserId { get; }
        UserStatus UserStatus { get; set; }
        Action<string, string> OnAuthenticationSucceeded { get; set; }

        /// <summary>
        /// Only this member carries OperationContract, so it is the only operation exposed by the
        /// service contract.
        /// </summary>
        [OperationContract]
        AuthenticationResult RegisterDevice( string email, string password );

        AuthenticationResult RegisterUser( string email, string password, string userName );

        AuthenticationResult LoginWithToken();
        
        AuthenticationResult RequestPermanentURL();

        AuthenticationResult LoginWithCustomKitToken();

        bool HasToken();

        bool IsTokenForAnyUserAvailable();

        void SendUserStatus( UserStatus userStatus );
    }
}
