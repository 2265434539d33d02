/*
 * Turns engine command parameters into UpdateInfo through the update bridge.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge
{
    using EngineUpdateBridge = Engine.UpdateBridge;

    public interface IUpdateBridge
    {
        UpdateInfo GetUpdateInfo(EngineUpdateBridge.CommandParams commandParams);
    }
}
