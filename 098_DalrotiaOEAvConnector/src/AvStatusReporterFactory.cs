/*
 * Creates a new AvStatusReporter for the given install path on each call, and that reporter holds
 * native module wrappers until it is disposed.
 */
using System.ComponentModel.Composition;
using Dalrotia.OE.AvConnector.Interface;

namespace Dalrotia.OE.AvConnector
{
    [Export(typeof(IAvStatusReporterFactory))]
    public class AvStatusReporterFactory : IAvStatusReporterFactory
    {
        public IAvStatusReporter Create(string avInstallPath)
        {
            return new AvStatusReporter(avInstallPath);
        }
    }
}
