/*
 * Declares the delegate for reporting a digital-trace process's integer progress.
 */
using Dalrotia.PrivacyPal.Core.Contracts;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.Core.Host.DigitalTraces
{
    public delegate void DigitalTracesProcessProgressEventHandler(object sender, int progress);
}
