/*
 * OAuth client constants for partner, client id and client secret; being const, they are compiled
 * into each caller.
 */
namespace Dalrotia.Connect.Installer.REST.Authentication
{
    public static class OAuth
    {
        public const string PartnerId = "dalrotia";
        public const string ClientSecret = "YOUR_CLIENT_SECRET";
        public const string ClientId = "YOUR_CLIENT_ID";
    }
}
