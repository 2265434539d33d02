/*
 * Drives the page shown while a privacy profile is applied. A ProfileApplyInitializeMessage sets
 * the level. OnShowView then disables page switching and starts a background task that calls the
 * profile service and waits on a ManualResetEvent. The task resumes once OnApplyFinished, or the
 * immediate path for a reply other than Pending, signals the event. If the apply started, the task
 * announces the level. On the UI dispatcher it then moves to ProfileRestart if any rule changed,
 * or to DashBoard if none did. Hiding the page re-enables switching.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System;
    using System.Threading;
    using System.Windows.Threading;

    using Dalrotia.Optimizer.Common.Tools;
    using Dalrotia.PrivacyPal.Core.CommonUtils;
    using Dalrotia.PrivacyPal.Core.Contracts;
    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.Infrastructure.Presentation;
    using Dalrotia.PrivacyPal.UI.Common;

    using Microsoft.Practices.Unity;

    public class ProfileApplyingViewModel : ViewModel2, IViewModelEvents, IDisposable
    {
        /// <summary>
        /// Starts signaled. The task resets it before it subscribes and starts the apply, so a Set
        /// from the finish handler always releases the coming wait.
        /// </summary>
        private readonly ManualResetEvent _applyPrivacyProfileEvent = new ManualResetEvent(true);

        /// <summary>
        /// Set by the finish handler and read only after WaitOne returns.
        /// </summary>
        private bool _applyPrivacyProfileAnyChanged;

        /// <summary>
        /// Stays Standard when no init message has arrived.
        /// </summary>
        private PrivacyLevel _newPrivacyLevel = PrivacyLevel.Standard;

        [Dependency]
        public IPrivacyProfileServiceClient ProfileService { get; set; }

        public ProfileApplyingViewModel()
        {
            Messenger.Default.Register<ProfileApplyInitializeMessage>(this, this.HandleProfileApplyInitializeMessage);
        }

        private void HandleProfileApplyInitializeMessage(ProfileApplyInitializeMessage msg)
        {
            this._newPrivacyLevel = msg.Level;
        }

        /// <summary>
        /// Unsubscribes itself first, so one apply produces one signal. For example, 3 rules
        /// applied set the flag true and lead to ProfileRestart, while 0 rules lead to DashBoard.
        /// </summary>
        private void ProfileServiceOnApplyFinished(object sender, int rulesApplied)
        {
            this.ProfileService.OnApplyFinished -= this.ProfileServiceOnApplyFinished;
            Log.Info(LogModule.UI, "Rules applied: " + rulesApplied);
            this._applyPrivacyProfileAnyChanged = rulesApplied > 0;
            this._applyPrivacyProfileEvent.Set();
        }

        public void OnHideView()
        {
            MainWindowViewModel mainVM = (MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel");
            // Undoes the lock that OnShowView put on page switching.
            mainVM.SwitchingPagesIsEnabled = true;
        }

        public bool OnShowView()
        {
            MainWindowViewModel mainVM = (MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel");
            // Switching is turned off before the task starts, so the user cannot navigate away
            // while the apply runs.
            mainVM.SwitchingPagesIsEnabled = false;

            TaskFactory.Start(
                "StartApplyingProfile",
                () =>
                    {
                        Log.Verbose(LogModule.UI, "Applying new privacy profile: " + this._newPrivacyLevel);
                        this._applyPrivacyProfileEvent.Reset();
                        this.ProfileService.OnApplyFinished += this.ProfileServiceOnApplyFinished;
                        // Only a Pending reply is followed by OnApplyFinished; any other reply (host
                        // busy or not reached) applied nothing, so the wait ends here with no rules
                        // and the level is not reported as changed.
                        var applyStarted = this.ProfileService.Apply(new PrivacyProfileApplyArgs { Level = this._newPrivacyLevel }).Response == EResponse.Pending;
                        if (!applyStarted)
                        {
                            this.ProfileServiceOnApplyFinished(this, 0);
                        }

                        // A Custom request is announced afterwards as Standard, and the field
                        // keeps Standard for the next show unless a new message arrives.
                        if (this._newPrivacyLevel == PrivacyLevel.Custom)
                        {
                            this._newPrivacyLevel = PrivacyLevel.Standard;
                        }

                        // Adds at least two seconds before the result is acted on, even when the
                        // apply has already finished.
                        Thread.Sleep(2000);
                        // No timeout: if OnApplyFinished never fires after a Pending reply, this task
                        // waits forever and page switching stays off.
                        this._applyPrivacyProfileEvent.WaitOne();

                        // No ProfileChangedMessage is sent when the service did not start the
                        // apply.
                        if (applyStarted)
                        {
                            Messenger.Default.Send(new ProfileChangedMessage { Level = this._newPrivacyLevel });
                        }

                        // This code runs on a worker task, so the page change is marshalled onto
                        // the Dispatcher resolved from the container.
                        Dispatcher dispatcher = this.Container.Resolve<Dispatcher>();
                        dispatcher.Invoke(
                            () =>
                                {
                                    ((MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel")).SetContentView(
                                        this._applyPrivacyProfileAnyChanged ? "ProfileRestart" : "DashBoard",
                                        PanelAnimationInfo.Animation.Slide, 
                                        PanelAnimationInfo.Direction.Left, 
                                        0.25,
                                        1d,
                                        0.5);
                                });
                    });

            return true;
        }

        public void Dispose()
        {
            // Releases the wait handle; the background task must be done with it by then.
            this._applyPrivacyProfileEvent.Dispose();
        }
    }
}
