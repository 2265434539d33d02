/*
 * Detection settings for a package that is never considered detected.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public class NeverDetectedInfo : DetectionInfo { }
}
