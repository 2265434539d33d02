/*
 * Immutable snapshot of the three inputs that the Spotlight install decision and its tracking
 * read: OS version, OS type and SHA-2 support.
 */
using System;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost.SpotlightRollout
{
    public class SpotlightEvaluationData
    {
        public SpotlightEvaluationData(Version osVersion, OsType osType, bool isSha2Supported)
        {
            OsVersion = osVersion;
            OsType = osType;
            IsSha2Supported = isSha2Supported;
        }

        public Version OsVersion { get; }

        public OsType OsType { get; }

        public bool IsSha2Supported { get; }
    }    
}
