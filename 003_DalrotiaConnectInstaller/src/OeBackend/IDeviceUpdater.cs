/*
 * Updates the current device asynchronously, returning a Task.
 */
using System.Threading.Tasks;

namespace Dalrotia.Connect.Installer.OeBackend {
	public interface IDeviceUpdater {
		Task UpdateCurrentDeviceAsync();
	}
}
