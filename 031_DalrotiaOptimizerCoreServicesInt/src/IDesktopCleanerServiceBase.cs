/*
 * Loads and saves the desktop cleaner's extensions. Loading returns a typed response, and saving
 * returns only a DefaultResponse.
 */
using Dalrotia.Optimizer.Core.Infrastructure.InterProcessCommunication;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
	public interface IDesktopCleanerServiceBase
	{
	    DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args);

        DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args);
	}
}
