/*
 * Contract for applying a power-mode profile, optionally permanently and with a UI language, and
 * for restoring service states.
 */
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Services
{
    public interface IPowerModeServiceChanger
    {
        void RestoreServiceStates(bool fullRestore = false);
        void ApplyProfile(PowerMode mode, bool permanent, string UILanguage);
    }
}
