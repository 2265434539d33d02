/*
 * Reads and replaces the list of file extensions stored for one desktop cleaner extension group.
 */
using System.Collections.Generic;

namespace Dalrotia.Optimizer.Core.Services.Interface
{
    public interface IDesktopCleanerBackend
    {
        List<string>                GetExtensions( DesktopCleanerExtension extension );
        void                        SetExtensions( DesktopCleanerExtension extension, List<string> items );
    }
}
