/*
 * A live Windows service with descriptive text, a parent and name-keyed dependencies, raising
 * property-change notifications; Apply takes a map of the same type IProfile.Services returns,
 * plus a permanent flag.
 */
using System.Collections.Generic;
using System.ServiceProcess;
using System.ComponentModel;

namespace Dalrotia.Optimizer.Core.Host.Library.WinServices
{
    public interface IWinService: IServiceBase, INotifyPropertyChanged
    {
        string Description { get; }

        string DisplayName { get; }

        string ImagePath { get; }

        string Vendor { get; }

        void Update();

        IWinService ParentService { get; }

        Dictionary<string, IWinService> Dependencies { get; }

        void Apply(Dictionary<string, IProfileServiceBase> lst, bool permanent);
    }
}
