using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Dalrotia.SystemSpeedup.UI.Common;

using Microsoft.Expression.Interactivity.Core;
using Microsoft.Practices.Unity;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for ShortTool.xaml
    /// </summary>
    public partial class ShortTool : UserControl
    {
        // Using a DependencyProperty as the backing store for ToolName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ToolNameProperty =
            DependencyProperty.Register("ToolName", typeof(string), typeof(ShortTool),
            new PropertyMetadata(""));

        public string ToolName
        {
            get { return (string)GetValue(ToolNameProperty); }
            set { SetValue(ToolNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ToolDescription.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ToolDescriptionProperty =
            DependencyProperty.Register("ToolDescription", typeof(string), typeof(ShortTool),
            new PropertyMetadata(""));

        public string ToolDescription
        {
            get { return (string)GetValue(ToolDescriptionProperty); }
            set { SetValue(ToolDescriptionProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ButtonContent.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ButtonContentProperty =
            DependencyProperty.Register("ButtonContent", typeof(string), typeof(ShortTool),
            new PropertyMetadata(""));

        public string ButtonContent
        {
            get { return (string)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Command.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(ShortTool),
            new PropertyMetadata(null));

        /// <summary>
        /// Null unless bound. ButtonCommand runs it only when no badge is shown.
        /// </summary>
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ProBadgeOriginDetail.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ProBadgeOriginDetailProperty =
            DependencyProperty.Register("ProBadgeOriginDetail", typeof(ShowUpgradeNowMessageOriginDetail), typeof(ShortTool),
            new PropertyMetadata(ShowUpgradeNowMessageOriginDetail.None));

        /// <summary>
        /// Sent as OriginDetail in the upgrade message; None unless set.
        /// </summary>
        public ShowUpgradeNowMessageOriginDetail ProBadgeOriginDetail
        {
            get { return (ShowUpgradeNowMessageOriginDetail)GetValue(ProBadgeOriginDetailProperty); }
            set { SetValue(ProBadgeOriginDetailProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowProBadge.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowProBadgeProperty =
            DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(ShortTool),
            new PropertyMetadata(false));

        /// <summary>
        /// Defaults to false, unlike CustomMenuItem, so the tool button runs Command unless a badge
        /// is requested.
        /// </summary>
        public bool ShowProBadge
        {
            get { return (bool)GetValue(ShowProBadgeProperty); }
            set { SetValue(ShowProBadgeProperty, value); }
        }

        /// <summary>
        /// Each read builds a new command. It sends the upgrade prompt message with
        /// ProBadgeOriginDetail as read when it executes.
        /// </summary>
        public ICommand ProBadgeCommand
        {
            get { return new ActionCommand(obj =>
            {
                Messenger.Default.Send(new ShowUpgradeNowMessage
                {
                    Origin = ShowUpgradeNowMessageOrigin.ActionTryToClickOnProFeature,
                    OriginDetail = ProBadgeOriginDetail
                });
            }); }
        }

        /// <summary>
        /// With the badge shown, a click opens the upgrade prompt and Command never runs. Otherwise
        /// Command runs with a null parameter, so it must be set when ShowProBadge is false.
        /// </summary>
        public ICommand ButtonCommand
        {
            get
            {
                return new ActionCommand(() =>
                {
                    if (ShowProBadge)
                    {
                        ProBadgeCommand.Execute(null);
                    }
                    else
                    {
                        Command.Execute(null);
                    }
                });
            }
        }

        // Using a DependencyProperty as the backing store for ToolIcon.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ToolIconProperty =
            DependencyProperty.Register("ToolIcon", typeof(string), typeof(ShortTool),
            new PropertyMetadata("p"));


        public string ToolIcon
        {
            get { return (string)GetValue(ToolIconProperty); }
            set { SetValue(ToolIconProperty, value); }
        }

        // Using a DependencyProperty as the backing store for UseOldFont.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty UseOldFontProperty =
            DependencyProperty.Register("UseOldFont", typeof(bool), typeof(ShortTool),
            new PropertyMetadata(false));

        public bool UseOldFont
        {
            get { return (bool)GetValue(UseOldFontProperty); }
            set { SetValue(UseOldFontProperty, value); }
        }

        public ShortTool()
        {
            InitializeComponent();
        }
    }
}
