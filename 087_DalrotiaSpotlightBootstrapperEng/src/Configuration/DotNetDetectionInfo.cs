/*
 * Detection settings that hold the lowest .NET version a package needs.
 */
using System;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class DotNetDetectionInfo : DetectionInfo
    {
        public DotNetDetectionInfo(Version minimumVersion)
        {
            MinimumVersion = minimumVersion;
        }

        public Version MinimumVersion { get; }
    }
}
