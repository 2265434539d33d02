/*
 * Builds the antivirus section of the tray context menu from status pushed by an AV status
 * provider. The constructor subscribes to status updates. Each update rewrites the installed,
 * guard-status and password-protection fields, which ContextMenuItems reads on every access, so a
 * rebuilt menu reflects the latest update. Click handlers do one of three things: dispatch an ACP
 * request, open a view through the views requester, or pass a cached shell-execute action to the
 * open-action handler, logging any failure of the last kind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ServiceStack.Text;
using Dalrotia.Acp.Messages;
using Dalrotia.OE.AvConnector.Interface;
using Dalrotia.OE.Systray.Properties;
using Dalrotia.OE.UiCore;
using Dalrotia.OE.WinCore;
using Dalrotia.OE.WinCore.Interface;
using Dalrotia.OE.WinCore.Utility;
using EventArgs = System.EventArgs;
using ILogger = Dalrotia.OE.WinCore.Interface.ILogger;

namespace Dalrotia.OE.Systray
{
    public class AvContextMenuProvider : IContextMenuEntryProvider
    {
        private readonly IOpenActionHandler openActionHandler;
        private readonly WinCore.Lazy<ILogger> logger = new WinCore.Lazy<ILogger>(() => LoggerFacade.GetCurrentClassLogger());
        private readonly IViewsRequester viewsRequester;
        private readonly Acp.IAcpMessageBroker acpMessageBroker;
        private readonly ISystrayIconStatusProvider systrayIconStatusProvider;
        /// <summary>
        /// False until the first status update arrives, so the provider contributes no entries
        /// before then.
        /// </summary>
        private bool avInstalled;
        private bool guardPasswordProtected;
        private AvModuleStatus guardStatus;
        private OpenActionData updateOpenActionData;
        private OpenActionData scanOpenActionData;

        public AvContextMenuProvider(
            IOpenActionHandler openActionHandler,
            IViewsRequester viewsRequester,
            IAvStatusDataProvider avStatusDataProvider,
            Acp.IAcpMessageBroker acpMessageBroker,
            ISystrayIconStatusProvider systrayIconStatusProvider)
        {
            this.openActionHandler = openActionHandler;
            this.viewsRequester = viewsRequester;
            this.acpMessageBroker = acpMessageBroker;
            this.systrayIconStatusProvider = systrayIconStatusProvider;
            guardPasswordProtected = false;
            // The status provider is not stored; this subscription is the only link, so status
            // reaches this class only through AvStatusUpdateReceived.
            avStatusDataProvider.AvStatusUpdateReceived += (sender, args) => HandleAvServiceGetStatusSucces(args.Value);
        }

        internal OpenActionData UpdateOpenActionData
        {
            get
            {
                // Built on first access and cached, so ControlCenterPath is read only once and
                // later changes to it are not picked up.
                updateOpenActionData = updateOpenActionData ?? new OpenActionData
                {
                    Type = OpenActionType.shellexecute.ToString(),
                    ServiceIdentifier = "antivirus",
                    Value = new OpenActionData.ValueData
                    {
                        Arguments = "STARTUPDATE",
                        Path = AvProductInfo.ControlCenterPath
                    }
                };
                return updateOpenActionData;
            }
        }

        internal OpenActionData ScanOpenActionData
        {
            get
            {
                // Built once and cached like UpdateOpenActionData. For a product directory D the
                // action runs D\avscan.exe with the arguments /CFG="D\quicksysscan.avp"
                // /GUIMODE=1; the config path is quoted so a directory containing spaces stays one
                // argument.
                if (scanOpenActionData == null)
                {
                    var avscanExecutablePath = Path.Combine(AvProductInfo.Path, "avscan.exe");
                    var avscanConfigurationPath = Path.Combine(AvProductInfo.Path, "quicksysscan.avp");
                    var avscanArguments = string.Format("/CFG=\"{0}\" /GUIMODE=1", avscanConfigurationPath);

                    scanOpenActionData = new OpenActionData
                    {
                        Type = OpenActionType.shellexecute.ToString(),
                        ServiceIdentifier = "antivirus",
                        Value = new OpenActionData.ValueData
                        {
                            Arguments = avscanArguments,
                            Path = avscanExecutablePath
                        }
                    };
                }
                return scanOpenActionData;
            }
        }

        public IList<ContextMenuEntry> ContextMenuItems
        {
            get
            {
                // A new list is built on every read, so each caller gets a snapshot of the current
                // status fields and may modify it freely.
                var tempContextMenuItems = new List<ContextMenuEntry>();
                if (avInstalled)
                {
                    // The realtime-protection toggle appears when the guard reports a problem or
                    // its settings are not password protected. It is hidden only when they are
                    // password protected and the guard is not in the Problem state.
                    if (guardStatus == AvModuleStatus.Problem || !guardPasswordProtected)
                    {
                        tempContextMenuItems.Add(CreateEnableRealtimeProtectionEntry());
                    }
                    // These three entries appear whenever the antivirus counts as installed,
                    // whatever the guard state.
                    tempContextMenuItems.Add(CreateManageAntivirusEntry());
                    tempContextMenuItems.Add(CreateScanComputerEntry());
                    tempContextMenuItems.Add(CreateUpdateAntivirusEntry());
                }

                return tempContextMenuItems;
            }
        }

        public bool ShowSeparator
        {
            // True even when ContextMenuItems is empty.
            get { return true; }
        }

        private ContextMenuEntry CreateEnableRealtimeProtectionEntry()
        {
            // The check mark is set exactly when the guard is Active; Problem and every other
            // state show it unchecked.
            return new ContextMenuEntry
            {
                Title = Systray.Properties.ResourcesEvreBexSystray.EnableRealtimeProtection,
                Name = "EnableRealtimeProtection",
                App = "antivirus",
                Command = "Realtime Protection",
                ContextMenuCheckState =
                    guardStatus == AvModuleStatus.Active
                        ? ContextMenuEntry.CheckState.Checked
                        : ContextMenuEntry.CheckState.Unchecked,
                EventHandler = OnClickEnableRealtimeProtection
            };
        }

        private ContextMenuEntry CreateManageAntivirusEntry()
        {
            // GetAppFunc is evaluated on each read of App, so the app reported by click tracking
            // follows the DefaultView setting at that moment.
            return new ManageAntivirusContextMenuEntry
            {
                Title = Systray.Properties.ResourcesEvreBexSystray.ManageAntivirus,
                Name = "ManageAntivirus",
                GetAppFunc = () => IsSpotlightDefaultView() ? "spotlight" : "antivirus",
                Command = "Manage",
                EventHandler = OnClickManageAntivirus
            };
        }

        private ContextMenuEntry CreateScanComputerEntry()
        {
            return new ContextMenuEntry
            {
                Title = Systray.Properties.ResourcesEvreBexSystray.ScanComputer,
                Name = "ScanComputer",
                App = "antivirus",
                Command = "Scan",
                EventHandler = OnClickScanComputer
            };
        }

        private ContextMenuEntry CreateUpdateAntivirusEntry()
        {
            return new ContextMenuEntry
            {
                Title = Systray.Properties.ResourcesEvreBexSystray.UpdateAntivirus,
                Name = "UpdateAntivirus",
                App = "antivirus",
                Command = "Update",
                EventHandler = OnClickUpdateAntivirus
            };
        }

        private void HandleAvServiceGetStatusSucces(AvStatusData avStatusData)
        {
            if (avStatusData != null)
            {
                // The raw service value is cast straight to AvModuleStatus; any status other than
                // NotInstalled, including Problem, counts as installed.
                guardStatus = (AvModuleStatus) avStatusData.Services.GuardStatus;
                avInstalled = guardStatus != AvModuleStatus.NotInstalled;
                
                // Without config data the previous password-protection flag is kept, which stays
                // false until some update has carried it.
                if (avStatusData.ConfigData != null)
                {
                    guardPasswordProtected = avStatusData.ConfigData.GuardPasswordProtected;
                }
            }
            else
            {
                // A null update resets only the installed flag; guardStatus and the password flag
                // keep their last values but are not consulted while avInstalled is false.
                avInstalled = false;
            }
        }

        private void OnClickEnableRealtimeProtection(object sender, EventArgs e)
        {
            // Builds a quickactions resource whose attributes hold the fixed action code and sends
            // it as a PUT to the antivirus /quickactions endpoint; no response is handled here.
            var req = new Acp.Messages.JsonApi.Resource<JsonObject>
            {
                Type = "quickactions",
                Attributes = JsonObject.Parse("{\"action\": 2}")
            };
            var message = Request.Create<JsonObject>("PUT", "antivirus", "/quickactions", req);
            acpMessageBroker.DispatchRequest(message);
        }

        private void OnClickManageAntivirus(object sender, EventArgs e)
        {
            // The same DefaultView check drives GetAppFunc, so the view opened and the app
            // reported to tracking agree. A null tray icon identifier is sent as an empty string.
            if (IsSpotlightDefaultView())
            {
                var arguments = new Dictionary<string, string>
                {
                    {"source", "systemTrayIcon-manageAntivirus"},
                    {"systrayIconIdentifier", systrayIconStatusProvider.SystrayIconIdentifier ?? string.Empty}
                };

                viewsRequester.OpenView("spotlight", SessionUtils.GetLoggedOnUserSid(), arguments, "/ManageAntivirus");
            }
            else
            {
                viewsRequester.OpenView("antivirus", SessionUtils.GetLoggedOnUserSid());
            }
        }

        private void OnClickScanComputer(object sender, EventArgs e)
        {
            try
            {
                // Any launch exception is logged and swallowed, so a failed start does not escape
                // the menu click handler.
                openActionHandler.Handle(ScanOpenActionData);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Starting avscan.exe failed!");
            }
        }

        private void OnClickUpdateAntivirus(object sender, EventArgs e)
        {
            try
            {
                openActionHandler.Handle(UpdateOpenActionData);
            }
            catch (Exception ex)
            {
                logger.Value.Error(ex, "Starting control center failed!");
            }
        }

        private bool IsSpotlightDefaultView()
        {
            // The setting is read afresh on every call and compared case-insensitively through
            // ToLowerInvariant.
            return OeSharedSettingsAccessor.Instance.Get("DefaultView").ToLowerInvariant() == "spotlight";
        }

        private class ManageAntivirusContextMenuEntry : ContextMenuEntry
        {
            /// <summary>
            /// Must be set before App is read; the override invokes it directly.
            /// </summary>
            public Func<string> GetAppFunc { get; set; }

            public override string App
            {
                get { return (GetAppFunc()); }
            }
        }
    }
}
