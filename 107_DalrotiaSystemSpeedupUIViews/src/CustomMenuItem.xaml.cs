using System.Windows;
using System.Windows.Controls;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for CustomMenuItem.xaml
    /// </summary>
    public partial class CustomMenuItem : MenuItem
    {
        // Using a DependencyProperty as the backing store for MenuIcon.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MenuIconProperty =
            DependencyProperty.Register("MenuIcon", typeof(string), typeof(CustomMenuItem),
            new PropertyMetadata(""));

        /// <summary>
        /// Icon string for the menu item template; empty when not set.
        /// </summary>
        public string MenuIcon
        {
            get { return (string)GetValue(MenuIconProperty); }
            set { SetValue(MenuIconProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ActionText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ActionTextProperty =
            DependencyProperty.Register("ActionText", typeof(string), typeof(CustomMenuItem),
            new PropertyMetadata("Action"));

        /// <summary>
        /// Shows the text "Action" unless a value is assigned.
        /// </summary>
        public string ActionText
        {
            get { return (string)GetValue(ActionTextProperty); }
            set { SetValue(ActionTextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ShowProBadge.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ShowProBadgeProperty =
            DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(CustomMenuItem),
            new PropertyMetadata(true));

        /// <summary>
        /// Defaults to true, so the paid-feature badge is visible unless turned off. ShortTool
        /// defaults to false.
        /// </summary>
        public bool ShowProBadge
        {
            get { return (bool)GetValue(ShowProBadgeProperty); }
            set { SetValue(ShowProBadgeProperty, value); }
        }

        public CustomMenuItem()
        {
            InitializeComponent();
        }
    }
}
