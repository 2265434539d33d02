/*
 * Adapts FileLockHandle to the IFileLockHandle interface. The private constructor leaves the
 * static SetReadAccess as the only way to create one, and Dispose forwards to the wrapped handle.
 */
using Dalrotia.Spotlight.Bootstrapper.Engine.CertificateTools;

namespace Dalrotia.Spotlight.Bootstrapper.Engine.Execution.Installation
{
    internal sealed class FileLockHandleWrapper : IFileLockHandle
    {
        private readonly FileLockHandle _fileLockHandle;

        public static IFileLockHandle SetReadAccess(string fileName)
        {
            return new FileLockHandleWrapper(FileLockHandle.SetReadAccess(fileName));
        }

        private FileLockHandleWrapper(FileLockHandle fileLockHandle)
        {
            _fileLockHandle = fileLockHandle;
        }

        public void Dispose()
        {
            _fileLockHandle.Dispose();
        }
    }
}
