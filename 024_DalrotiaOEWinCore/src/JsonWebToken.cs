/*
 * Decodes the header and payload of a JSON Web Token without checking its signature. The
 * constructor splits the token on dots and base64url-decodes the first two parts to UTF-8 text. It
 * keeps the header as raw JSON and deserializes the payload into T with ServiceStack.
 */
namespace Dalrotia.OE.WinCore
{
    using System;
    using System.Text;
    using ServiceStack.Text;

    public class JsonWebToken<T>
    {
        public string Header { get; private set; }

        public T Payload { get; private set; }

        public JsonWebToken(string jwtToken)
        {
            this.DecodeToken(jwtToken);
        }

        private void DecodeToken(string jwtToken)
        {
            if (jwtToken == null)
            {
                throw new ArgumentNullException("jwtToken");
            }

            var tokenParts = jwtToken.Split(new[] { ".", }, StringSplitOptions.None);

            // our tokens have to contain 3 parts: header, payload and signature
            if (tokenParts.Length != 3)
            {
                throw new ArgumentException("The provided data is not a json web token.", "jwtToken");
            }

            // Base64 format errors and serialization errors are rethrown as an ArgumentException
            // with one message, so callers only need to catch that type.
            try
            {
                // header not really necessary but parsed anyway
                this.Header = this.DecodeTokenData(tokenParts[0]);
                this.Payload = JsonSerializer.DeserializeFromString<T>(this.DecodeTokenData(tokenParts[1]));
            }
            catch (FormatException)
            {
                throw new ArgumentException("The provided data is not a json web token.", "jwtToken");
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
                throw new ArgumentException("The provided data is not a json web token.", "jwtToken");
            }
        }

        private string DecodeTokenData(string tokenData)
        {
            var needsPadding = 0;
            // Base64url drops trailing '=' padding. For example, a 22-character part has 22 % 4 =
            // 2, so 2 '=' are appended to reach 24. A remainder of 1 still fails in
            // FromBase64String.
            var data64Mod4 = tokenData.Length % 4;

            if (data64Mod4 != 0)
            {
                needsPadding = 4 - data64Mod4;
            }

            tokenData = tokenData.PadRight(tokenData.Length + needsPadding, '=');
            // '-' and '_' of base64url are translated to '+' and '/' of standard base64.
            tokenData = tokenData.Replace('-', '+').Replace('_', '/');
            var headerBytes = Convert.FromBase64String(tokenData);

            return Encoding.UTF8.GetString(headerBytes);
        }
    }
}
