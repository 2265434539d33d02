/*
 * A profile whose services are keyed by name, activated permanently or not, with a write-only
 * Settings source.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IProfile : IProfileBase
    {
        Dictionary<string, IProfileServiceBase> Services { get;  }

        IServiceSettings Settings { set; }

        void Activate(bool permanent);

        bool CanStopService(string ServiceName);

    }
}
