/*
 * Rebuilds a Bearer OAuth token from the AvData settings document, whose AppSettings children hold
 * each value as element text keyed by the element's name. It returns null when there is no
 * document or no non-empty access token; otherwise the token is wrapped with its expiration time.
 */
using System.Linq;
using Dalrotia.Spotlight.Bootstrapper.Core.Helper;
using DryIocAttributes;
using System.Xml.Linq;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Migration.ConnectClient.Utils.OAuthTokenImport
{
    [ExportEx(typeof(ILegacyTokenLoader))]
    public class LegacyTokenLoader : ILegacyTokenLoader
    {
        private readonly IConnectClientSettingsHelper _connectClientSettings;

        public LegacyTokenLoader(IConnectClientSettingsHelper connectClientSettings)
        {
            _connectClientSettings = connectClientSettings;
        }

        public OAuthTokenContainer GetLegacyToken()
        {
            return ImportSettings(_connectClientSettings.LoadAvDataSettings());
        }

        private static OAuthTokenContainer ImportSettings(XDocument settings)
        {
            if (settings == null)
            {
                return null;
            }

            var keyValuePairs = settings.Descendants("AppSettings")
                                    .Elements()
                                    .ToDictionary(element => element.Name, element => element.Value);

            var token = new OAuthToken
                            {
                                TokenType = "Bearer",
                                AccessToken = keyValuePairs.GetValueOrDefault("oAuthAccessToken"),
                                RefreshToken = keyValuePairs.GetValueOrDefault("oAuthRefreshToken")
                            };

            if (string.IsNullOrEmpty(token.AccessToken))
            {
                return null;
            }

            var expireDate = ParseExpirationDate(keyValuePairs.GetValueOrDefault("oAuthAccessTokenExpireDate"));

            return new OAuthTokenContainer(token, expireDate);
        }

        private static System.DateTime ParseExpirationDate(string value)
        {
            double unixDate;
            // The value is parsed as a Unix time number using the current culture's number format.
            // A missing or non-numeric value yields DateTime.MaxValue, the latest representable
            // time.
            return !double.TryParse(value, out unixDate) ? System.DateTime.MaxValue : DateUtils.FromUnixTime(unixDate);
        }
    }
}
