/*
 * Drives the startup loading screen. Once the container is set, it shows a startup message, then
 * connects to the service on a background task and exits the process if that fails. On success it
 * sends a ConnectedToHostMessage, which this same instance receives through its constructor
 * registration. Handling that message shows a greeting, runs a background privacy-profile check
 * and finally switches to the dashboard. The profile check turns an asynchronous callback into a
 * blocking call: CheckPrivacyStatus waits on _checkProfileEvent until
 * PrivacyProfileServiceOnCheckFinished stores the level and sets the event.
 */
using System;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Dalrotia.Optimizer.Common.Tools;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.Infrastructure.Exception;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Localization = Dalrotia.PrivacyPal.UI.Resources.Text.Localization; // not System.Windows.Localization
using Microsoft.Practices.Unity;
using Environment = System.Environment;

namespace Dalrotia.PrivacyPal.UI.ViewModels.Loading
{
    // ReSharper disable once InconsistentNaming
    // ReSharper disable once ClassWithVirtualMembersNeverInherited.Global
    public class LoadingViewModel : ViewModel2, IViewModelEvents, IDisposable
    {
        #region members

        /// <summary>
        /// Incremented in OnShowView and decremented in OnHideView; its only other use is the log
        /// text in HandleConnectedToHostMessage.
        /// </summary>
        private int _showCount;

        /// <summary>
        /// Written by the check callback before _checkProfileEvent is set, then read after the wait
        /// in CheckPrivacyStatus and sent in ProfileChangedMessage.
        /// </summary>
        private PrivacyLevel _checkCurrentLevel;
        /// <summary>
        /// Starts signalled; CheckPrivacyStatus resets it before calling Check and waits on it, and
        /// the callback's Set releases that wait.
        /// </summary>
        private readonly ManualResetEvent _checkProfileEvent = new ManualResetEvent(true);

        /// <summary>
        /// Injected by unity
        /// </summary>
        [Dependency]
        public LicenseCache LicenseCache { get; set; }        

        /// <summary>
        /// The check callback subscribes to this service's OnCheckFinished for each check and
        /// removes itself when it fires.
        /// </summary>
        [Dependency]
        public IPrivacyProfileServiceClient PrivacyProfileService { get; set; }
        #endregion


        #region properties

        public string Title { get; set; }
        public string Subtitle { get; set; }

        /// <summary>
        /// Has no setter, so UpdateView raises its change notification explicitly alongside
        /// Subtitle.
        /// </summary>
        public bool HasSubtitle
        {
            get { return (!string.IsNullOrEmpty(Subtitle)); }
        }

        #endregion

        public LoadingViewModel()
        {
            // Registering here makes sure the message sent at the end of InitializeCommunication
            // reaches this instance.
            Messenger.Default.Register<ConnectedToHostMessage>(this, HandleConnectedToHostMessage);
        }

        #region ViewModel base

        protected override void OnContainerSet()
        {
            base.OnContainerSet();

            // Communication starts only once Container is available, because ConnectToHost
            // resolves its services from it.
            InitializeCommunication();
        }

        #endregion

        #region IViewModelEvents Members

        public bool OnShowView()
        {
            _showCount += 1;
            return true;
        }

        public void OnHideView()
        {
            _showCount -= 1;
        }

        #endregion

        #region IDispose

        public void Dispose()
        {
            _checkProfileEvent.Dispose();
        }

        #endregion

        #region private methods

        private void InitializeCommunication()
        {
            UpdateView(Localization.LoadingStartupTitle, Localization.LoadingStartupSubtitle);

            // Runs off the calling thread because ConnectToHost can block while Connect waits,
            // with 15000 passed as its timeout.
            TaskFactory.Start("InitializeCommunication",
                              () =>
                                  {
                                      Log.Verbose(LogModule.System, "Connecting to host application");

                                      // A false result means an exception was already handed to
                                      // the exception service; the process then exits with code 0
                                      // instead of continuing without a host.
                                      if (!ConnectToHost())
                                      {
                                          Environment.Exit(0);
                                      }

                                      // Handled by HandleConnectedToHostMessage on this view
                                      // model; PipeName is set here but not read there.
                                      Messenger.Default.Send(new ConnectedToHostMessage
                                          {
                                              PipeName = "PrivacyPalHostConnectionService"
                                          });
                                  });
        }

        /// <summary>
        /// Returns true on a Success response and false after a caught exception. A null or
        /// non-Success response shows a warning and exits the process, so that case never returns.
        /// </summary>
        private bool ConnectToHost()
        {
            Log.Verbose(LogModule.System, "Connecting to service (e.g. not running)");
            try
            {
                Log.Verbose(LogModule.System, "Connecting: Resolving client...");
                var service = Container.Resolve<IConnectionServiceClient>();
                var response = service.Connect(15000);
                Log.Verbose(LogModule.System, "Connecting: Checking connect response...");
                // A null response counts as a failure, the same as any code other than Success.
                if (response == null || response.Response != EResponse.Success)
                {
                    /* log an error on the service */
                    Log.Error(LogModule.System, "Unable to connect to service (e.g. not running)");

                    // The message box goes through the resolved Dispatcher because this code runs
                    // on a background task. Invoke waits until the box is closed, so Exit runs
                    // only after the user has seen it.
                    Container.Resolve<Dispatcher>().Invoke(new Action(() =>
                                                               {
                                                                   GlobalFunctions.MessageBox(Resources.Text.Localization.StartupShutdownNoServiceFoundText,
                                                                               Resources.Text.Localization.DalrotiaPrivacyOptimizer,
                                                                               MessageBoxButton.OK,
                                                                               MessageBoxImage.Warning);
                                                               }
                                                           ));
                    /* shutting down */
                    Environment.Exit(0);
                }
                Log.Verbose(LogModule.System, "Connecting to service success");
                return true;
            }
            catch (System.Exception ex)
            {
                Log.Error(LogModule.System, "Fatal error connecting to host: " + ex.Message);

                /* since connection to host (= service) was not successful we are unable to write a log message to the service */
                Container.Resolve<IExceptionService>().HandleException(ex, false);
            }
            return false;
        }

        /// <summary>
        /// Sets both texts, then calls Update for all three bound property names, including the
        /// derived HasSubtitle.
        /// </summary>
        private void UpdateView(string title, string subTitle)
        {
            Title = title;
            Subtitle = subTitle;
            Update("Title");
            Update("Subtitle");
            Update("HasSubtitle");
        }

        private void HandleConnectedToHostMessage(ConnectedToHostMessage msg)
        {
            Log.Verbose(LogModule.System, string.Format("Connected, checking privacy status ({0})", _showCount));
            TaskFactory.Start("WaitForPrivacyStatusCheckFinished", () =>
            {                
                // The greeting is shown first, before the check starts, so it is visible for at
                // least the first 2000 ms.
                UpdateView(GetSalutationWithName(), Localization.LoadingSalutationSubtitle);

                // Check the privacy status in the background
                var waitEvent = new ManualResetEvent(false);                
                // The check runs on its own task so this task can time the messages. Example: a
                // check taking 3 s shows the greeting from 0 to 2 s, the checking text from 2 to 4
                // s and the dashboard at 4 s; a check taking 1 s shows the dashboard at 2 s with
                // no checking text.
                TaskFactory.Start("CheckingPrivacyStatus", () =>
                                 {
                                         try
                                         {
                                             CheckPrivacyStatus();
                                         }
                                         finally
                                         {
                                             // Set in finally so the waiting task is released even
                                             // if CheckPrivacyStatus throws; otherwise the untimed
                                             // WaitOne below would never return.
                                             waitEvent.Set();
                                         }
                                 });
                // Wait 2000ms before showing the "Checking" message
                Thread.Sleep(2000);                
                // WaitOne(0) only tests whether the check has already finished, without blocking.
                if (!waitEvent.WaitOne(0))
                {
                    UpdateView(Localization.LoadingCheckingTitle, Localization.LoadingCheckingSubtitle);
                    // Wait another 2000ms, then until the check has finished
                    Thread.Sleep(2000);
                    waitEvent.WaitOne();
                }

                // Show dashboard
                ShowDashboardView();
            });
        }

        /// <summary>
        /// Subscribes before calling Check so the callback has a handler in place, then blocks this
        /// background task with no timeout until that callback sets the event.
        /// </summary>
        private void CheckPrivacyStatus()
        {
            PrivacyProfileService.OnCheckFinished += PrivacyProfileServiceOnCheckFinished;
            // Reset is needed because the event starts signalled; without it the WaitOne below
            // would return at once with a stale level.
            _checkProfileEvent.Reset();
            PrivacyProfileService.Check(new PrivacyProfileCheckArgs
            {
                UserName = WindowsIdentity.GetCurrent().Name,
            });
            _checkProfileEvent.WaitOne();
            // Resolves the named dashboard view model from the container before the message is
            // sent; the returned object is discarded.
            Container.Resolve<object>("DashBoardViewModel");
            Messenger.Default.Send(new ProfileChangedMessage { Level = _checkCurrentLevel });
        }

        private void PrivacyProfileServiceOnCheckFinished(object sender, PrivacyProfileResponse profile)
        {
            // The handler unsubscribes itself, so repeated checks do not stack handlers and each
            // subscription handles one response.
            PrivacyProfileService.OnCheckFinished -= PrivacyProfileServiceOnCheckFinished;            
            _checkCurrentLevel = profile.Profile;            
            _checkProfileEvent.Set();
        }
        
        /// <summary>
        /// If SwitchToPageFromCmdLine returns false, the dashboard is set as content on the UI
        /// thread through the Dispatcher with a rightward slide, passing the numeric arguments as
        /// they stand.
        /// </summary>
        private void ShowDashboardView()
        {
            var mainViewModel = (MainWindowViewModel)Container.Resolve<object>("MainWindowViewModel");
            if (!mainViewModel.SwitchToPageFromCmdLine())
            {
                Container.Resolve<Dispatcher>().Invoke(new Action(() => mainViewModel.SetContentView
                (
                    "DashBoard",
                    PanelAnimationInfo.Animation.Slide,
                    PanelAnimationInfo.Direction.Right,
                    0.25,
                    1.0,
                    0.5
                )));
            }
        }

        /// <summary>
        /// Return the salutation based on the current daytime
        /// </summary>
        /// <returns>Salutation string</returns>
       private string GetSalutationWithName()
        {
            DateTime now = DateTime.Now;
            string name = LicenseCache.GetLicense().Username;
            // Names longer than 30 characters keep their first 30 plus "...", so a 35-character
            // name becomes 33 characters.
            if(name != null && name.Length > 30)
            {
                name = name.Substring(0, 30) + "...";
            }


            string greetingString;

            // The ANONYMOUS_USER marker, a null name and an empty name all use the greetings
            // without a name.
            if (name == "ANONYMOUS_USER" || string.IsNullOrEmpty(name))
            {
                greetingString = Localization.LoadingGoodEveningAnonymous;

                // Hours 0–11 give morning and 12–17 give afternoon, while 18–23 keep the evening
                // default; for example, 17:59 is afternoon and 18:00 is evening.
                if (now.Hour >= 0 && now.Hour < 12)
                {
                    greetingString = Localization.LoadingGoodMorningAnonymous;
                }
                else if (now.Hour >= 12 && now.Hour < 18)
                {
                    greetingString = Localization.LoadingGoodAfternoonAnonymous;
                }

                return greetingString;
            }

            greetingString = Localization.LoadingGoodEvening;

            if (now.Hour >= 0 && now.Hour < 12)
            {
                greetingString = Localization.LoadingGoodMorning;
            }
            else if (now.Hour >= 12 && now.Hour < 18)
            {
                greetingString = Localization.LoadingGoodAfternoon;
            }

            // The named greeting is a format string whose {0} receives the name; Trim removes
            // whitespace around the result.
            return string.Format(greetingString, name).Trim();
        }

        #endregion
    }
}
