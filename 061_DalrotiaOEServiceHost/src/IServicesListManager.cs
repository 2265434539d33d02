/*
 * Disposable manager whose single check reports the bundled products configuration outcome.
 */
using System;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServicesListManager : IDisposable
    {
        BundledProductsResult CheckBundledProductsConfiguration();
    }
}
