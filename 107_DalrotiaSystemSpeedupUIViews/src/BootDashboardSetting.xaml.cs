/*
 * Defines a dashboard row for an on/off setting. Its title, description, switch automation id,
 * checked state, icon glyph and pro badge settings are dependency properties for the XAML to bind.
 * The wrappers below only forward to GetValue and SetValue, and ProBadgeText is read from
 * Localization on each access. It mirrors BootDashboardButton, but has a checked state in place of
 * a command and button text.
 */
using Dalrotia.SystemSpeedup.UI.Resources.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Views {

    public partial class BootDashboardSetting : UserControl {

        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(BootDashboardSetting), new PropertyMetadata("Title of Setting"));
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register("Description", typeof(string), typeof(BootDashboardSetting), new PropertyMetadata("Description text of the setting. This text can go over multiple lines and will wrap automatically"));
        /// <summary>
        /// The default here is a sentence of text, not an empty string. An instance that never sets
        /// SwitchAutomationId carries that sentence as its id.
        /// </summary>
        public static readonly DependencyProperty SwitchAutomationIdProperty = DependencyProperty.Register("SwitchAutomationId", typeof(string), typeof(BootDashboardSetting), new PropertyMetadata("SwitchAutomationId text of the setting. This text can go over multiple lines and will wrap automatically"));
        /// <summary>
        /// IsChecked is registered with plain PropertyMetadata, without the BindsTwoWayByDefault
        /// option. A binding on it is therefore one-way unless the host asks for TwoWay.
        /// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(BootDashboardSetting), new PropertyMetadata(false));
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon", typeof(char), typeof(BootDashboardSetting), new PropertyMetadata('U'));
        public static readonly DependencyProperty ShowProBadgeProperty = DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(BootDashboardSetting), new PropertyMetadata(true));
        public static readonly DependencyProperty ProBadgeCommandProperty = DependencyProperty.Register("ProBadgeCommand", typeof(ICommand), typeof(BootDashboardSetting), new PropertyMetadata(null));

        public BootDashboardSetting() {
            InitializeComponent();
        }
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

        public string SwitchAutomationId
        {
            get { return (string)GetValue(SwitchAutomationIdProperty); }
            set { SetValue(SwitchAutomationIdProperty, value); }
        }

        /// <summary>
        /// When a binding changes the value through SetValue, it skips this setter, so nothing
        /// placed here runs when the bound source changes.
        /// </summary>
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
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
        /// Returns the localized text each time it is read. No change notification is raised, so a
        /// binding keeps the value it first read.
        /// </summary>
        public string ProBadgeText => Localization.ProBadgeText;
    }
}
