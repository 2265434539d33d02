/*
 * Builds the engine's BootstrapperCommandParams from a source string, referring to the engine
 * namespace through an alias.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories
{
    using EngineUpdateBridge = Engine.UpdateBridge;

    public interface IBootstrapperCommandParamsFactory
    {
        EngineUpdateBridge.BootstrapperCommandParams Create(string source);
    }
}
