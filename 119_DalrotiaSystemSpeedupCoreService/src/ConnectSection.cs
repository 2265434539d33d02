using System;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    /// <summary>
    /// Target sections for connecting.
    /// </summary>
    [Serializable]
    public enum ConnectSection
    {
        Login,
        Dashboard,
        BuyUrl,
        // used by the host services (095), declared nowhere
        Shop,
        Product,
        // used by the SystemSpeedup view models (140), declared nowhere
        BuyLicense,
        License
    }
}
