// The Host.Library.WinServices contracts that the SystemSpeedup service-profile classes implement and no
// SystemSpeedup file declares (the Optimizer's 026 has them under its own namespace): same members.
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;

namespace Dalrotia.SystemSpeedup.Core.Host.Library.WinServices
{
    public enum ServiceStartupType : uint
    {
        /// <summary>
        /// Automatic has the same value as Auto, so Enum.ToString on a value of 2 may give either
        /// name and code that compares names can mismatch; compare the numeric values. The enum is
        /// backed by uint so that Error can hold 0xFFFFFFFF, and the plain start types 0 to 4 never
        /// collide with the larger values listed here.
        /// </summary>
        Boot = 0, System = 1, Auto = 2, Manual = 3, Disabled = 4, Delayed = 0xC8, Dependand = 0x12C,
        // used by the service profiler (079)
        Automatic = Auto, AutomaticTriggered = 0x190, ManualTriggered = 0x191,
        // used by the Optimizer's service profiler (042): a startup type that could not be read
        Error = 0xFFFFFFFF
    }

    /// <summary>
    /// A mutable struct of public fields. GetServiceInfo returns it by value, so changing a
    /// returned copy changes nothing else. Dependencies is a single string, not a list, and
    /// startType uses the same enum that ChangeServiceStartType accepts.
    /// </summary>
    public struct ServiceInfo
    {
        public int serviceType;
        public ServiceStartupType startType;
        public int errorControl;
        public string binaryPathName;
        public string loadOrderGroup;
        public int tagID;
        public string dependencies;
        public string startName;
        public string displayName;
        public string description;
    }

    /// <summary>
    /// The delegate type of IProfileBase.ActivationProgress. A handler receives the profile as
    /// sender, a percentage, a start flag and the service that the notification concerns.
    /// </summary>
    public delegate void ActivationProgressHandler(IProfileBase sender, int percentage, bool start, IServiceBase service);

    public interface IServiceBase
    {
        string Name { get; }
        ServiceControllerStatus Status { get; }
        ServiceStartupType StartType { get; }
        /// <summary>
        /// Activate, Apply and GetDifference take the same permanent flag that is passed here, so a
        /// comparison can depend on whether the change being checked is the permanent one.
        /// </summary>
        bool IsDifferent(IServiceBase s, bool permanent);
        string ToRestoreString();
    }

    /// <summary>
    /// Pairs a service's current state, inherited as Status and StartType, with its earlier state
    /// in OldStatus and OldStartType. GetOldState returns that earlier state as a plain
    /// IServiceBase.
    /// </summary>
    public interface IServiceDiff : IServiceBase
    {
        ServiceControllerStatus OldStatus { get; }
        ServiceStartupType OldStartType { get; }
        IServiceBase GetOldState();
    }

    public interface IProfileServiceBase : IServiceBase
    {
        bool CanStop();
    }

    public interface IProfileService : IProfileServiceBase
    {
        /// <summary>
        /// This property has a setter only, so a service cannot hand its profile back through this
        /// contract.
        /// </summary>
        IProfile Profile { set; }
    }

    public interface IProfileBase
    {
        string Name { get; }
        event ActivationProgressHandler ActivationProgress;
    }

    public interface IProfile : IProfileBase
    {
        /// <summary>
        /// This dictionary is the same type that IWinService.Apply accepts as its list.
        /// </summary>
        Dictionary<string, IProfileServiceBase> Services { get; }
        IServiceSettings Settings { set; }
        void Activate(bool permanent);
        /// <summary>
        /// IServiceSettings.CanStopService also takes a profile name, while this method takes only
        /// the service name.
        /// </summary>
        bool CanStopService(string ServiceName);
    }

    public interface IActiveProfile : IProfileBase
    {
        bool IsPermanent { get; }
        void Deactivate();
        IServiceBase GetPreviousServiceState(string serviceName);
    }

    public interface IProfileManager
    {
        Dictionary<string, IProfile> LoadProfiles(IServiceSettingsManager settings, string UILanguage);
        Dictionary<string, IWinService> GetWindowsServices();
        /// <summary>
        /// The snapshot has the same dictionary type that GetDifference accepts as pre. The order
        /// is: take a snapshot, change services, then pass the snapshot to GetDifference to get
        /// per-service diffs.
        /// </summary>
        Dictionary<string, IServiceBase> GetWindowsServicesSnapshot();
        Dictionary<string, IServiceDiff> GetDifference(Dictionary<string, IServiceBase> pre, bool permanent);
        IActiveProfile CurrentProfile { get; }
    }

    public interface IServiceSettings
    {
        bool CanStopService(string profileName, string ServiceName);
    }

    public interface IServiceSettingsManager : IServiceSettings
    {
        /// <summary>
        /// The setter is the only accessor, so the values can be supplied but not read back through
        /// this contract.
        /// </summary>
        Dictionary<string, string> ServiceRegValues { set; }
    }

    public interface IServiceConfigurator
    {
        ServiceInfo GetServiceInfo(string ServiceName);
        void ChangeServiceStartType(string serviceName, ServiceStartupType startType);
    }

    /// <summary>
    /// Also inherits INotifyPropertyChanged, so implementations raise PropertyChanged.
    /// </summary>
    public interface IWinService : IServiceBase, INotifyPropertyChanged
    {
        string Description { get; }
        string DisplayName { get; }
        string ImagePath { get; }
        string Vendor { get; }
        void Update();
        IWinService ParentService { get; }
        Dictionary<string, IWinService> Dependencies { get; }
        /// <summary>
        /// Accepts the Services dictionary of a profile together with the same permanent flag that
        /// IProfile.Activate takes.
        /// </summary>
        void Apply(Dictionary<string, IProfileServiceBase> lst, bool permanent);
    }
}
