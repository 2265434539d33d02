/*
 * Two states for a browser info request, finished or still processing; Ok comes first, so it is
 * the default value.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    using System;

    // Response params for PrivacyBrowserGetInfo().
    [Serializable]
    public enum PrivacyBrowserGetInfoStatus
    {
        Ok,
        Processing
    }
}
