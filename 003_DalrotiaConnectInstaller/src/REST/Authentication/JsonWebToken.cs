/*
 * Splits a JWT string when constructed and decodes its header and payload from base64url into
 * UTF-8 text. On request, it deserialises the payload into a chosen type.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Text;
    using RestSharp;

    public class JsonWebToken
    {
        private readonly string jwtToken;

        public JsonWebToken(string jwtToken)
        {
            this.jwtToken = jwtToken;
            DecodeToken();
        }

        public string Header { get; private set; }
        public string Payload { get; private set; }

        /// <summary>
        /// The payload is JSON text, which SimpleJson maps to T.
        /// </summary>
        public T GetPayloadAs<T>()
        {
            return SimpleJson.DeserializeObject<T>(Payload);
        }

        /// <summary>
        /// Requires exactly three dot-separated segments; the third must exist but is not decoded.
        /// </summary>
        private void DecodeToken()
        {
            var jwtData = jwtToken.Split('.');
            if (jwtData.Length != 3)
            {
                throw new ArgumentException("The provided data is not a json web token!");
            }

            Header = DecodeTokenData(jwtData[0]);
            Payload = DecodeTokenData(jwtData[1]);
        }

        /// <summary>
        /// Restores the padding that base64url drops. A 10-character segment has remainder 2 and
        /// gets "==", and an 11-character one gets "=". A remainder of 1 yields three '='
        /// characters, which Convert.FromBase64String rejects with a FormatException.
        /// </summary>
        private string DecodeTokenData(string tokenData)
        {
            int b64Padding = 0;
            var mod4 = tokenData.Length % 4;
            if (mod4 != 0)
            {
                b64Padding = (4 - mod4);
            }

            // Base64url characters "-" and "_" are mapped to "+" and "/" before decoding.
            var b64Data = tokenData.Replace('-', '+').Replace('_', '/');
            return Encoding.UTF8.GetString(Convert.FromBase64String(b64Data.PadRight(b64Data.Length + b64Padding, '=')));
        }
    }
}
