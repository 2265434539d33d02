/*
 * Lets the user enable the OnWatch feature and pick one of three OnWatch modes, all kept in the
 * "SystemCare" settings section, with two modes gated by the Always_On license feature. An
 * ActivateOnWatchMessage supplies the view to return to. Enable writes OnWatchEnabled = "1"; then
 * Enable and Cancel both switch the main window to that view. The chosen mode is loaded from
 * "OnWatchMode" when the view is shown and on each SystemCare refresh message, and it is saved
 * back through the SelectedIndex setter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.Optimizer.Core.Services.Interface;
using Dalrotia.Optimizer.Infrastructure.Presentation;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.Optimizer.UI.ViewModels
{
    [SmartTrim]
    [UsedImplicitly]
    public class ActivateOnWatchViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Backing field for SelectedIndex, assigned only after the setter has either saved the
        /// mode or raised the upgrade prompt.
        /// </summary>
        private int _selectedIndex;

        public ICommand CancelCommand
        {
            get { return GetCommand("CancelCommand", SwitchView); }
        }

        public ICommand EnableCommand
        {
            get 
            { 
                return GetCommand("EnableCommand", 
                    () =>
                        {
                            // The setting is written before SwitchView runs, so it is stored even
                            // when NextView is null and the view stays where it is.
                            SettingsService.SetValue(
                                new SettingsSetArgs
                                    {
                                        Section = "SystemCare",
                                        Key = "OnWatchEnabled",
                                        Value = "1"
                                    } );

                            SwitchView();
                        }
                    ); 
            }
        }

        /// <summary>
        /// With no target received yet, Cancel and Enable leave the current content in place.
        /// </summary>
        private void SwitchView()
        {
            if (NextView != null)
            {
                MainWindowViewModel mwvm = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
                mwvm.SetContentView(NextView, PanelAnimationInfo.Animation.Alpha, PanelAnimationInfo.Direction.Right, false);
            }
        }

        public ICommand ProBadgeCommand
        {
            get
            {
                return GetCommand("ProBadgeCommand", 
                    () => Messenger.Default.Send(new ShowUpgradeNowMessage { Origin = ShowUpgradeNowMessageOrigin.OnWatch }));
            }
        }

        public ActivateOnWatchViewModel()
        {
            // These subscriptions are made once in the constructor. The first handler supplies
            // NextView; the second reloads the selection or refreshes the license-bound bindings.
            Messenger.Default.Register<ActivateOnWatchMessage>(this, OnActivateOnWatchMessage);
            Messenger.Default.Register<RefreshSettingsMessage>(this, OnRefreshSettingsMessage);
        }

        public bool OnShowView()
        {
            // Assigning through SelectedIndex runs its setter. A stored index that points at a
            // Pro-flagged item therefore fires the upgrade prompt rather than re-saving. int.Parse
            // throws if the stored value is not numeric.
            SelectedIndex = int.Parse(
                SettingsService.GetValue(
                    new SettingsGetArgs
                        {
                            Section = "SystemCare",
                            Key = "OnWatchMode",
                            Default = "0"
                        }).Value);

            return true;
        }

        public void OnHideView()
        {
            // This broadcast also reaches this instance's own OnRefreshSettingsMessage, which
            // reads OnWatchMode again into SelectedIndex.
            Messenger.Default.Send(new RefreshSettingsMessage(RefreshSettingsMessageName.SystemCare));
        }

        private void OnActivateOnWatchMessage(ActivateOnWatchMessage msg)
        {
            NextView = msg.NextView;
        }

        private void OnRefreshSettingsMessage(RefreshSettingsMessage msg)
        {
            // ShowProBadges and OnWatchItems are computed from the license on every read, so a
            // license change only needs change notifications to refresh the bindings.
            if (msg.Name == RefreshSettingsMessageName.License)
            {
                Update("ShowProBadges");
                Update("OnWatchItems");
            }
            else if (msg.Name == RefreshSettingsMessageName.SystemCare)
            {
                SelectedIndex = int.Parse(
                                    SettingsService.GetValue(
                                        new SettingsGetArgs
                                        {
                                            Section = "SystemCare",
                                            Key = "OnWatchMode",
                                            Default = "0"
                                        }).Value);
            }
        }

        [Dependency]
        // ReSharper disable UnusedAutoPropertyAccessor.Global
        // ReSharper disable MemberCanBePrivate.Global
        public ISettingsServiceClient SettingsService { get; set; }

        [Dependency]
        public ILicenseServiceClient LicenseService { get; set; }
        // ReSharper restore UnusedAutoPropertyAccessor.Global
        // ReSharper restore MemberCanBePrivate.Global

        public object Texts
        {
            get { return Container.Resolve<Localization>(); }
        }

        public List<Tuple<string, bool>> OnWatchItems
        {
            get 
            { 
                // A new list is built on every read. Item2 is false for the first entry; for the
                // other two it is true whenever the license lacks Always_On. For example, an
                // unlicensed user gets (false, true, true), and picking index 2 opens the upgrade
                // prompt.
                return new List<Tuple<string, bool>>(
                    new[]
                        {
                            new Tuple<string, bool>
                                (Localization.ActivateOnWatchRemindWhenToClean, false),
                            new Tuple<string, bool> 
                                (Localization.ActivateOnWatchRemoveSafe, ShowProBadges),
                            new Tuple<string, bool> 
                                (Localization.ActivateOnWatchRemoveAll, ShowProBadges)
                        }); 
            }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                // Negative values, such as -1 from a list with no selection, are ignored. An index
                // above 2 throws from the list indexer.
                if (value < 0)
                    return;

                // For a flagged item the upgrade message is sent and OnWatchMode is not written.
                // _selectedIndex still takes the new value and the change is still notified.
                if (OnWatchItems[value].Item2)
                    ProBadgeCommand.Execute(null);
                else
                    SettingsService.SetValue(
                        new SettingsSetArgs
                            {
                                Section = "SystemCare",
                                Key = "OnWatchMode",
                                Value = value.ToString()
                            }
                    );

                _selectedIndex = value;
                Update("SelectedIndex");
            }
        }

        private string NextView
        {
            get;
            set;
        }

        public bool ShowProBadges
        {
            get
            {
                // True, meaning badges are shown, for any availability other than Yes.
                return !(LicenseService.GetFeature(
                                new LicenseFeatureArgs
                                    { Feature = LicenseFeature.Always_On }
                                ).Available == LicenseFeatureAvailable.Yes);
            }
        }
    }
}
