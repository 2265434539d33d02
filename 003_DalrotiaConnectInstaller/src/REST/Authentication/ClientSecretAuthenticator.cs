/*
 * Adds an HTTP Basic Authorization header with fixed client credentials to every request; it keeps
 * no state and makes no network call of its own.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using System.Text;
    using RestSharp;
    using RestSharp.Authenticators;

    public class ClientSecretAuthenticator : IAuthenticator
    {
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            request.AddParameter("Authorization", CreateBasicClientCredentials(), ParameterType.HttpHeader);
        }

        /// <summary>
        /// Joins the two name parts and the secret as "first/second:secret", encodes that as UTF-8
        /// and then as Base64; for example, "a/b:c" becomes "Basic YS9iOmM=".
        /// </summary>
        private string CreateBasicClientCredentials()
        {
            var clientCredentials = $"{"dalrotia"}/{"launcher"}:{"CLIENT_SECRET_PLACEHOLDER"}";
            return $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(clientCredentials))}";
        }
    }
}
