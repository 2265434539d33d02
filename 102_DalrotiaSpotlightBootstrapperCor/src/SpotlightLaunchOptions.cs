/*
 * Command-line switch strings for launching the UI. LoginWithToken is the CustomLoginToken value
 * name that StoreCustomLoginTokenAction stores, with a leading slash added.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core
{
    public static class SpotlightLaunchOptions
    {
        public const string AfterInstallPage = "/showAfterInstallPage";
        public const string LoginWithToken = "/CustomLoginToken";
        public const string SafeSearchInstallAfterClose = "/OpenSafeSearchInstallAfterClose";
        public const string OpenDalrotiaSecureBrowserAfterClose = "/OpenDalrotiaSecureBrowserAfterClose";
    }
}
