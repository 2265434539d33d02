/*
 * Contract with three actions: open the dashboard, register and upgrade.
 */
namespace Dalrotia.VPN.Core.Win
{
    public interface IDashboardAccessor
    {
        void OpenDashboard();
        void Register();
        void Upgrade();
    }
}
