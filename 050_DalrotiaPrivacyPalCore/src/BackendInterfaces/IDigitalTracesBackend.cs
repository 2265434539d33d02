/*
 * Hands out the lists of digital-trace scanners and cleaners as interface objects.
 */
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface IDigitalTracesBackend
    {
        List<IDigitalTracesScanner> GetScanners();
        List<IDigitalTracesCleaner> GetCleaners();
    }
}
