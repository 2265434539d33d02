/*
 * Backs the completion page shown after traces are cleaned. A fixed list of five category items
 * starts unchecked, and all of them turn checked when a TracesCleanDoneInitializeMessage arrives.
 * OkCommand then slides back to the dashboard.
 */
namespace Dalrotia.PrivacyPal.UI.ViewModels
{
    using System.Collections.Generic;
    using System.Windows.Input;

    using Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel;
    using Dalrotia.PrivacyPal.UI.Common;
    using Dalrotia.PrivacyPal.UI.Resources.Text;

    using Microsoft.Practices.Unity;

    public class CleanDoneViewModel : ViewModel2
    {
        public List<CleanDoneItem> Items { get; set; }

        public CleanDoneViewModel()
        {
            // Registered in the constructor, so the message is handled from the moment the
            // instance exists.
            Messenger.Default.Register<TracesCleanDoneInitializeMessage>(this, this.HandleTracesCleanDoneInitializeMessage);

            // The list order is the display order. Each item pairs an icon character code with its
            // localized tooltip, and every item starts unchecked so the view can show them being
            // marked.
            this.Items = new List<CleanDoneItem>
                             {
                                new CleanDoneItem
                                    {
                                        Icon = '\uE012',
                                        ToolTip = Localization.CleanDoneItemTooltipBrowserCache,
                                        Checked = false
                                    },
                                new CleanDoneItem
                                    {
                                        Icon = '\uE013',
                                        ToolTip = Localization.CleanDoneItemTooltipBrowserCookies,
                                        Checked = false
                                    },
                                new CleanDoneItem
                                    {
                                        Icon = '\uE014',
                                        ToolTip = Localization.CleanDoneItemTooltipBrowserHistory,
                                        Checked = false
                                    },
                                new CleanDoneItem
                                    {
                                        Icon = '\uE015',
                                        ToolTip = Localization.CleanDoneItemTooltipChatLogs,
                                        Checked = false
                                    },
                                new CleanDoneItem
                                    {
                                        Icon = '\uE016',
                                        ToolTip = Localization.CleanDoneItemTooltipApplicationUsage,
                                        Checked = false
                                    },
                             };
        }

        private void HandleTracesCleanDoneInitializeMessage(TracesCleanDoneInitializeMessage msg)
        {
            // Checks every item whatever the message holds. Items is a plain List that raises no
            // notices, so each item sends its own Checked notice.
            foreach (CleanDoneItem item in this.Items)
            {
                item.Checked = true;
                item.Update("Checked");
            }
        }

        public ICommand OkCommand
        {
            get
            {
                return this.GetCommand(
                    "OkCommand",
                    () =>
                    {
                        // The main window view model is resolved by name on each execution rather
                        // than held in a field.
                        MainWindowViewModel mainVM = (MainWindowViewModel)this.Container.Resolve<object>("MainWindowViewModel");

                        // Slides left to DashBoard, using the same timing arguments as the other
                        // pages' navigation.
                        mainVM.SetContentView(
                            "DashBoard",
                            PanelAnimationInfo.Animation.Slide,
                            PanelAnimationInfo.Direction.Left,
                            0.25,
                            1d,
                            0.5);
                    });
            }
        }
    }
}
