/*
 * A card control whose text, icon, battery data, command and badge settings are all dependency
 * properties, so each instance in the hosting XAML can set or bind them. Its action button goes
 * through ButtonCommand, which checks ShowProBadge at the moment of the click. When the badge is
 * shown, a ShowUpgradeNowMessage tagged with ProBadgeOrigin is broadcast through
 * Messenger.Default. Otherwise the Command supplied by the host runs. The control keeps no state
 * of its own beyond these property values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.Core.Services.Interface;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class BatteryInfoTool : UserControl
    {
        /// <summary>
        /// Holds the battery data object for the template to display; it is null until the host
        /// assigns it.
        /// </summary>
        public static readonly DependencyProperty BatteryInfoProperty = DependencyProperty.Register(
            nameof(BatteryInfo), typeof(BatteryInfo), typeof(BatteryInfoTool), new PropertyMetadata(null));

        public static readonly DependencyProperty ToolNameProperty = DependencyProperty.Register(
            nameof(ToolName), typeof(string), typeof(BatteryInfoTool), new PropertyMetadata(""));

        public static readonly DependencyProperty ToolDescriptionProperty = DependencyProperty.Register(
            nameof(ToolDescription), typeof(string), typeof(BatteryInfoTool), new PropertyMetadata(""));

        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
            nameof(ButtonContent), typeof(string), typeof(BatteryInfoTool), new PropertyMetadata(""));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(BatteryInfoTool), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to the enum's default value, so a card that never sets it still sends the
        /// message, but with that default origin.
        /// </summary>
        public static readonly DependencyProperty ProBadgeOriginProperty = DependencyProperty.Register(
            nameof(ProBadgeOrigin), typeof(ShowUpgradeNowMessageOrigin), typeof(BatteryInfoTool), new PropertyMetadata(default(ShowUpgradeNowMessageOrigin)));

        /// <summary>
        /// False by default, which makes ButtonCommand forward clicks to Command rather than to the
        /// upgrade message.
        /// </summary>
        public static readonly DependencyProperty ShowProBadgeProperty = DependencyProperty.Register(
            nameof(ShowProBadge), typeof(bool), typeof(BatteryInfoTool), new PropertyMetadata(false));

        /// <summary>
        /// Icon value used when the host never sets ToolIcon.
        /// </summary>
        public static readonly DependencyProperty ToolIconProperty = DependencyProperty.Register(
            nameof(ToolIcon), typeof(string), typeof(BatteryInfoTool), new PropertyMetadata("p"));

        public BatteryInfoTool()
        {
            InitializeComponent();
        }

        public BatteryInfo BatteryInfo
        {
            get { return (BatteryInfo)GetValue(BatteryInfoProperty); }
            set { SetValue(BatteryInfoProperty, value); }
        }

        public string ToolName
        {
            get { return (string)GetValue(ToolNameProperty); }
            set { SetValue(ToolNameProperty, value); }
        }

        public string ToolDescription
        {
            get { return (string)GetValue(ToolDescriptionProperty); }
            set { SetValue(ToolDescriptionProperty, value); }
        }

        public string ButtonContent
        {
            get { return (string)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ShowUpgradeNowMessageOrigin ProBadgeOrigin
        {
            get { return (ShowUpgradeNowMessageOrigin)GetValue(ProBadgeOriginProperty); }
            set { SetValue(ProBadgeOriginProperty, value); }
        }

        public bool ShowProBadge
        {
            get { return (bool)GetValue(ShowProBadgeProperty); }
            set { SetValue(ShowProBadgeProperty, value); }
        }

        /// <summary>
        /// Each read builds a new ActionCommand. ProBadgeOrigin is read only when the command
        /// executes, so a later change to the origin is sent without rebinding. The command
        /// parameter is ignored.
        /// </summary>
        public ICommand ProBadgeCommand => new Microsoft.Expression.Interactivity.Core.ActionCommand(obj =>
        {
            Messenger.Default.Send(new ShowUpgradeNowMessage
            {
                Origin = this.ProBadgeOrigin,
            });
        });

        /// <summary>
        /// The route is chosen on every click. With ShowProBadge true, the click goes to
        /// ProBadgeCommand and Command is not invoked. With it false, Command runs with a null
        /// parameter.
        /// </summary>
        public ICommand ButtonCommand => new Microsoft.Expression.Interactivity.Core.ActionCommand(() =>
        {
            if (this.ShowProBadge)
            {
                this.ProBadgeCommand.Execute(null);
            }
            else
            {
                this.Command.Execute(null);
            }
        });

        public string ToolIcon
        {
            get { return (string)GetValue(ToolIconProperty); }
            set { SetValue(ToolIconProperty, value); }
        }

        private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
