/*
 * Immutable result of probing one directory for access, made of a label, a success flag and, on
 * failure, an error text. Instances come only from the two factory methods. The label, and for
 * failures the error description, pass through Guard.NotNullOrWhitespace.
 */
using Dalrotia.Common.Guards;

namespace Dalrotia.Spotlight.Bootstrapper.Core.Configuration.Deployment.PackageInfoCreators.Helpers
{
    internal sealed class AccessInfo : IAccessInfo
    {
        private AccessInfo(string pathLabel, bool isAccessible, string accessError)
        {
            PathLabel = Guard.NotNullOrWhitespace(pathLabel, nameof(pathLabel));
            AccessError = accessError;
            IsAccessible = isAccessible;
        }

        public static AccessInfo CreateAccessible(string pathLabel)
        {
            // Accessible results always carry a null AccessError.
            return new AccessInfo(pathLabel, true, null);
        }

        public static AccessInfo CreateInaccessible(string pathLabel, string errorDescription)
        {
            return new AccessInfo(pathLabel, false, Guard.NotNullOrWhitespace(errorDescription, nameof(errorDescription)));
        }

        public string PathLabel { get; }

        public bool IsAccessible { get; }

        public string AccessError { get; }
    }
}
