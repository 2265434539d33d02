/*
 * Declares TrayConnectionService as a subclass of HostConnectionService that adds no members, so
 * all of its behaviour comes from that base class.
 */
using Dalrotia.SystemSpeedup.Core.Common;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.SystemSpeedup.Core.Host.Interfaces;
using Dalrotia.SystemSpeedup.Core.Host.Properties;
using Dalrotia.SystemSpeedup.Core.UserMode.Interfaces;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Common.Exceptions;
using Dalrotia.SystemSpeedup.Infrastructure.Communication.Pipes.Common.Exceptions;
using Dalrotia.SystemSpeedup.Infrastructure.Exception;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class TrayConnectionService : HostConnectionService
    {
    }
}
