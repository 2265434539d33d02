/*
 * Builds the antivirus part of the tray context menu from status it receives over the communicator
 * connection. The constructor hooks the message and connect events, and asks for the AV status at
 * once if a connection already exists. Status replies set the install, guard and password fields,
 * and ContextMenuItems reads those fields each time the menu is built. Service-model messages
 * supply the open actions that the manage entry tries in order. The click handlers send a
 * realtime-protection toggle request, run an open action, or start the control center with an
 * update argument.
 */
using System;
using System.Collections.Generic;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Communicator.Interface;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Interface.Utility;
using Dalrotia.OE.WinCore.Utility;
using System.Linq;
using Dalrotia.OE.MiniGui;

namespace Dalrotia.OE.Systray
{
    public class AvContextMenuProvider : IContextMenuEntryProvider
    {
        private readonly ICommunicatorClientProxy communicatorClientProxy;
        private readonly IProcessStarter processStarter;
        private readonly IAdminMessenger adminMessenger;
        private readonly IOpenActionHandler openActionHandler;
        /// <summary>
        /// False until a status reply reports a guard status other than Missing; while it is false
        /// the menu gets no entries at all.
        /// </summary>
        private bool avInstalled;
        /// <summary>
        /// Keeps its last value when a status reply carries no config data.
        /// </summary>
        private bool guardPasswordProtected;
        /// <summary>
        /// Last guard status reported by the service. The toggle entry's initial checkmark comes
        /// from this field, and only a status reply changes it; a click does not.
        /// </summary>
        private AvModuleStatus guardStatus;

        private readonly Dalrotia.OE.WinCore.Lazy<ILogger> logger = new Dalrotia.OE.WinCore.Lazy<ILogger>(LoggerFacade.GetCurrentClassLogger);

        /// <summary>
        /// Null until a service-model message with at least one antivirus open action arrives.
        /// </summary>
        private List<OpenActionData> openActions;

        public AvContextMenuProvider(ICommunicatorClientProxy communicatorClientProxy, IProcessStarter processStarter,
            IAdminMessenger adminMessenger, IOpenActionHandler openActionHandler)
        {
            this.communicatorClientProxy = communicatorClientProxy;
            this.processStarter = processStarter;
            this.adminMessenger = adminMessenger;
            this.openActionHandler = openActionHandler;
            guardPasswordProtected = false;

            // The handlers are attached before the connection check, so a connection made later
            // still triggers a status request through OnConnectedToCommunicator.
            communicatorClientProxy.MessageReceived += OnHandleMessage;
            communicatorClientProxy.ConnectedToCommunicator += OnConnectedToCommunicator;

            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                RequestAvStatus();
            }
        }

        /// <summary>
        /// Built anew from the current fields on each read. Example: guard Active and not password
        /// protected gives three entries, with the realtime one checked; password protection drops
        /// that entry; not installed gives an empty list.
        /// </summary>
        public IList<ContextMenuEntry> ContextMenuItems
        {
            get
            {
                var result = new List<ContextMenuEntry>();

                if (avInstalled)
                {
                    if (!guardPasswordProtected)
                    {
                        result.Add(CreateEnableRealtimeProtectionEntry());
                    }

                    result.Add(CreateManageAntivirusEntry());
                    result.Add(CreateUpdateAntivirusEntry());
                }

                return result;
            }
        }

        public bool ShowSeparator => true;

        private ContextMenuEntry CreateEnableRealtimeProtectionEntry()
        {
            // Checked only for Active; any other status, such as Deactivated, shows unchecked.
            var enableRealtimeProtectionEntry = new ContextMenuEntry
            {
                Title = ResourcesEvreBexSystray.EnableRealtimeProtection,
                Name = "EnableRealtimeProtection",
                ContextMenuCheckState = guardStatus == AvModuleStatus.Active
                    ? ContextMenuEntry.CheckState.Checked
                    : ContextMenuEntry.CheckState.Unchecked,
                EventHandler = OnClickEnableRealtimeProtection
            };
            return enableRealtimeProtectionEntry;
        }

        private ContextMenuEntry CreateManageAntivirusEntry()
        {
            var manageAntivirusEntry = new ContextMenuEntry
            {
                Title = ResourcesEvreBexSystray.ManageAntivirus,
                Name = "ManageAntivirus",
                EventHandler = OnClickManageAntivirus
            };
            return manageAntivirusEntry;
        }

        private ContextMenuEntry CreateUpdateAntivirusEntry()
        {
            var updateAntivirusEntry = new ContextMenuEntry
            {
                Title = ResourcesEvreBexSystray.UpdateAntivirus,
                Name = "UpdateAntivirus",
                EventHandler = OnClickUpdateAntivirus
            };
            return updateAntivirusEntry;
        }

        public void OnHandleMessage(object sender, MessageReceivedEventArgs<Message> eventArgs)
        {
            if (eventArgs.Message.Command == "AV.SERVICE.GETSTATUS.SUCCESS")
            {
                var message = eventArgs.Message as Message<AvStatusData>;
                // A status reply whose runtime type isn't Message<AvStatusData> is logged and
                // leaves all state unchanged.
                if (message == null)
                {
                    logger.Value.Warn("AvServicesStatusData has wrong format");
                    return;
                }

                if (message.Parameters != null)
                {
                    guardStatus = (AvModuleStatus)message.Parameters.Services.GuardStatus;
                    // Missing hides every entry; any other status, Deactivated included, counts as
                    // installed.
                    avInstalled = (guardStatus != AvModuleStatus.Missing);

                    if (message.Parameters.ConfigData != null)
                    {
                        guardPasswordProtected = message.Parameters.ConfigData.GuardPasswordProtected;
                    }
                }
                else
                {
                    // A reply without parameters hides the AV entries but leaves guardStatus and
                    // the password flag as they were.
                    avInstalled = false;
                }
            }
            else if (eventArgs.Message.Command.Equals("SVC.GET_SERVICEMODEL_LIST.SUCCESS"))
            {
                // The full list arrives as a dictionary keyed by service identifier, and a change
                // arrives as a plain list; both overloads narrow it to the "antivirus" model.
                var serviceModels = Message.GetParameter<ServiceModelDictionary>(eventArgs.Message);
                ExtractOpenActions(serviceModels);
            }
            else if (eventArgs.Message.Command.Equals("SVC.MODEL_CHANGED"))
            {
                var serviceModels = Message.GetParameter<List<ServiceModel>>(eventArgs.Message);
                ExtractOpenActions(serviceModels);
            }
        }

        private void ExtractOpenActions(IEnumerable<ServiceModel> serviceModels)
        {
            if (serviceModels != null)
            {
                // FirstOrDefault gives null when no model has the "antivirus" identifier, and the
                // single-model overload ignores null.
                var serviceModel = serviceModels.FirstOrDefault(s =>
                    s.ServiceIdentifier == "antivirus");
                ExtractOpenActions(serviceModel);
            }
        }

        private void ExtractOpenActions(IEnumerable<KeyValuePair<string, ServiceModel>> serviceModels)
        {
            if (serviceModels != null)
            {
                // With no "antivirus" key, FirstOrDefault yields a default pair whose Value is
                // null, so nothing changes.
                var serviceModel = serviceModels.FirstOrDefault(s =>
                    s.Key == "antivirus").Value;
                ExtractOpenActions(serviceModel);
            }
        }

        private void ExtractOpenActions(ServiceModel serviceModel)
        {
            // A missing model or an empty action list keeps the previously stored actions rather
            // than clearing them.
            if (serviceModel != null && serviceModel.OpenActions.Any())
            {
                openActions = serviceModel.OpenActions;
            }
        }

        private void OnConnectedToCommunicator(object sender, EventArgs e)
        {
            RequestAvStatus();
        }

        private void OnClickEnableRealtimeProtection(object sender, EventArgs e)
        {
            // Requests the opposite state: Active becomes Deactivated, and any other status
            // becomes Active.
            AvModuleStatus realtimeProtectionStatus = guardStatus == AvModuleStatus.Active
                ? AvModuleStatus.Deactivated
                : AvModuleStatus.Active;

            var statusData = new AvServicesStatusData { GuardStatus = (int)realtimeProtectionStatus };

            var message = new Message<AvServicesStatusData>(new Message.MessageCommand("AV.SERVICE.SETSTATUS"), statusData);

            // Major version 6 and above sends the message as a serialized string through the admin
            // messenger; older systems dispatch the message object directly over the communicator,
            // and the request is dropped if there is no connection.
            if (IsWindowsVistaOrHigher())
            {
                Catch.All(() =>
                {
                    adminMessenger.ExecuteRequest(MessageSerializer.SerializeMessage(message));
                });
            }
            else
            {
                if (!communicatorClientProxy.IsConnectedToCommunicator)
                {
                    return;
                }

                communicatorClientProxy.DispatchMessage(message);
            }
        }

        private bool IsWindowsVistaOrHigher()
        {
            return Environment.OSVersion.Version.Major >= 6;
        }

        private void OnClickManageAntivirus(object sender, EventArgs e)
        {
            if (openActions == null || !openActions.Any())
            {
                return;
            }

            // Tries the actions in list order and stops at the first Handle call that returns.
            // Each action that throws is logged and the next one is tried; if every action throws,
            // nothing else happens.
            foreach (var openActionData in openActions)
            {
                try
                {
                    openActionHandler.Handle(openActionData, "antivirus");
                    return;
                }
                catch (Exception ex)
                {
                    logger.Value.Warn("Handling open action failed: {0}", ex);
                }
            }
        }

        private void OnClickUpdateAntivirus(object sender, EventArgs e)
        {
            processStarter.Start(AvProductInfo.ControlCenterPath, "STARTUPDATE");
        }

        private void RequestAvStatus()
        {
            if (communicatorClientProxy.IsConnectedToCommunicator)
            {
                // Subscribes before dispatching the GET, so a subscription exists for the success
                // reply. Calls made while disconnected do nothing.
                communicatorClientProxy.SubscribeForMessage("AV.SERVICE.GETSTATUS.SUCCESS");

                var message = new Message(new Message.MessageCommand("AV.SERVICE.GETSTATUS.GET"));
                communicatorClientProxy.DispatchMessage(message);
            }
        }
    }
}
