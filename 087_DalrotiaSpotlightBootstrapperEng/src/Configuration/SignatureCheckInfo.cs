using Dalrotia.Common.Guards;
using JetBrains.Annotations;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class SignatureCheckInfo
    {
        /// <summary>
        /// Returns null; a null SignatureCheckInfo stands for the Dalrotia case, so callers must
        /// handle null.
        /// </summary>
        [CanBeNull]
        public static SignatureCheckInfo ForDalrotia() => null;

        /// <summary>
        /// A third-party signature check requires a non-empty common name.
        /// </summary>
        [NotNull]
        public static SignatureCheckInfo ForThirdParty(string validCommonName) => new SignatureCheckInfo(validCommonName);

        private SignatureCheckInfo([NotNull] string validCommonName)
        {
            ValidCommonName = Guard.NotNullOrEmpty(validCommonName, nameof(validCommonName));
        }

        public string ValidCommonName { get; }
    }
}
