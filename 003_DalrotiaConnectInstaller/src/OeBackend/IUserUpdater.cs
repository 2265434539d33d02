/*
 * Updates the current user asynchronously, returning a Task.
 */
using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.OeBackend {
	public interface IUserUpdater {
		Task UpdateCurrentUserAsync();
	}
}
