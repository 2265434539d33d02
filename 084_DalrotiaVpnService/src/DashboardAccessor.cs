/*
 * Sends a fixed command string over a communication channel for each user request: register, get
 * an upgrade link, or open the dashboard. A null channel makes every call a silent no-op because
 * of the null-conditional send.
 */
using Dalrotia.VPN.Core;

namespace Dalrotia.VpnService
{
    public class DashboardAccessor
    {
        private readonly ICommunicationChannel _communicationChannel;

        public DashboardAccessor(ICommunicationChannel communicationChannel)
        {
            _communicationChannel = communicationChannel;
        }

        public void Register()
        {
            _communicationChannel?.SendMessage("register");
        }

        public void Upgrade()
        {
            _communicationChannel?.SendMessage("getUpgradeLink");
        }

        public void OpenDashboard()
        {
            _communicationChannel?.SendMessage("openDashboard");
        }
    }
}
