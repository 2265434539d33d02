/*
 * Builds the Spotlight evaluation snapshot from the running machine. It combines the version from
 * Environment.OSVersion, the OS type from WindowsInfo and the SHA-2 check of the injected
 * encryption helper. Every call reads these values again, and nothing is cached.
 */
using System;
using System.ComponentModel.Composition;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Utility;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    [Export(typeof(ISpotlightEvaluationDataProvider))]
    public class SpotlightEvaluationDataProvider : ISpotlightEvaluationDataProvider
    {
        private readonly ISha2Encryption sha2Encryption;

        [ImportingConstructor]
        public SpotlightEvaluationDataProvider(ISha2Encryption sha2Encryption)
        {
            this.sha2Encryption = sha2Encryption;
        }

        public SpotlightEvaluationData GetEvaluationData()
        {
            var osVersion = Environment.OSVersion.Version;
            var osType = WindowsInfo.OsType;
            var isSha2Supported = sha2Encryption.IsSupported();

            return new SpotlightEvaluationData(osVersion, osType, isSha2Supported);
        }
    }
}
