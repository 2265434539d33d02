/*
 * Serializable list of licensable features, with None first so it is zero.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Contracts
{
    [Serializable]
    public enum LicenseFeature
    {
        None,
        SilentMode,
        FileShredder
    }
}
