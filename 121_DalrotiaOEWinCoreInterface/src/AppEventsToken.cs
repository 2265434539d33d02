/*
 * Exposes a fixed token string through a static getter; each read returns the same literal.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public static class AppEventsToken
    {
        public static string Token
        {
            get
            {
                return "APP_EVENTS_TOKEN_PLACEHOLDER";
            }
        }
    }
}
