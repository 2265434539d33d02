/*
 * Groups desktop files into four categories: documents, images, video and audio.
 */
namespace Dalrotia.SystemSpeedup.DesktopCleaner
{
    /// <summary>
    /// DesktopCleanerFileTypeCategory
    /// </summary>
    public enum DesktopCleanerFileTypeCategory
    {
        Documents,
        Images,
        Video,
        Audio
    }
}
