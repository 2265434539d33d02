/*
 * Rotates a set of popup radio buttons so that one shows at a time, advancing every 2.5 seconds
 * while the parent window is active. Each RadioButton registers itself as it loads. The first
 * registration finds the enclosing Window, hooks its move, resize and activation events, and
 * starts the timer. Deactivating the window saves the checked index and unchecks every button, and
 * activating it restores that index. Hovering an icon pauses the rotation and shows the popup
 * whose Tag matches the icon's character. Unloading unhooks everything, so the next load sets up
 * from scratch.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Dalrotia.PrivacyPal.UI.Common;
using Dalrotia.PrivacyPal.UI.Views.User_Controls;
using Microsoft.Practices.Unity;
using System;
using System.Collections.Generic;

namespace Dalrotia.PrivacyPal.UI.Views
{
    public partial class CleanDone : UserControl, IHasDataContext
    {
        #region private members
        
        /// <summary>
        /// Guards the one-time setup in popupHelper_Loaded. Unloading resets it, so a reloaded
        /// control sets up again.
        /// </summary>
        private bool _initialized;
        /// <summary>
        /// Popup buttons in the order they loaded. The rotation order and the index saved on
        /// deactivation both refer to this order.
        /// </summary>
        private List<RadioButton> _popups;
        private DispatcherTimer _dispatcherTimer;
        /// <summary>
        /// The last popup reported by popup_Opened, which gets nudged when the window moves or
        /// resizes.
        /// </summary>
        private Popup _openPopup;
        private Window _parentWindow;
        /// <summary>
        /// Index of the popup that was checked when the window was last deactivated, restored on
        /// activation.
        /// </summary>
        private int _visiblePopupIndex;
        #endregion

        [Dependency]
        public IUnityContainer Container { set { this.SetDataContext(value); } }
        public CleanDone()
        {
            InitializeComponent();
        }

        private void popupHelper_Loaded(object sender, RoutedEventArgs e)
        {
            // Each Loaded call appends its sender. After an unload clears the list, it is rebuilt
            // as the buttons load again.
            if (_popups == null)
                _popups = new List<RadioButton>();
            _popups.Add(sender as RadioButton);
            if (!_initialized)
            {
                _initialized = true;
                _visiblePopupIndex = 0;
                _parentWindow = FindParent<Window>(sender as RadioButton);
                _parentWindow.LocationChanged += Window_LocationChanged;
                _parentWindow.SizeChanged += Window_SizeChanged;
                _parentWindow.Deactivated += Window_Deactivated;
                _parentWindow.Activated += Window_Activated;

                _dispatcherTimer = new DispatcherTimer();
                _dispatcherTimer.Tick += PopupTimer_Tick;
                // Arguments are days, hours, minutes, seconds and milliseconds, which gives a 2.5
                // second rotation interval.
                _dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 2, 500);
                //emulate a first tick so that the first popup gets open again in case it was the first open
                PopupTimer_Tick(_dispatcherTimer, EventArgs.Empty);
                _dispatcherTimer.Start();
            }
        }

        private void PopupTimer_Tick(object sender, EventArgs e)
        {
            // While the window is inactive, nothing is shown and the rotation does not advance.
            // The manual first tick also ends here if the window is not yet active.
            if (_parentWindow != null && _parentWindow.IsActive == false)
            {
                foreach (RadioButton button in _popups)
                {
                    button.IsChecked = false;
                }
                return;
            }
            bool foundVisible = false;
            // Moves from the first checked button to the next one, wrapping to index 0. With three
            // popups and index 2 checked, i becomes 3, which is not below the count, so popup 0
            // gets checked.
            for (int i = 0; i < _popups.Count; i++)
            {
                if (_popups[i].IsChecked == true)
                {
                    _popups[i].IsChecked = false;
                    if (++i < _popups.Count)
                    {
                        _popups[i].IsChecked = true;
                        foundVisible = true;
                        break;
                    }
                    _popups[0].IsChecked = true;
                    foundVisible = true;
                    break;
                }
            }
            // When no button is checked, for example on the first tick, the rotation starts at
            // popup 0.
            if (!foundVisible)
            {
                _popups[0].IsChecked = true;
            }
        }

        private void RepositionPopup()
        {
            // Null until some popup has opened.
            if (_openPopup == null)
                return;
            //changing the offset of the popup by one pixel and then back again 
            //causes it to remember its position info and start behaving when moving/resizing the parent window
            var offset = _openPopup.HorizontalOffset;
            _openPopup.HorizontalOffset += 1;
            _openPopup.HorizontalOffset = offset;        
        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
            RepositionPopup();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RepositionPopup();
        }

        private void Window_Deactivated(object sender, EventArgs e)
        {
            // Stops the rotation and hides all popups. If none was checked, _visiblePopupIndex
            // keeps its previous value.
            _dispatcherTimer.IsEnabled = false;
            if (_popups == null)
                return;
            for (int i = 0; i < _popups.Count; i++)
            {
                if (_popups[i].IsChecked == true)
                    _visiblePopupIndex = i;
                _popups[i].IsChecked = false;
            }
        }

        private void Window_Activated(object sender, EventArgs e)
        {
            _dispatcherTimer.IsEnabled = true;
            // Skips restoring when no popups have loaded or the saved index falls outside the
            // list.
            if (_popups == null || _visiblePopupIndex >= _popups.Count)
               return;
            _popups[_visiblePopupIndex].IsChecked = true;
            
        }
        /// <summary>
        /// Walks up the visual tree one parent at a time and returns the nearest ancestor of type
        /// T. Returns null when it reaches the root without a match.
        /// </summary>
        private T FindParent<T>(DependencyObject child)
             where T : DependencyObject
        {

            //get parent item
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            //we've reached the end of the tree
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for
            T parent = parentObject as T;
            if (parent != null)
                return parent;

            //use recursion to proceed with next level
            return FindParent<T>(parentObject);
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unhooks the window events so that a later load does not subscribe a second set of
            // handlers alongside the first.
            if (_parentWindow != null)
            {
                _parentWindow.LocationChanged -= Window_LocationChanged;
                _parentWindow.SizeChanged -= Window_SizeChanged;
                _parentWindow.Deactivated -= Window_Deactivated;
                _parentWindow.Activated -= Window_Activated;
            }
            if (_dispatcherTimer != null)
                _dispatcherTimer.Stop();
            _initialized = false;
            _visiblePopupIndex = 0;
            _popups = null;
            _parentWindow = null;
        }

        private void icon_MouseEnter(object sender, MouseEventArgs e)
        {
            PulsatingIcon item = sender as PulsatingIcon;
            if (item == null)
                return;
            // Stopping the timer keeps the hovered popup up until the mouse leaves.
            // icon_MouseLeave restarts the timer, and the next tick moves on from the hovered
            // popup.
            _dispatcherTimer.Stop();
            foreach (RadioButton popup in _popups)
            {
                // Only buttons whose Tag holds a char take part; the others keep their current
                // state.
                if (popup.Tag is char)
                {
                    if ((char) popup.Tag == item.Icon)
                    {
                        popup.IsChecked = true;
                    }
                    else
                    {
                        popup.IsChecked = false;
                    }
                }
            }
        }

        private void icon_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_dispatcherTimer != null)
                _dispatcherTimer.Start();
        }


        private void popup_Opened(object sender, EventArgs e)
        {
            // Kept so RepositionPopup can nudge this popup when the window moves or resizes.
            _openPopup = sender as Popup;
            if (_openPopup == null)
                return;
            var _parentTarget = _openPopup.PlacementTarget as FrameworkElement;
            var _popupChild = _openPopup.Child as FrameworkElement;
            if (_parentTarget == null || _popupChild == null)
                return;
            // Both offsets come from rendered sizes. A 200-wide child over a target with a left
            // margin of 40 gives -100 + 20 = -80. A 100-high child over a 40-high target gives a
            // vertical offset of 50 + 20 = 70.
            _openPopup.HorizontalOffset = ( - _popupChild.ActualWidth / 2 + _parentTarget.Margin.Left / 2);
            _openPopup.VerticalOffset = _popupChild.ActualHeight / 2 + _parentTarget.ActualHeight / 2;
        }
    }
}
