/*
 * Contract that loads and saves the desktop cleaner's extensions through matching argument types.
 */
namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDesktopCleanerServiceBase
    {
        DesktopCleanerLoadExtensionsResponse LoadExtensions(DesktopCleanerLoadExtensionsArgs args);

        DefaultResponse SaveExtensions(DesktopCleanerSaveExtensionsArgs args);
    }
}
