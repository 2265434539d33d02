/*
 * Contract for reading free disk space, with a boolean telling whether it was read.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Helper
{
    public interface ISystemDiskHelper
    {
        bool TryGetFreeSpace(out long freeSpace);
    }
}
