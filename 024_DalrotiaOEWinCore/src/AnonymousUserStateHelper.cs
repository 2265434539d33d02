/*
 * Stores whether the anonymous sync status was sent, as bool.TrueString or bool.FalseString text
 * in the shared OE settings. It also answers whether an anonymous user may authenticate by using
 * the active-session check.
 */
namespace Dalrotia.OE.WinCore
{
    public static class AnonymousUserStateHelper
    {
        public static bool WasAnonymousSyncStatusSent()
        {
            var anonymousSyncStatusSentBool = OeSharedSettingsAccessor.Instance.Get("AnonymousSyncStatusSent");
            // Only an exact match with bool.TrueString counts as sent; a missing entry or any
            // other text reads as not sent.
            return anonymousSyncStatusSentBool != null && anonymousSyncStatusSentBool == bool.TrueString;
        }

        public static void ResetThatAnonymousSyncStatusWasSent()
        {
            OeSharedSettingsAccessor.Instance.Set("AnonymousSyncStatusSent", bool.FalseString);
        }

        public static void RememberThatAnonymousSyncStatusWasSent()
        {
            OeSharedSettingsAccessor.Instance.Set("AnonymousSyncStatusSent", bool.TrueString);
        }

        public static bool CanAnonymousUserAuthenticate()
        {
            return SessionUtils.HasActiveUserSession();
        }
    }
}
