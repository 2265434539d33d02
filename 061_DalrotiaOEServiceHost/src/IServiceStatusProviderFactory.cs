/*
 * Creates a status provider for one service identifier from its install checks.
 */
using System.Collections.Generic;
using Dalrotia.OE.WinCore.Interface;

namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceStatusProviderFactory
    {
        IServiceStatusProvider Create(string serviceIdentifier, IEnumerable<InstallCheck> installChecks);
    }
}
