/*
 * Gets and replaces the extension list for each desktop cleaner category, documents or images.
 */
using System.Collections.Generic;

namespace Dalrotia.SystemSpeedup.Core.Services.Interface
{
    public interface IDesktopCleanerBackend
    {
        List<string> GetExtensions(DesktopCleanerExtension extension);
        void SetExtensions(DesktopCleanerExtension extension, List<string> items);
    }
}
