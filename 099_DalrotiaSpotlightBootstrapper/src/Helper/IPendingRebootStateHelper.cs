/*
 * Contract for reading and setting whether a bootstrapper reboot is pending.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Helper {
    public interface IPendingRebootStateHelper {
        bool IsRebootPending { get; set; }
    }
}
