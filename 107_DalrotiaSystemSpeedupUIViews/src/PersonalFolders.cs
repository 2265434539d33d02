/*
 * A card control that exposes its labels, an item collection, a command and badge settings as
 * dependency properties for the hosting XAML to set or bind. ButtonCommand decides at click time
 * where each click goes. With ShowProBadge set, it broadcasts a ShowUpgradeNowMessage carrying
 * ProBadgeOrigin through Messenger.Default. Otherwise it runs the host's Command with a null
 * parameter. No state is kept beyond the property values.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Expression.Interactivity.Core;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class PersonalFolders : UserControl
    {
        public static readonly DependencyProperty ToolNameProperty = DependencyProperty.Register(
            nameof(ToolName), typeof(string), typeof(PersonalFolders), new PropertyMetadata(""));

        public static readonly DependencyProperty ToolDescriptionProperty = DependencyProperty.Register(
            nameof(ToolDescription), typeof(string), typeof(PersonalFolders), new PropertyMetadata(""));

        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(
            nameof(ButtonContent), typeof(string), typeof(PersonalFolders), new PropertyMetadata(""));

        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(PersonalFolders), new PropertyMetadata(null));

        /// <summary>
        /// If left unset, the message carries the enum's default value as its origin.
        /// </summary>
        public static readonly DependencyProperty ProBadgeOriginProperty = DependencyProperty.Register(
            nameof(ProBadgeOrigin), typeof(ShowUpgradeNowMessageOrigin), typeof(PersonalFolders), new PropertyMetadata(default(ShowUpgradeNowMessageOrigin)));

        /// <summary>
        /// False by default, so clicks go to Command unless the host turns the badge on.
        /// </summary>
        public static readonly DependencyProperty ShowProBadgeProperty = DependencyProperty.Register(
            nameof(ShowProBadge), typeof(bool), typeof(PersonalFolders), new PropertyMetadata(false));

        /// <summary>
        /// Typed as the non-generic ICollection, so any array or list can be assigned; it is null
        /// until set.
        /// </summary>
        public static readonly DependencyProperty ToolItemsProperty = DependencyProperty.Register(nameof(ToolItems), typeof(ICollection), typeof(PersonalFolders), new PropertyMetadata(null));

        public PersonalFolders()
        {
            InitializeComponent();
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
        /// A new ActionCommand is built on every read. ProBadgeOrigin is read only when the command
        /// runs, so the latest origin value is sent. The command parameter is ignored.
        /// </summary>
        public ICommand ProBadgeCommand => new ActionCommand(obj =>
        {
            Messenger.Default.Send(new ShowUpgradeNowMessage
            {
                Origin = this.ProBadgeOrigin,
            });
        });

        /// <summary>
        /// With ShowProBadge true, the click is diverted to ProBadgeCommand and Command is not
        /// invoked for it. With it false, Command executes with null.
        /// </summary>
        public ICommand ButtonCommand => new ActionCommand(() =>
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

        /// <summary>
        /// Plain CLR wrapper over ToolItemsProperty; XAML bindings go through the dependency
        /// property, not through this accessor.
        /// </summary>
        public ICollection ToolItems
        {
            get => (ICollection)GetValue(ToolItemsProperty);
            set => SetValue(ToolItemsProperty, value);
        }
    }
}
