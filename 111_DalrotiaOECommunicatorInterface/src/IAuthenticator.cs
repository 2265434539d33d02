/*
 * Declares the authentication contract: login, registration and permanent-URL requests return an
 * AuthenticationResult, alongside state for the permanent connection URL, the authenticated user's
 * SID and a settable secure IMessageTarget connection.
 */
using System;
using System.ServiceModel;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.Communicator.Interface
{
	/// <summary>
	/// interface for authentication requests, which can be sent secured or not.
	/// </summary>
	[ServiceContract]
	public interface IAuthenticator
	{
		event EventHandler<CanUserAuthenticateChangedEventArgs> CanUserAuthenticateChanged;
		
		string PermanentConnectionUrl { get;  }

		void ClearPermanentConnectionUrl();

		IMessageTarget SecureConnection { set; get; }

		AuthenticationResult CheckAnonymousUserRegistration(string token, Session session);

		AuthenticationResult LoginWithToken(Session session);

		AuthenticationResult RequestPermanentUrl(Session session);

		AuthenticationResult LoginWithCustomKitToken(Session session);

		string AuthenticatedUserSid { get; set; }

		bool HasPermanentConnectionUrl { get; }

		bool HasToken();

		/// <summary>
		/// Unlike the other requests, this one takes no Session, so any session context must come
		/// from the implementation.
		/// </summary>
		AuthenticationResult RequestPermanentUrlFromConnectionServer();

		Action<string, ProfileInfoData> OnAuthenticationSucceeded { get; set; }
	}


}
