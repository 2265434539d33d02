// Service-profile classes that the WinServices code creates and no file declares, written from their callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceProcess;
using Dalrotia.SystemSpeedup.Core.Common.Library;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    internal interface IWinServiceSetter
    {
        IWinService ParentService { set; }
    }

    /// <summary>A service state as a profile or a restore file holds it.</summary>
    class ProfileServiceBase : ServiceBase, IProfileServiceBase
    {
        public virtual bool CanStop() => true;

        /// <summary>Reads back ServiceBase.ToRestoreString: "name;startType;status".</summary>
        public static ProfileServiceBase FromRestoreString(string line)
        {
            var parts = line.Split(';');
            return new ProfileServiceBase
            {
                Name = parts[0],
                StartType = (ServiceStartupType)Enum.Parse(typeof(ServiceStartupType), parts[1]),
                Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), parts[2])
            };
        }
    }

    /// <summary>A service that a boost profile turns off: stopped, and set to manual start when applied permanently.</summary>
    class ProfileService : ProfileServiceBase, IProfileService
    {
        public IProfile Profile { private get; set; }

        public new ServiceControllerStatus Status { get => base.Status; set => base.Status = value; }

        public new ServiceStartupType StartType { get => base.StartType; set => base.StartType = value; }

        public override bool CanStop() => Profile == null || Profile.CanStopService(Name);

        public static ProfileService FromDefinition(string name, IProfile profile) =>
            new ProfileService { Name = name, Profile = profile, Status = ServiceControllerStatus.Stopped, StartType = ServiceStartupType.Manual };
    }

    /// <summary>An installed Windows service, read through ServiceController and the service configurator.</summary>
    class WinService : ServiceBase, IWinService, IWinServiceSetter
    {
        private readonly ServiceController _controller;
        private readonly IServiceConfigurator _config;
        private ServiceInfo _info;

        public WinService(ServiceController controller, IServiceConfigurator config)
        {
            _controller = controller;
            _config = config;
            Name = controller.ServiceName;
            Update();
        }

        public string Description => _info.description;
        public string DisplayName => _info.displayName ?? _controller.DisplayName;
        public string ImagePath => _info.binaryPathName;
        public string Vendor => string.Empty;
        public IWinService ParentService { get; set; }
        public Dictionary<string, IWinService> Dependencies { get; } = new Dictionary<string, IWinService>(StringComparer.InvariantCultureIgnoreCase);

        public event PropertyChangedEventHandler PropertyChanged;

        public void Update()
        {
            _controller.Refresh();
            _info = _config.GetServiceInfo(Name);
            Status = _controller.Status;
            StartType = _info.startType;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        /// <summary>
        /// Brings the service to the state the profile's entry for it names: services that depend on
        /// it are stopped first; a permanent apply also writes the start type.
        /// </summary>
        public void Apply(Dictionary<string, IProfileServiceBase> lst, bool permanent)
        {
            if (!lst.TryGetValue(Name, out var target) || !target.CanStop())
                return;
            if (target.Status == ServiceControllerStatus.Stopped && _controller.Status != ServiceControllerStatus.Stopped)
            {
                foreach (var dependent in Dependencies.Values.OfType<WinService>())
                    dependent.Apply(new Dictionary<string, IProfileServiceBase> { [dependent.Name] = target }, false);
                if (_controller.CanStop)
                {
                    _controller.Stop();
                    _controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                }
            }
            else if (target.Status == ServiceControllerStatus.Running && _controller.Status == ServiceControllerStatus.Stopped)
            {
                _controller.Start();
            }
            if (permanent && target.StartType != StartType)
                _config.ChangeServiceStartType(Name, target.StartType);
            Update();
        }
    }
}
