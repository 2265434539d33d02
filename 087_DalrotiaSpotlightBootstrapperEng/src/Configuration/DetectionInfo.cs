/*
 * Abstract base shared by every detection-settings type, carrying no members.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public abstract class DetectionInfo { }
}
