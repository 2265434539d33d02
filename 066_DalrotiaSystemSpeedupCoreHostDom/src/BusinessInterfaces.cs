// The business interfaces that Module registers and the host's scanners create, declared nowhere:
// each is the typed business entity of its record.
using Dalrotia.SystemSpeedup.Core.Host.Domain.Data;
using Dalrotia.SystemSpeedup.Infrastructure.Domain.Business;

namespace Dalrotia.SystemSpeedup.Core.Host.Domain.Business
{
    public interface IBoScanResult : IBusinessEntity<ScanResult> { }

    public interface IBoJunkScanResult : IBusinessEntity<JunkScanResult> { }

    public interface IBoRegistryScanResult : IBusinessEntity<RegistryScanResult> { }

    public interface IBoPrivacyScanResult : IBusinessEntity<PrivacyScanResult> { }

    public interface IBoBootOptimizeResult : IBusinessEntity<BootOptimizeResult> { }

    public interface IBoBootTimeHistory : IBusinessEntity<BootTimeHistory> { }
}
