/*
 * Declares checks and toggles for scheduled tasks identified by task name and task path.
 */
namespace Dalrotia.PrivacyPal.Core.BackendInterfaces
{
    public interface ISchedulerBackend
    {
        bool TaskExists(string taskName, string taskPath);

        bool EnableTask(string taskName, string taskPath, bool isEnabled);

        bool IsTaskEnabled(string taskName, string taskPath, out bool isEnabled);
    }
}
