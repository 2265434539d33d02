/*
 * Handles script commands: Initalize takes a launcher window, Execute runs command strings, and
 * others send Mixpanel events and report the IE engine version.
 */
namespace Dalrotia.OE.UiCore
{
	public interface IScriptingCommandHandler
	{
		void Initalize(ILauncherWindow window);
		void Execute(string command);
		bool SendMixpanelEvent(string eventName, string propertyJson);
		int GetVersionOfIeRenderingEngine();
	}
}
