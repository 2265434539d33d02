/*
 * Lists the file categories the desktop cleaner can sort files into.
 */
namespace Dalrotia.Optimizer.DesktopCleaner {
    public enum DesktopCleanerFileTypeCategory {
        Documents,
        Images,
        Video,
        Audio
    }
}
