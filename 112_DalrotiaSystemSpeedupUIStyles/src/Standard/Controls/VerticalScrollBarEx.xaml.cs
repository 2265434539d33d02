/*
 * Expands and collapses the scroll bar's parts with storyboards as the mouse enters and leaves.
 * Entering starts a task that runs the grid's ExpandStoryboard on the application dispatcher.
 * Leaving starts a task that waits two seconds and then runs both hide storyboards, unless the
 * mouse has come back in the meantime. The handlers share three flags: _showCurrently records
 * where the mouse last was, _isShown records whether the bar is expanded, and each task field
 * blocks a second task of its kind while it is non-null. Storyboards are read from the sender's
 * resources, so the sender must be a Grid that holds them.
 */
using Dalrotia.SystemSpeedup.Core.Common.Library;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TaskFactory = Dalrotia.SystemSpeedup.Core.Common.Library.TaskFactory;

namespace Dalrotia.SystemSpeedup.UI.Styles.Standard.Controls
{
    /// <summary>
    /// Interaction logic for VerticalScrollBarEx.xaml
    /// </summary>
    public partial class VerticalScrollBarEx : ScrollBar
    {
        #region Fields

        private Task _showThread;
        private Task _hideThread;

        private bool _isShown;
        private bool _showCurrently;
        #endregion
        

        #region Constructor
        public VerticalScrollBarEx()
        {
            InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void ScrollBar_MouseEnter(object sender, MouseEventArgs e)
        {
            _showCurrently = true;

            // Skips when an expand task is pending or the bar is already expanded, so repeated
            // entries don't restart the storyboard.
            if (_showThread != null || _isShown)
                return;

            _showThread = TaskFactory.Start("ScrollBar_MouseEnterTask", () =>
            {
                  Application.Current.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                var grid = (Grid) sender;
                                var buttonsStoryboard = grid.Resources["ExpandStoryboard"] as Storyboard;
                                buttonsStoryboard.Begin();
                            }
                            catch (Exception)
                            {
                            }
                        });

                _isShown = true;
                _showThread = null;
            }, null);
        }

        private void ScrollBar_MouseLeave(object sender, MouseEventArgs e)
        {
            _showCurrently = false;
            if (_hideThread != null)
                return;

            _hideThread = TaskFactory.Start("ScrollBar_MouseLeaveTask", () =>
            {
                    Thread.Sleep(2000);

                    // The mouse re-entered during the wait, so the hide is cancelled and the bar
                    // stays expanded.
                    if (_showCurrently)
                    {
                        _hideThread = null;
                        return;
                    }
                    Application.Current.Dispatcher.Invoke(() =>
                   {
                       try
                       {
                           // If a storyboard is missing, as yields null and Begin throws; that
                           // exception and any failed cast are swallowed here.
                           var grid = (Grid)sender;
                           var hideButtonsStoryboard = grid.Resources["HideButtonsStoryboard"] as Storyboard;
                           var hideTrackStoryboard = grid.Resources["HideTrackStoryboard"] as Storyboard;
                           hideButtonsStoryboard.Begin();
                           hideTrackStoryboard.Begin();
                       }
                       catch (Exception)
                       {
                       }
                   });

                _isShown = false;
                _hideThread = null;
            }, null);
        }
        #endregion
    }
}
