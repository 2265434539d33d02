// Closes the processes the host's CPU-usage and utils services end (095, 127); declared nowhere in SystemSpeedup
// (PrivacyPal's twin is in 053).
using System;
using System.Diagnostics;
using Dalrotia.Optimizer.Common.Tools;

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    public static class ApplicationCloser
    {
        /// <summary>Asks the process to close its main window; false when it has none or is still running after 5 s.</summary>
        public static bool GracefulClose(Process process)
        {
            try { return process.CloseMainWindow() && process.WaitForExit(5000); }
            catch (Exception) { return false; }
        }

        public static void ForceClose(Process process)
        {
            try { process.Kill(); }
            catch (Exception ex) { Log.Warning(LogModule.General, "Cannot close " + process.ProcessName + ": " + ex.Message); }
        }
    }
}

namespace Dalrotia.SystemSpeedup.Core.Common.Library
{
    /// <summary>The Spotlight companion: while its mode is on (General\SpotlightMode, as the maintenance task reads it) it shows the messages, not the host's popups.</summary>
    public static class Spotlight
    {
        public static bool IsMessagingEnabled() => RegistryHelper.ReadInteger(System.IO.Path.Combine(GlobalDefinitions.RegKey, "General"), "SpotlightMode", 0) != 0;
    }
}
