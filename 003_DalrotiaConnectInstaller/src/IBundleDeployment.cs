/*
 * Minimal contract for a bundle deployment that can be started and stopped.
 */
namespace Dalrotia.Connect.Installer
{
    public interface IBundleDeployment
    {
        void Start();
        void Stop();
    }
}
