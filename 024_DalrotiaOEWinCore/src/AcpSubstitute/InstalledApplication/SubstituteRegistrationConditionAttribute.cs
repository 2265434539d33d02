/*
 * Names an app prototype and an optional version range as strings. Each getter parses its bound
 * once and caches the result, with a missing minimum becoming 0.0.0 and a missing maximum becoming
 * int.MaxValue.0.0.
 */
using System;

namespace Dalrotia.OE.WinCore.AcpSubstitute.InstalledApplication
{
    public class SubstituteRegistrationConditionAttribute : Attribute, IRegistrationCondition
    {
        public string AppPrototype { get; set; }

        public string MinVersion { get; set; }
        public string MaxVersion { get; set; }

        private Version minVersion;
        private Version maxVersion;

        public Version GetMinVersion()
        {
            if (minVersion == null)
                minVersion = MinVersion == null ? new Version(0, 0, 0) : new Version(MinVersion);
            return minVersion;
        }

        public Version GetMaxVersion()
        {
            if (maxVersion == null)
                maxVersion = MaxVersion == null ? new Version(int.MaxValue, 0, 0) : new Version(MaxVersion);
            return maxVersion;
        }
    }
}
