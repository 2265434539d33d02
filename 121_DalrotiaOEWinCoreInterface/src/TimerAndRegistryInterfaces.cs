// Interfaces of this assembly that the OE parts implement and call (first commit lacks them).
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Dalrotia.OE.WinCore.Interface
{
    /// <summary>A timer that fires once per start.</summary>
    public interface IOneShotTimer : ITimer
    {
    }

    /// <summary>A timer that fires every interval until stopped.</summary>
    public interface IPeriodicTimer : ITimer
    {
    }

    /// <summary>Registry reads and writes; key paths may start with a hive name ("HKEY_USERS\..."), else <see cref="RegistryHive"/> is used.</summary>
    public interface IRegistryAccess
    {
        RegistryHive RegistryHive { get; set; }

        string GetValue(string keyPath, string valueName);

        string GetValue(string keyPath, string valueName, RegistryView registryView);

        void SetValue(string keyPath, string valueName, object value, RegistryView registryView);

        void DeleteValue(string keyPath, string valueName);

        bool KeyExists(string keyPath, RegistryView registryView);

        void CreateKey(string keyPath, RegistryView registryView);

        void CreatePath(string keyPath, RegistryView registryView);

        string[] GetSubKeys(string keyPath, RegistryView registryView);

        IEnumerable<string> GetSubKeyPaths(string keyPath, RegistryView registryView);
    }

    /// <summary>Marks a managed service's status source (application, device, connector, exported through MEF);
    /// the implementers share no member, each is read through its own type.</summary>
    public partial interface IServiceStatusProvider
    {
    }

    public class InstallLocationChangedEventArgs : EventArgs
    {
        public InstallLocationChangedEventArgs(string serviceIdentifier, AppInfo appInfo)
        {
            ServiceIdentifier = serviceIdentifier;
            AppInfo = appInfo;
        }

        public string ServiceIdentifier { get; private set; }

        public AppInfo AppInfo { get; private set; }
    }
}
