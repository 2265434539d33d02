/*
 * Exposes power scheme operations to the host. The active scheme and the scheme list come as
 * strings from a native wrapper, while overlay schemes go through PowerApi calls. The overlay
 * getter and setter first require a system battery and return false without one. Exceptions in
 * these two methods are logged and turned into false; the getter then reports Guid.Empty in braced
 * upper-case form.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using System;
using Dalrotia.Optimizer.Common.Native;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.Optimizer.Common.Tools;
using System.Runtime.InteropServices;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public class PowerSchemeManagerBackend : IPowerSchemeManagerBackend
    {
        public string GetActiveScheme()
        {
            return ApiPowerScheme.PowerSchemeV1GetActive();
        }

        public string GetSchemeList()
        {
            return ApiPowerScheme.PowerSchemeV1GetAll();
        }

        public void SetActiveScheme(string scheme)
        {
            ApiPowerScheme.PowerSchemeV1SetActive(scheme);
        }

        /// <summary>
        /// The flags are read only if GetSystemPowerStatus succeeds, so a failed call also counts
        /// as having no battery.
        /// </summary>
        private bool HasBattery()
        {
            PowerApi.SystemPowerStatus status = new PowerApi.SystemPowerStatus();

            return PowerApi.GetSystemPowerStatus(out status) && // API call is OK
                status.flgBattery != 128 &&  // No system battery Flag
                status.flgBattery != 255;  // Unknown Status Flag
        }

        public bool GetActiveOverlayScheme(out string scheme)
        {
            try
            {
                if(!HasBattery())
                {
                    Log.Verbose(LogModule.General, $"No battery, no overlays to return");
                    // Format "B" gives the braced form, for example
                    // {00000000-0000-0000-0000-000000000000}. It is upper-cased to match the form
                    // returned on success.
                    scheme = Guid.Empty.ToString("B").ToUpper().Trim();
                    return false;
                }

                Guid id = new Guid();
                PowerApi.PowerGetActualOverlayScheme(ref id);
                scheme = id.ToString("B").ToUpper().Trim();

                return true;
            }
            catch (Exception ec)
            {
                Log.Warning(LogModule.PowerSaver, $"Cannot get active overlay scheme: {ec.Message}");
                scheme = Guid.Empty.ToString("B").ToUpper().Trim();
                return false;
            }
        }

        public bool SetActiveOverlayScheme(string scheme)
        {
            try
            {
                if (!HasBattery())
                {
                    Log.Verbose(LogModule.General, $"No battery, no overlays to activate");
                    return false;
                }

                Guid guid = new Guid(scheme);
                // The native call signals success with 0. A malformed or null scheme string makes
                // the Guid constructor throw, which the catch reports as false.
                return PowerApi.PowerSetActiveOverlayScheme(ref guid) == 0;
            }
            catch (Exception ec)
            {
                Log.Warning(LogModule.PowerSaver, $"Cannot set active overlay scheme to {scheme}: {ec.Message}");
                return false;
            }
        }
    }
}
