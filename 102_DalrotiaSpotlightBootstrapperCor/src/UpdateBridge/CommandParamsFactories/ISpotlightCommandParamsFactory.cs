/*
 * Builds the engine's SpotlightCommandParams from a source string, referring to the engine
 * namespace through an alias.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Core.UpdateBridge.CommandParamsFactories
{
    using EngineUpdateBridge = Engine.UpdateBridge;

    public interface ISpotlightCommandParamsFactory
    {
        EngineUpdateBridge.SpotlightCommandParams Create(string source);
    }
}
