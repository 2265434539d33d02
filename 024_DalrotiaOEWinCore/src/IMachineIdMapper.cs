/*
 * Declares a single operation, UpgradeDeviceId, which takes no arguments and returns nothing.
 */
namespace Dalrotia.OE.WinCore
{
    public interface IMachineIdMapper
    {
        void UpgradeDeviceId();
    }
}
