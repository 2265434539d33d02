/*
 * Backs a window that lists four benefits and records which of its two buttons closed it. Each
 * button command sets its own flag and then closes the window through a named container
 * registration, so code holding this view model can read ActionButtonIsPressed or
 * CloseButtonIsPressed afterwards to learn which button was used.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Infrastructure.Presentation;
using Dalrotia.SystemSpeedup.UI.Common;
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class TrialToFreeBenefit
    {
        public string Icon { set; get; }
        public string Description { set; get; }
    }

    public class TrialToFreeWindowViewModel: ViewModel
    {
        /// <summary>
        /// Resolves Localization from the container on every read rather than keeping it in a
        /// field.
        /// </summary>
        public object Texts
        {
            get
            {
                return Container.Resolve<Localization>();
            }
        }

        public bool ActionButtonIsPressed {set; get; }
        public bool CloseButtonIsPressed { set; get; }

        /// <summary>
        /// Builds a new collection on every read, so no two reads share items; each item pairs an
        /// icon string with text taken from the static Localization members.
        /// </summary>
        public ObservableCollection<TrialToFreeBenefit> TrialToFreeBenefitsList
        {
            get
            {
                return new ObservableCollection<TrialToFreeBenefit>()
                {
                    new TrialToFreeBenefit()
                    {
                        Icon = "\uE002",
                        Description = Localization.Trial2FreeWindowBenefit1
                    },

                    new TrialToFreeBenefit()
                    {
                        Icon = "\uE003",
                        Description = Localization.Trial2FreeWindowBenefit2
                    },

                    new TrialToFreeBenefit()
                    {
                        Icon = "\uE001",
                        Description = Localization.Trial2FreeWindowBenefit3
                    },

                    new TrialToFreeBenefit()
                    {
                        Icon = "\uE035",
                        Description = Localization.Trial2FreeWindowBenefit4
                    }
                };
            }
        }


        /// <summary>
        /// Looks up the IShow registered under the name TrialToFreeWindow and closes it; both
        /// commands finish here.
        /// </summary>
        private void DoCloseWindow()
        {
            var trial2FreeWindow = Container.Resolve<IShow>("TrialToFreeWindow");
            trial2FreeWindow.Close();
        }

        public ICommand CloseCommand
        {
            get
            {
                return GetCommand("CloseCommand", () =>
                {
                    // The flag is set before the window closes, so it is already true by the time
                    // Close runs.
                    CloseButtonIsPressed = true;
                    DoCloseWindow();
                });
            }
        }

        public ICommand ActionCommand
        {
            get
            {
                return GetCommand("ActionCommand", () =>
                {
                    // Same order as the close command, but this marks the action button instead.
                    ActionButtonIsPressed = true;
                    DoCloseWindow();
                });
            }
        }
    }
}
