/*
 * Adds deploy-state subscription, unsubscription and querying to IScriptingCommandHandler;
 * SubscribeForDeployStateChange returns a bool for its outcome.
 */
namespace Dalrotia.OE.UiCore
{
	public interface IEmbeddedWebBrowserScriptingCommandHandler : IScriptingCommandHandler
	{
		bool SubscribeForDeployStateChange(object callback);
		void UnsubscribeForDeployStateChange();
		string GetDeployState();
	}
}
