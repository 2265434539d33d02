/*
 * Settings common to every package kind: id, detection rules for install and update, the action to
 * take when already installed, repair type, and whether the package is optional.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Configuration
{
    public abstract class PackageInfo
    {
        public string PackageId { get; set; }
        public DetectionInfo DetectionInfo { get; set; }
        public DetectionInfo UpdateDetectionInfo { get; set; }
        public DeployAction WhenInstalled { get; set; }
        public RepairType RepairType { get; set; }
        public bool Optional { get; set; }
    }
}
