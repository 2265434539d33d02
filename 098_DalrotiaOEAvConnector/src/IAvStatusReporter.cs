// The contracts of AvStatusReporter and its factory, from their members and callers (first commit lacks them).
using System;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.WinCore;

namespace Dalrotia.OE.AvConnector
{
    public interface IAvStatusReporter : IDisposable
    {
        ServiceStatus<AvStatusData> GetStatus();

        void SetStatus(AvServicesStatusData data);

        ushort GetProductId();
    }

    public interface IAvStatusReporterFactory
    {
        IAvStatusReporter Create(string avInstallPath);
    }
}
