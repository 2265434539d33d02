
/*
 * Contract for producing a MixPanelProfileData value through a parameterless Create call.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IMixPanelProfileDataFactory
    {
        MixPanelProfileData Create();
    }
}
