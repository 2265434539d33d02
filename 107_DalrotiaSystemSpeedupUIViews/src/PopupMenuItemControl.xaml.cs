/*
 * Declares the bindable values of one popup menu item, covering its text, command and checked
 * state, an optional badge with its own command and text, and a reference to a parent menu button.
 * None of the dependency properties has a change callback, so setting one runs no code in this
 * class. The values are only stored in the dependency property system for the control's markup and
 * bindings to read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Dalrotia.SystemSpeedup.UI.ViewModels.Behavior;

namespace Dalrotia.SystemSpeedup.UI.Views
{
	/// <summary>
	/// Interaction logic for PopupMenuItemControl.xaml
	/// </summary>
    public partial class PopupMenuItemControl : UserControl
    {
        /// <summary>
        /// WPF reads and writes these through GetValue and SetValue directly when binding or
        /// parsing markup, so logic added to a wrapper would be skipped; each registered name must
        /// match its wrapper name.
        /// </summary>
        public string ObjectName
        {
            get { return (string)GetValue(ObjectNameProperty); }
            set { SetValue(ObjectNameProperty, value); }
        }

        public ICommand MenuCommand
        {
            get { return (ICommand)GetValue(MenuCommandProperty); }
            set { SetValue(MenuCommandProperty, value); }
        }

        public bool MenuChecked
        {
            get { return (bool)GetValue(MenuCheckedProperty); }
            set { SetValue(MenuCheckedProperty, value); }
        }
		
        public string MenuText
        {
            get { return (string)GetValue(MenuTextProperty); }
            set { SetValue(MenuTextProperty, value); }
        }
		
        public ICommand ProBadgeCommand
        {
            get { return (ICommand)GetValue(ProBadgeCommandProperty); }
            set { SetValue(ProBadgeCommandProperty, value); }
        }

        public string ProBadgeText
        {
            get { return (string)GetValue(ProBadgeTextProperty); }
            set { SetValue(ProBadgeTextProperty, value); }
        }
		
        public bool ShowProBadge
        {
            get { return (bool)GetValue(ShowProBadgeProperty); }
            set { SetValue(ShowProBadgeProperty, value); }
        }

        /// <summary>
        /// Typed as object, so any value is accepted; its default is null.
        /// </summary>
        public object ParentMenuBtn
        {
            get { return GetValue(ParentMenuBtnProperty); }
            set { SetValue(ParentMenuBtnProperty, value); }
        }

        public static readonly DependencyProperty ObjectNameProperty =
            DependencyProperty.Register("ObjectName", typeof(string), typeof(PopupMenuItemControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Registered without metadata, so the command defaults to null until something sets it.
        /// </summary>
        public static readonly DependencyProperty MenuCommandProperty =
            DependencyProperty.Register("MenuCommand", typeof(ICommand), typeof(PopupMenuItemControl));

        public static readonly DependencyProperty MenuCheckedProperty =
            DependencyProperty.Register("MenuChecked", typeof(bool), typeof(PopupMenuItemControl), new PropertyMetadata(false));

        public static readonly DependencyProperty MenuTextProperty =
            DependencyProperty.Register("MenuText", typeof(string), typeof(PopupMenuItemControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ParentMenuBtnProperty =
            DependencyProperty.Register("ParentMenuBtn", typeof(object), typeof(PopupMenuItemControl));
		
        public static readonly DependencyProperty ProBadgeCommandProperty =
            DependencyProperty.Register("ProBadgeCommand", typeof(ICommand), typeof(PopupMenuItemControl));

        public static readonly DependencyProperty ProBadgeTextProperty =
            DependencyProperty.Register("ProBadgeText", typeof(string), typeof(PopupMenuItemControl), new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to false, so the badge flag stays off unless set.
        /// </summary>
        public static readonly DependencyProperty ShowProBadgeProperty =
            DependencyProperty.Register("ShowProBadge", typeof(bool), typeof(PopupMenuItemControl), new PropertyMetadata(false));

        /// <summary>Initializes a new instance of the PopupMenuItemControl class.</summary>
        public PopupMenuItemControl()
        {
            this.InitializeComponent();
        }
        
    }
}
