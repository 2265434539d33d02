/*
 * Reads the claims of a JWT by base64url-decoding its middle segment, without verifying the
 * signature; IsAnonymousToken uses that payload to check an anon claim.
 */
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.Text;

namespace Dalrotia.VPN.Core.Win
{
    public class JwtToken
    {
        /*
         * Be careful when using this method in production because in the future the payload
         * must be read only by the server.
         */
        public static bool IsAnonymousToken(string token)
        {
            JObject payload = GetPayload(token);
            // Empty, malformed or undecodable tokens count as anonymous.
            if (payload == null)
            {
                return true;
            }

            payload.TryGetValue("anon", out JToken anonToken);
            // A missing anon claim means the token is not anonymous.
            return anonToken != null && (bool)anonToken;
        }

        public static JObject GetPayload(string jwtToken)
        {
            if (string.IsNullOrEmpty(jwtToken))
            {
                return null;
            }

            try
            {
                var splits = jwtToken.Split('.');
                if (splits.Length >= 2)
                {
                    // Maps base64url to standard base64, then pads to a multiple of four: a
                    // 22-character segment has remainder 2 and gets "==". A remainder of 1 gets
                    // three pads, which Convert rejects, so that input ends in the catch.
                    var toDecode = splits[1].Replace('-', '+').Replace('_', '/');
                    var remainder = toDecode.Length % 4;
                    if (remainder != 0)
                    {
                        var additionalEquals = 4 - remainder;
                        for (var i = 0; i < additionalEquals; i++)
                        {
                            toDecode += "=";
                        }
                    }

                    var base64EncodedBytes = Convert.FromBase64String(toDecode);
                    return JObject.Parse(Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length));
                }
            }
            catch (Exception e)
            {
                // Any failure, including invalid base64 or JSON that is not an object, is logged
                // and yields null.
                Log.Warning(e, "Failed to get token payload.");
            }

            return null;
        }
    }
}
