/*
 * Picks the host name for package and update downloads. A non-empty download source is checked
 * first, case-insensitively: "beta" and "publicbeta" each map to their own host whatever the
 * environment, and any other source falls through. After that, the Acc environment maps to a fixed
 * build host, and every other environment gets the caller's default, which differs between the
 * package and update lookups.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment
{
    public static class DalrotiaHostedPackageSettings
    {
        public static string GetPackageDomain(BackendEnvironment backendEnvironment)
        {
            // Passing an empty source skips the source check, so only the environment decides.
            return GetPackageDomain(backendEnvironment, string.Empty);
        }

        public static string GetPackageDomain(BackendEnvironment backendEnvironment, string downloadSource)
        {
            return GetDomain(backendEnvironment, downloadSource, "package.vendor.example");
        }

        public static string GetUpdateDomain(BackendEnvironment backendEnvironment, string downloadSource)
        {
            return GetDomain(backendEnvironment, downloadSource, "download.vendor.example");
        }

        private static string GetDomain(BackendEnvironment backendEnvironment, string downloadSource,
            string defaultDomain)
        {
            if (!string.IsNullOrEmpty(downloadSource))
            {
                // Example: "PublicBeta" lowercases to "publicbeta" and returns the public-beta
                // host, even for Acc.
                downloadSource = downloadSource.ToLowerInvariant();
                switch (downloadSource)
                {
                    case "beta":
                        return "beta.vendor.example";
                    case "publicbeta":
                        return "public-beta.vendor.example";
                }
            }

            switch (backendEnvironment)
            {
                case BackendEnvironment.Acc:
                    return "100.fakeserver.build.vendor.example";

                default:
                    return defaultDomain;
            }
        }
    }
}
