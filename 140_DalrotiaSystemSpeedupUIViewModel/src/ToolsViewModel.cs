/*
 * Drives the tools area: it builds seven category buttons, selects the first at start-up, and
 * provides the launcher that other tool pages reach through the container name "ToolsViewModel".
 * Each category command stores the container object for its name in the SelectedTool indexer slot.
 * ShowTool, and ExecuteExternalTool unless told to skip the check, gate on FeatureEnabled and send
 * a screen event. ShowTool then switches the main window's content view, while ExecuteExternalTool
 * starts the tools executable. FeatureEnabled is re-announced when the view is shown and when a
 * license refresh message arrives.
 */
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.Infrastructure.Common;
using System.Collections.ObjectModel;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System.Linq;
using System.Diagnostics;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    /// <summary>
    /// Tools collections and values; which can be safely accessed using indexed properties.
    /// </summary>
    class ToolsViewModel : ViewModel, IViewModelEvents
    {
        private enum _collection
        {
            ToolsSelectionInfos
        }

        /// <summary>
        /// Keys of the selection slots. SelectedTool receives the object resolved by the clicked
        /// category.
        /// </summary>
        private enum _selection
        {
            SelectedTool,
            SelectedToolsInfo
        }

        #region Binding properties

        [Dependency]
        public ILicenseService LicenseService { get; set; }

        [Dependency]
        public IMixpanelService MixpanelService { get; set; }

        public dynamic Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public bool FeatureEnabled
        {
            get
            {
                // Queried on every read and never cached. Only LicenseFeatureAvailable.Enabled
                // counts, so any other availability value gives false.
                return
                    LicenseService.GetFeature(new LicenseFeatureArgs
                    {
                        Feature = LicenseFeature.ToolsAccess
                    }).Available == LicenseFeatureAvailable.Enabled;
            }
        }

        #endregion

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // The list is built before the change handler below is attached, so the initial File
            // selection made inside it happens before OnIndexedPropertyChanged is subscribed.
            CreateToolsSelectionInfos();

            // ParameterOverride hands this instance to the resolved provider as its constructor
            // argument named "provider".
            IIndexedPropertyChangeProvider provider = Container.Resolve<IIndexedPropertyChangeProvider>(new ParameterOverride("provider", this));

            provider.OnIndexedPropertyChanged += OnIndexedPropertyChanged;

            // register to receive all refresh settings messages
            Messenger.Default.Register<RefreshSettingsMessage>(this, RefreshSettings);
        }

        public bool OnShowView()
        {
            // Re-announces FeatureEnabled so its getter is read again on each showing. This method
            // always returns true.
            Update("FeatureEnabled");

            return true;
        }

        public void OnHideView()
        {
            // Intentionally left blank.
        }

        #region Handle incomming messages

        private void RefreshSettings(RefreshSettingsMessage msg)
        {
            // Only messages named License re-announce FeatureEnabled. A null message or any other
            // name is ignored.
            if (msg != null && msg.Name.Equals(RefreshSettingsMessageName.License))
            {
                Update("FeatureEnabled");
            }
        }

        #endregion

        #region Track indexed collection and value changes

        void OnIndexedPropertyChanged(object property, object oldValue, object newValue)
        {
            // The lambda is typed for _selection keys, and only a change of SelectedToolsInfo
            // enters the case, which reads the old value as ToolsSelectionInfo.
            property.Switch((_selection selection) =>
            {
                switch (selection)
                {
                    case _selection.SelectedToolsInfo:
                        {
                            dynamic oldToolsInfo = oldValue as ToolsSelectionInfo;
                            break;
                        }
                }
            });
        }

        #endregion

        #region Create selection groups

        void CreateToolsSelectionInfos()
        {
            var toolsSelectionInfos = new ObservableCollection<ToolsSelectionInfo>
                {
                    new ToolsSelectionInfo
                    {
                        // Each command resolves its named container object at click time and
                        // stores it in SelectedTool. Clicking File, for example, places whatever
                        // is registered as "FileTools" there.
                        Text = Localization.ToolsFile,
                        IsChecked = true,
                        Image = "\uE029",
                        Command = GetCommand("File", () => this[_selection.SelectedTool] = Container.Resolve<object>("FileTools")),
                    },
                    new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsDisk,
                        Image = "\uE003",
                        Command = GetCommand("Disk", () => this[_selection.SelectedTool] = Container.Resolve<object>("DiskTools")),
                    },
                     new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsSystem,
                        Image = "\uE030",
                        Command = GetCommand("System", () => this[_selection.SelectedTool] = Container.Resolve<object>("SystemTools")),
                    },
                    new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsNetwork,
                        Image = "\uE031",
                        Command = GetCommand("Network", () => this[_selection.SelectedTool] = Container.Resolve<object>("NetworkTools")),
                    },
                    new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsBackup,
                        Image = "\uE036",
                        Command = GetCommand("Backup", () => this[_selection.SelectedTool] = Container.Resolve<object>("BackupTools")),
                    },
                    new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsSoftware,
                        Image = "\uE037",
                        Command = GetCommand("Software", () => this[_selection.SelectedTool] = Container.Resolve<object>("SoftwareTools")),
                    },
                    new ToolsSelectionInfo
                    {
                        Text = Localization.ToolsRecovery,
                        Image = "\uE035",
                        Command = GetCommand("Recovery", () => this[_selection.SelectedTool] = Container.Resolve<object>("RecoveryTools")),
                    }
                };

            // The list is stored first, then the first entry's command runs with a null parameter.
            // That makes File, the entry created with IsChecked true, the initial SelectedTool.
            this[_collection.ToolsSelectionInfos] = toolsSelectionInfos;
            ((ICommand)toolsSelectionInfos.First().Command).Execute(null);
        }

        #endregion

        #region External tool launchers

        public void ExecuteExternalTool(string cmdParameter, string mixpanelSection, bool checkFeature = true)
        {

            // With checkFeature true and the license not Enabled, only the upgrade message is
            // sent: no screen event is recorded and nothing starts.
            if (checkFeature && !FeatureEnabled)
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolAccess });

                return;
            }

            // A null or whitespace section skips the event but still allows the launch.
            if (!string.IsNullOrWhiteSpace(mixpanelSection))
            {
                MixpanelService.SendShowScreenEvent(new MixpanelSendEventArgs { Section = mixpanelSection });
            }

            // Example: ("-MBRBackup", "tools backup restore MBR") with an enabled license first
            // sends that section. It then passes the tools executable name and "-MBRBackup" to
            // ProcessLauncher.StartAsFromAssemblyLocation. An empty switch only sends the event.
            if (!string.IsNullOrWhiteSpace(cmdParameter))
            {
                string strTool = "Dalrotia.SystemSpeedUp.Tools.exe";
                string strSendView = cmdParameter;

                ProcessLauncher.StartAsFromAssemblyLocation(strTool, strSendView);
            }
        }

        public void ShowTool(string view, string mixpanelSection)
        {

            // Unlike in ExecuteExternalTool, this license check cannot be skipped.
            if (!FeatureEnabled)
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolAccess });

                return;
            }

            if (!string.IsNullOrWhiteSpace(mixpanelSection))
            {
                MixpanelService.SendShowScreenEvent(new MixpanelSendEventArgs { Section = mixpanelSection });
            }

            // A view name with no object registration in the container is silently ignored, after
            // the event has already been sent.
            if (Container.IsRegistered<object>(view))
            {
                ((MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel")).SetContentView(view);
            }
        }

        #endregion

        #region Pro badge command

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", () =>
                {
                    // The message is sent on every click, whatever the license state.
                    Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.ToolAccess });
                });
            }
        }

        #endregion
    }
}
