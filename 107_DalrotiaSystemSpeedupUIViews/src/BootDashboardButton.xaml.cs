/*
 * Defines a reusable dashboard button. Its title, description, button text, automation id, icon
 * glyph, command and pro badge settings are dependency properties that the control's XAML can bind
 * to. Each CLR property below only wraps GetValue and SetValue on its registered field, and
 * ProBadgeText reads a localized string each time it is accessed. The defaults given in each
 * PropertyMetadata apply until a host sets or binds a value.
 */
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Views {

    public partial class BootDashboardButton : UserControl {

        /// <summary>
        /// These default strings are shared by every instance that leaves Title or Description
        /// unset or unbound.
        /// </summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(BootDashboardButton), new PropertyMetadata("Title of Setting"));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(BootDashboardButton), new PropertyMetadata("Description text of the setting. This text can go over multiple lines and will wrap automatically"));
        /// <summary>
        /// Command has a null default, so nothing is attached to it until a host sets or binds one.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(BootDashboardButton), new PropertyMetadata(null));
        public static readonly DependencyProperty ButtonTextProperty = DependencyProperty.Register("ButtonText", typeof(string), typeof(BootDashboardButton), new PropertyMetadata("ButtonText"));
        public static readonly DependencyProperty ButtonAutomationIdProperty = DependencyProperty.Register("ButtonAutomationId", typeof(string), typeof(BootDashboardButton), new PropertyMetadata("ButtonAutomationId"));
        /// <summary>
        /// Icon holds a single char rather than a string, and its default is 'U'.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(char), typeof(BootDashboardButton), new PropertyMetadata('U'));
        /// <summary>
        /// ShowProBadge starts as true for every instance, so a host has to set false explicitly.
        /// </summary>
        public static readonly DependencyProperty ShowProBadgeProperty = DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(BootDashboardButton), new PropertyMetadata(true));
        public static readonly DependencyProperty ProBadgeCommandProperty = DependencyProperty.Register("ProBadgeCommand", typeof(ICommand), typeof(BootDashboardButton), new PropertyMetadata(null));

        public BootDashboardButton() {
            InitializeComponent();
        }
        /// <summary>
        /// WPF bindings and styles call SetValue directly and do not go through these wrappers. Any
        /// logic added to a setter here would therefore not run for bound values.
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public string Description
        {
            get { return (string)GetValue(DescriptionProperty); }
            set { SetValue(DescriptionProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set { SetValue(ButtonTextProperty, value); }
        }

        public string ButtonAutomationId
        {
            get { return (string)GetValue(ButtonAutomationIdProperty); }
            set { SetValue(ButtonAutomationIdProperty, value); }
        }

        public char Icon
        {
            get { return (char)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool ShowProBadge {
            get
            {
                return (bool) GetValue(ShowProBadgeProperty);
            }
            set
            {
                SetValue(ShowProBadgeProperty, value);
            }
        }

        public ICommand ProBadgeCommand {
            get
            {
                return (ICommand)GetValue(ProBadgeCommandProperty);
            }
            set
            {
                SetValue(ProBadgeCommandProperty, value);
            }
        }

        /// <summary>
        /// This is not a dependency property and raises no change notification. It returns the
        /// current Localization.ProBadgeText each time it is read.
        /// </summary>
        public string ProBadgeText => Localization.ProBadgeText;
    }
}
