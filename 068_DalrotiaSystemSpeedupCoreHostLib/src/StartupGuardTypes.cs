// Parts of StartupGuard and the Speedup.dll interop that 068's code uses and no file declares.
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.Core.Services.Interface;

namespace Dalrotia.SystemSpeedup.Core.Host.Library
{
    /// <summary>Where the boot optimizer found an entry: a registry root (CleanerItemRoot numbering) or a startup folder.</summary>
    public enum RegRoot
    {
        HkeyCurrentUser = 1,
        HkeyLocalMachine = 2,
        HkeyUsers = 3,
        StartupFolderAll = 176,
        StartupFolderCurrent = 177
    }

    public partial class StartupGuard
    {
        /// <summary>
        /// An entry reported twice is the original plus the copy an earlier optimization left: the
        /// copy is removed through the boot optimizer.
        /// </summary>
        private void RemoveDuplicates(SpeedupInterface.BootOptimizerItem item)
        {
            Log.Info(LogModule.GeneralLog, "Removing duplicate startup entry " + item.Title, false);
            BootOptimizer?.Optimize(item, (int)StartupState.Removed);
        }
    }
}

namespace SpeedupInterface
{
    /// <summary>Coclass interface of the licence object of Speedup.dll.</summary>
    public interface License : ILicense { }

    /// <summary>A telemetry event of Speedup.dll.</summary>
    public interface IMixpanelEvent
    {
        string EventName { get; set; }
        void AddProperty(string name, string value);
        void Send();
    }

    /// <summary>Coclass interface of the telemetry event object of Speedup.dll.</summary>
    public interface MixpanelEvent : IMixpanelEvent { }
}
