/*
 * Drives the hover behaviour of a menu bar's submenus. Entering the tools radio button sets
 * _openMenuPopup and, after a 150 ms delay, checks the btnTools toggle if the flag is still set.
 * Leaving the popup sets _closeMenuPopup and, after 800 ms, unchecks the toggle held in the grid's
 * Tag unless the pointer came back. The delayed steps post their work to the application
 * dispatcher, so the flags and timestamp are read on the UI thread. Other handlers uncheck the
 * parent toggle when a submenu item is clicked or the popup closes, and position popups against
 * their buttons when they open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using Dalrotia.SystemSpeedup.Core.Common.Library;
using Dalrotia.SystemSpeedup.UI.Common;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for MenuBar.xaml
    /// </summary>
    public partial class MenuBar : UserControl
    {
        public MenuBar()
        {
            InitializeComponent();
        }

        #region SUBMENU BUTTONS

        /// <summary>
        /// The clicked item's Tag holds its parent toggle button, which is unchecked once a choice
        /// is made.
        /// </summary>
        private void SubmenuBtn_OnClick(object sender, RoutedEventArgs e)
        {
            var submenuBtn = sender as RadioButton;
            if (submenuBtn == null) return;

            var btnParent = submenuBtn.Tag as ToggleButton;
            if (btnParent != null)
            {
                btnParent.IsChecked = false;
            }
        }

        /// <summary>
        /// Keeps the parent toggle in step when the popup closes by any other route.
        /// </summary>
        private void PopupSubmenu_OnClosed(object sender, EventArgs e)
        {
            var popupSubmenu = sender as Popup;
            if (popupSubmenu == null) return;

            var btnParent = popupSubmenu.Tag as ToggleButton;
            if (btnParent != null)
            {
                btnParent.IsChecked = false;
            }
        }

        #endregion

        #region Tools - Open/Close Submenu

        /// <summary>
        /// Shared between the mouse handlers and the delayed dispatcher callbacks: clearing a flag
        /// cancels a pending open or close.
        /// </summary>
        private bool _openMenuPopup;
        private bool _closeMenuPopup;
        private DateTime _timeMouseMenuLeave;

        private void radioBtnTools_MouseEnter(object sender, MouseEventArgs e)
        {
            // open popup submenu
            _openMenuPopup = true;

            // The delay lets a quick pass over the button go by without opening anything: a
            // MouseLeave or a button press within 150 ms clears the flag, and the callback then
            // does nothing.
            TaskFactory.Start("OpenMenuPopup", () =>
            {
                Thread.Sleep(150);

                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (_openMenuPopup)
                    {
                        var radioBtnSender = sender as RadioButton;
                        if (radioBtnSender == null) return;

                        // FindLogicalNode searches the radio button's logical subtree by name, so
                        // btnTools must sit inside it.
                        var btnTools = LogicalTreeHelper.FindLogicalNode(radioBtnSender, "btnTools") as ToggleButton;
                        if (btnTools != null)
                        {
                            btnTools.IsChecked = true;
                        }
                    }
                }));
            });
        }

        private void radioBtnTools_MouseLeave(object sender, MouseEventArgs e)
        {
            _openMenuPopup = false;
        }

        private void btnTools_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _openMenuPopup = false;
        }

        private void popupSubmenu_MouseEnter(object sender, MouseEventArgs e)
        {
            // keep open popup submenu
            _closeMenuPopup = false;
        }

        private void popupSubmenu_MouseLeave(object sender, MouseEventArgs e)
        {
            // The timestamp lets each delayed callback tell whether a later leave happened.
            _timeMouseMenuLeave = DateTime.Now;

            // close popup submenu
            _closeMenuPopup = true;
            TaskFactory.Start("CloseMenuPopup", () =>
            {
                try
                {
                    Thread.Sleep(800);
                    if (Application.Current == null || Application.Current.Dispatcher == null)
                    {
                        return;
                    }

                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        // Closes only if the pointer has not re-entered and at least 800 ms have
                        // passed since the latest leave. Example: leave at 0 ms, re-enter at 300,
                        // leave at 500; the first callback, near 800 ms, sees the latest leave at
                        // 500 and skips, and the second, near 1300 ms, closes.
                        if (_closeMenuPopup && (DateTime.Now - TimeSpan.FromMilliseconds(800) >= _timeMouseMenuLeave))
                        {
                            var gridSender = sender as Grid;
                            if (gridSender == null || gridSender.Tag == null) return;

                            var popupSubmenu = gridSender.Tag as ToggleButton;
                            if (popupSubmenu != null)
                            {
                                popupSubmenu.IsChecked = false;
                            }
                        }
                    }));
                }
                catch (Exception) { }
            });
        }

        private void PopupSubmenu_OnOpened(object sender, EventArgs e)
        {
            var popSubmenu = sender as Popup;
            if (popSubmenu == null) return;

            var gridBtnTools = VisualTreeHelper.GetParent(popSubmenu) as Grid;
            var popupContent = LogicalTreeHelper.FindLogicalNode(popSubmenu, "popupSubmenuContent") as Grid;
            if (gridBtnTools == null) return;

            var btnTools = LogicalTreeHelper.FindLogicalNode(gridBtnTools, "btnTools") as ToggleButton;
            if (popupContent != null && btnTools != null)
            {
                // Each offset is half the content size minus half the button size: content 200
                // wide and a button 40 wide give 100 − 20 = 80.
                popSubmenu.HorizontalOffset = popupContent.ActualWidth / 2 - btnTools.ActualWidth / 2;
                popSubmenu.VerticalOffset = popupContent.ActualHeight / 2 - btnTools.ActualHeight / 2;
            }
        }

        private void PopupLangs_OnOpened(object sender, EventArgs e)
        {
            var popLangs = sender as Popup;
            if (popLangs == null) return;

            var gridBtnLangs = VisualTreeHelper.GetParent(popLangs) as Grid;
            var popupContent = LogicalTreeHelper.FindLogicalNode(popLangs, "popupLangsContent") as Grid;
            if (gridBtnLangs == null) return;

            var btnLangs = LogicalTreeHelper.FindLogicalNode(gridBtnLangs, "btnLangs") as ToggleButton;
            if (popupContent != null && btnLangs != null)
            {
                // Same arithmetic as the tools popup, but the horizontal offset is negated, so the
                // same sizes give −80.
                popLangs.HorizontalOffset = -popupContent.ActualWidth / 2 + btnLangs.ActualWidth / 2;
                popLangs.VerticalOffset = popupContent.ActualHeight / 2 - btnLangs.ActualHeight / 2;
            }
        }

        private void PopupSubmenu_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops it from reaching elements further along its route.
            e.Handled = true;
        }

        #endregion
    }
}
