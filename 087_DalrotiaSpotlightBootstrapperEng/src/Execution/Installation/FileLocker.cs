/*
 * Container-exported IFileLocker that hands out read-access lock handles by delegating to
 * FileLockHandleWrapper.
 */
using DryIocAttributes;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    [ExportEx(typeof(IFileLocker))]
    public class FileLocker : IFileLocker
    {
        public IFileLockHandle SetReadAccess(string fileName)
        {
            return FileLockHandleWrapper.SetReadAccess(fileName);
        }
    }
}
