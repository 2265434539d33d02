/*
 * Reports elevation, requests elevated rights, and starts a process with elevated rights.
 */
namespace Dalrotia.Connect.Installer.Security {
	public interface IAuthorizationContext
	{
		bool IsElevated { get; }

		void RequestElevatedRights();

		void StartElevatedProcess(string path, string[] arguments);
	}
}
