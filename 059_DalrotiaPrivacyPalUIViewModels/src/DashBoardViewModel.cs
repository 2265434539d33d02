/*
 * Drives the dashboard: it shows two scores from the statistics service and the label of the
 * current privacy profile, and it offers three navigation commands. OnShowView loads the scores
 * for the current Windows user, and OnHideView zeroes them. ProfileChangedMessage stores the new
 * level and refreshes the label. Each command sends a Mixpanel click event and asks
 * MainWindowViewModel to slide in another content view, and OnContainerSet reports the app start
 * once the container is set.
 */
using System.Security.Principal;
using System.Windows.Input;
using System.Windows.Threading;
using Dalrotia.PrivacyPal.Core.CommonUtils;
using Dalrotia.PrivacyPal.Core.Contracts;
using Dalrotia.PrivacyPal.Infrastructure.Presentation;
using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    public class DashBoardViewModel : ViewModel2, IViewModelEvents
    {
        /// <summary>
        /// Stays Custom until the first ProfileChangedMessage arrives.
        /// </summary>
        private PrivacyLevel _selectedPrivacyLevel = PrivacyLevel.Custom;
        private double _percentPrivacy;
        private double _percentTraces;

        public DashBoardViewModel()
        {
            Messenger.Default.Register<ProfileChangedMessage>(this, HandleProfileAppliedMessage);
        }

        [Dependency]
        public IPrivacyProfileServiceClient PrivacyProfileService { get; set; }

        [Dependency]
        public IMixpanelServiceClient MixpanelService { get; set; }

        [Dependency]
        public IStatisticsServiceClient StatisticsService { get; set; }

        public double PercentPrivacy
        {
            get { return _percentPrivacy; }
            set
            {
                _percentPrivacy = value;
                Update("PercentPrivacy");
            }
        }

        public double PercentTraces
        {
            get { return _percentTraces; }
            set
            {
                _percentTraces = value;
                Update("PercentTraces");
            }
        }

        public object SelectedProfile
        {
            get
            {
                // A level without its own text shows as ??? followed by the enum value, so an
                // unmapped level still shows up in the label.
                switch (_selectedPrivacyLevel)
                {
                    case PrivacyLevel.Custom: return Localization.CustomLevelUppercase;
                    case PrivacyLevel.Light: return Localization.LightLevelUppercase;
                    case PrivacyLevel.Standard: return Localization.StandardLevelUppercase;
                    default: return "??? ("+_selectedPrivacyLevel+")";
                }
            }
        }

        public ICommand SelectProfile
        {
            get
            {
                // The whole body runs on the dispatcher. The chooser view model is resolved before
                // its init message, so an instance exists to receive the current level; then the
                // click is reported and the view is switched.
                return GetCommand("SelectProfile",
                                  () => Container.Resolve<Dispatcher>().Invoke(() =>
                                      {
                                          Container.Resolve<object>("ProfileChooserViewModel");
                                          Messenger.Default.Send(
                                              new ProfileChooserInitializeMessage
                                              {
                                                  Level = _selectedPrivacyLevel
                                              });

                                          MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                                          {
                                              Section = "select privacy profile"
                                          });

                                          var viewModel = (MainWindowViewModel) Container.Resolve<object>("MainWindowViewModel");
                                          viewModel.SetContentView("ProfileChooser",
                                              PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d,
                                              0.5);
                                      }));
            }
        }

        public ICommand Fix
        {
            get
            {
                // Reports the click on the calling thread and moves only the view switch onto the
                // dispatcher.
                return GetCommand("Fix",
                                  () =>
                                  {
                                      MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                                      {
                                          Section = "dashboard fix"
                                      });
                                      Container.Resolve<Dispatcher>().Invoke(() =>
                                      {
                                          var viewModel = (MainWindowViewModel) Container.Resolve<object>("MainWindowViewModel");
                                          viewModel.SetContentView("Scanning",
                                              PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d,
                                              0.5);

                                      });
                                  });
            }
        }

        public ICommand ShredderCommand
        {
            get
            {
                // Same pattern as Fix: analytics first, then a dispatcher-bound switch to the file
                // shredder view.
                return GetCommand("ShredderCommand",
                                  () =>
                                  {
                                      MixpanelService.SendClickEvent(new MixpanelEventSectionArgs
                                      {
                                          Section = "open file shredder"
                                      });
                                      Container.Resolve<Dispatcher>().Invoke(() =>
                                      {
                                          var viewModel = (MainWindowViewModel) Container.Resolve<object>("MainWindowViewModel");
                                          viewModel.SetContentView("FileShredderMain",
                                              PanelAnimationInfo.Animation.Slide, PanelAnimationInfo.Direction.Left, 0.25, 1d,
                                              0.5);
                                      });
                                  });
            }
        }

        /// <summary>
        /// Runs when the container is assigned. The base call comes first, then the app-opened
        /// event and the last-start record.
        /// </summary>
        protected override void OnContainerSet()
        {
            base.OnContainerSet();
            MixpanelService.SendAppOpenedEvent();
            GlobalFunctions.UpdateLastAppStart();
        }

        public void OnHideView()
        {
            // Zeroing on hide means that a null score answer at the next showing leaves 0 instead
            // of the previous values.
            PercentPrivacy = 0;
            PercentTraces = 0;
        }

        public bool OnShowView()
        {
            // Scores are requested per Windows account name; a null answer leaves the current
            // values unchanged.
            var values = StatisticsService.GetWaveScores(new WaveScoresArgs
                                                         {
                                                             UserName = WindowsIdentity.GetCurrent().Name
                                                         });
            if (values != null)
            {
                PercentPrivacy = values.PrivacySettingsScore;
                PercentTraces = values.DigitalTracesScore;
            }
            return true;
        }

        /// <summary>
        /// The label is refreshed by name because SelectedProfile has no setter and is derived from
        /// the stored level.
        /// </summary>
        private void HandleProfileAppliedMessage(ProfileChangedMessage msg)
        {
            _selectedPrivacyLevel = msg.Level;
            Update("SelectedProfile");
        }
    }
}
