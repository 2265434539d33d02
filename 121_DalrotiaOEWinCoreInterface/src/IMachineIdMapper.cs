/*
 * Declares a contract with one operation that upgrades the device id.
 */
namespace Dalrotia.OE.WinCore.Interface
{
    public interface IMachineIdMapper
    {
        void UpgradeDeviceId();
    }
}
