/*
 * Queues service install tasks and reports whether any task is waiting.
 */
namespace Dalrotia.OE.ServiceHost
{
    public interface IServiceInstallQueue
    {
        void EnqueueServiceInstall(ServiceInstallTask serviceInstallTask);

        bool HasTask();
    }
}
