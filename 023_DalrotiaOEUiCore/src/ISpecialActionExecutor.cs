/*
 * Starts a special action asynchronously, given a service id, a user SID and an action id.
 */
namespace Dalrotia.OE.UiCore
{
	public interface ISpecialActionExecutor
	{
		void StartSpecialActionAsync(string serviceId, string userSid, string actionId);
	}
}
