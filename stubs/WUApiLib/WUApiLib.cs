// Replacement for the WUApiLib COM interop assembly: the Windows Update Agent's automatic-updates object, only the
// members the first commit reads. The agent is a Windows host part: off Windows, creating it fails as a missing COM
// class does.
using System;
using System.Runtime.InteropServices;

namespace WUApiLib
{
    public interface IAutomaticUpdatesSettings
    {
        int NotificationLevel { get; }
    }

    public interface IAutomaticUpdatesResults
    {
        object LastSearchSuccessDate { get; }
        object LastInstallationSuccessDate { get; }
    }

    public class AutomaticUpdatesClass
    {
        public AutomaticUpdatesClass()
        {
            // REGDB_E_CLASSNOTREG, as COM answers for a class that is not registered.
            throw new COMException("Windows Update Agent (Microsoft.Update.AutoUpdate) is not available on this host.", unchecked((int)0x80040154));
        }

        public IAutomaticUpdatesSettings Settings { get; private set; }

        public IAutomaticUpdatesResults Results { get; private set; }
    }
}
