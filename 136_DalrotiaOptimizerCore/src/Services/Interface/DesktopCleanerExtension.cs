/*
 * Selects which extension group the desktop cleaner backend reads or writes.
 */
namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public enum DesktopCleanerExtension
    {
        Documents,
        Images
    };
}
