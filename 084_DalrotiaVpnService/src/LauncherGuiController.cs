/*
 * Keeps one VPN quick action and the app status entries in step with the VPN provider's connection
 * state. Initialize creates the action in its disconnected form and registers it with the quick
 * action handler. After that, each StatusChanged event rewrites that same action object and pushes
 * it to the handler again. Stop blanks the vpnStatus entry and deletes quick actions through the
 * repository.
 */
using Dalrotia.Core;
using Dalrotia.Messaging;
using Dalrotia.VPN.Acp;
using Dalrotia.VPN.Core;
using Dalrotia.VpnService.Properties;
using System;

namespace Dalrotia.VpnService
{
    public class LauncherGuiController
    {
        private readonly IVpnProvider _vpnProvider;
        private readonly ResourceHandler _resourceHandler;
        private VpnQuickAction _vpnQuickAction;

        public LauncherGuiController(IVpnProvider vpnProvider, ResourceHandler resourceHandler)
        {            
            _vpnProvider = vpnProvider;
            _resourceHandler = resourceHandler;

            _vpnProvider.StatusChanged += StatusChanged;
        }

        private void StatusChanged(object sender, EventArgs<Status> e)
        {
            // Any failure is logged as a warning and not raised back into the provider's event
            // invocation.
            try
            {
                UpdateQuickActions(e.Value.NewState);
                _resourceHandler.QuickActionHandler.Update(_vpnQuickAction);
            }
            catch (Exception ex)
            {
                Log.Warning(ex);
            }
        }

        public void Initialize()
        {
            var quickActionHandler = _resourceHandler.QuickActionHandler;

            _vpnQuickAction = new VpnQuickAction
            {
                Id = "vpnAction",
                Tag = "vpnQuickActionTag"
            };

            UpdateQuickActions(ConnectionState.Disconnected);
            quickActionHandler.Add(_vpnQuickAction);
        }

        /// <summary>
        /// Clears through the repositories rather than the quick action handler that Initialize and
        /// StatusChanged use.
        /// </summary>
        public void Stop()
        {
            var appStatusRepository = _resourceHandler.AppStatusRepository;
            appStatusRepository.Update("vpnStatus", string.Empty);

            var quickActionRepository = _resourceHandler.QuickActionRepository;
            quickActionRepository.DeleteAll(string.Empty);
        }

        private void UpdateQuickActions(ConnectionState status)
        {
            var appStatusRepository = _resourceHandler.AppStatusRepository;

            // A state other than these four leaves the action and status untouched, but
            // StatusChanged still pushes the action to the handler.
            switch (status)
            {
                case ConnectionState.Connected:
                    SetActionToConnectedState(appStatusRepository, status, ResourcesVpnService.Disconnect);
                    break;

                case ConnectionState.Disconnected:
                    SetActionToDisconnectedState(appStatusRepository, status);
                    break;
                case ConnectionState.Connecting:
                    SetActionToConnectingState(appStatusRepository, status, ResourcesVpnService.Connecting);
                    break;
                case ConnectionState.Disconnecting:
                    SetActionToDisconnectingState(appStatusRepository, status, ResourcesVpnService.Disconnecting);
                    break;
            }
        }

        private void SetActionToConnectedState(AppStatusRepository appStatusRepository, ConnectionState status, string text)
        {
            _vpnQuickAction.Enabled = true;
            _vpnQuickAction.Text = text;
            // The lambda ignores its argument and calls the provider only when the action is
            // invoked.
            _vpnQuickAction.Action = ((_) => _vpnProvider.Disconnect());

            // The key is the state name, for example "Connected", and the value is the connected
            // format string filled with the current region's name.
            appStatusRepository.Update(status.ToString(), string.Format(ResourcesVpnService.StatusConnected, GetRegionName()));
        }

        private void SetActionToDisconnectedState(AppStatusRepository appStatusRepository, ConnectionState status)
        {
            _vpnQuickAction.Enabled = true;
            _vpnQuickAction.Text = ResourcesVpnService.TurnOn;
            // Turning on reconnects to the last selected region, passing true to the provider.
            _vpnQuickAction.Action = ((_) => _vpnProvider.ConnectToLastSelectedRegion(true));

            appStatusRepository.Update(status.ToString(), ResourcesVpnService.StatusDisconnected);
        }

        private void SetActionToConnectingState(AppStatusRepository appStatusRepository, ConnectionState status, string text)
        {
            // While a transition is in progress, the action is disabled and has no handler, so it
            // can't be triggered until a Connected or Disconnected event arrives.
            _vpnQuickAction.Enabled = false;
            _vpnQuickAction.Text = text;
            _vpnQuickAction.Action = null;

            appStatusRepository.Update(status.ToString(), text);
        }

        private void SetActionToDisconnectingState(AppStatusRepository appStatusRepository, ConnectionState status, string text)
        {
            _vpnQuickAction.Enabled = false;
            _vpnQuickAction.Text = text;
            _vpnQuickAction.Action = null;

            appStatusRepository.Update(status.ToString(), text);
        }

        /// <summary>
        /// Called only from the Connected branch. If ConnectedRegion is null, reading Name throws,
        /// and StatusChanged logs that exception.
        /// </summary>
        private string GetRegionName()
        {
            var region = _vpnProvider.ConnectedRegion;
            return region.Name;
        }
    }
}
