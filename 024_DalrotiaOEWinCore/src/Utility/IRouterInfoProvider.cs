/*
 * Contract with a warm-up step and a call that returns router information as IoTDeviceData.
 */
namespace Dalrotia.OE.WinCore.Utility
{
    public interface IRouterInfoProvider
    {
        void        WarmUp();

        IoTDeviceData RequestRouterInfo();
    }

}
