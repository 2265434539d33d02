/*
 * Tracks a package install on a scale of its average duration in milliseconds, so the default
 * automatic rate of 1000 units per second fills it in about real time; stuck detection uses the
 * package's own timeout.
 */
namespace Dalrotia.Spotlight.Bootstrapper.Engine.Monitoring
{
    using Configuration;
    using Helper;

    public class InstallTask : TaskBase
    {
        public InstallTask(IClock clock, ApplicationPackageInfo package) 
            : base(clock, package.PackageId, (long)package.InstallInfo.AverageDuration.TotalMilliseconds, package.InstallInfo.Timeout)
        {
        }
    }
}
