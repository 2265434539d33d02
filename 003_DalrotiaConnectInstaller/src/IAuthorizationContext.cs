/*
 * Contract for checking or requesting elevated rights and for starting an elevated process.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IAuthorizationContext
    {
		bool IsElevated { get; }
		void RequestElevatedRights();
		void StartElevatedProcess(string path, string[] arguments);
    }
}
