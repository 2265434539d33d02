/*
 * Serializable enum naming three start modes: implicit, explicit and delayed.
 */
using System;

namespace Dalrotia.PrivacyPal.Core.Services.Interface
{
    [Serializable]
    public enum EStartInfo
    {
        Implicit,
        Explicit,
        Delayed
    }
}
