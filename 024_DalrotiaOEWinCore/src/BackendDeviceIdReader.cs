/*
 * Reads the device id from the JWT payload of the current OAuth access token. Each failure (no
 * token, a token that cannot be parsed, or no id in the payload) becomes an Exception with its own
 * message.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.WinCore
{
	[Export(typeof(IBackendDeviceIdReader))]
	public class BackendDeviceIdReader : IBackendDeviceIdReader
	{
		private readonly ITokenProvider tokenProvider;

		[ImportingConstructor]
		public BackendDeviceIdReader(ITokenProvider tokenProvider)
		{
			this.tokenProvider = tokenProvider;
		}

		public string ReadDeviceId()
		{
			var token = tokenProvider.OauthAccessToken;
			if (string.IsNullOrEmpty(token))
			{
				throw new Exception("Unable to get the device id: OAuth access token is not set.");
			}

			JsonWebToken<JwtPayloadData> jsonWebToken;

			try
			{
				jsonWebToken = new JsonWebToken<JwtPayloadData>(token);
			}
			catch (ArgumentException ex)
			{
				throw new Exception("Unable to get the device id: OAuth access token is not a valid JWT.", ex);
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to get the device id: OAuth access token is not a valid JWT.", ex);
			}

			var deviceId = jsonWebToken.Payload?.DeviceId;
			if (string.IsNullOrEmpty(deviceId))
			{
				throw new Exception("Unable to get the device id: JWT does not contain the device id.");
			}

			return deviceId.ToString();
		}
	}
}
