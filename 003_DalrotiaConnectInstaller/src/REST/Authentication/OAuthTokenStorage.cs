/*
 * Persists one OAuth token as JSON text under the "token" key of ElevatedAppProperties. Neither
 * reading nor writing throws to the caller: failures are logged, and a failed read yields null.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    using System;
    using RestSharp;

    public class OAuthTokenStorage
    {
        private const string TokenPropertyName = "token";
        private readonly ElevatedAppProperties elevatedAppProperties;
        public OAuthTokenStorage(ElevatedAppProperties elevatedAppProperties)
        {
            this.elevatedAppProperties = elevatedAppProperties;
        }

        public OAuthToken Token
        {
            // Returns null both when no value is stored and when reading or parsing fails, so
            // callers cannot tell the two cases apart.
            get
            {
                try
                {
                    var token = elevatedAppProperties.Read(TokenPropertyName);
                    if (token == null)
                    {
                        return null;
                    }

                    return SimpleJson.DeserializeObject<OAuthToken>(token);
                }
                catch (Exception e)
                {
                    Logger.Instance.Error("Failed to read token "+e.Message);
                    return null;
                }
            }
            // A failed write is logged without the exception text and is not rethrown.
            set
            {
                try
                {
                    string serializedValue = SimpleJson.SerializeObject(value);
                    elevatedAppProperties.Write(TokenPropertyName, serializedValue);
                }
                catch
                {
                    Logger.Instance.Error("Failed to write token");
                }
            }
        }
    }
}
