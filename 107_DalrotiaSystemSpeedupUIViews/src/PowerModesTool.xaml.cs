/*
 * A slider control that turns a chosen power mode value into one of two actions: the host's
 * Command with the value as its parameter, or an upgrade message. Changes arrive by two paths. A
 * thumb drag reports once, on DragCompleted, while a click on the track reports through
 * ValueChanged. The _dragStarted flag keeps the intermediate ValueChanged events of a drag from
 * being handled. The extreme values -2 and 2 are held back from Command while ShowProBadge is set.
 */
using Dalrotia.SystemSpeedup.UI.Common;
using Microsoft.Expression.Interactivity.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    public partial class PowerModesTool : UserControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            nameof(Command), typeof(ICommand), typeof(PowerModesTool), new PropertyMetadata(null));

        public static readonly DependencyProperty ProBadgeOriginDetailProperty = DependencyProperty.Register(
            nameof(ProBadgeOriginDetail), typeof(ShowUpgradeNowMessageOriginDetail), typeof(PowerModesTool), new PropertyMetadata(default(ShowUpgradeNowMessageOriginDetail)));

        public static readonly DependencyProperty ShowProBadgeProperty = DependencyProperty.Register(
            nameof(ShowProBadge), typeof(bool), typeof(PowerModesTool), new PropertyMetadata(false));

        /// <summary>
        /// True between DragStarted and DragCompleted; while it is set, ValueChanged ignores every
        /// change.
        /// </summary>
        private bool _dragStarted;

        public PowerModesTool()
        {
            InitializeComponent();
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public ShowUpgradeNowMessageOriginDetail ProBadgeOriginDetail
        {
            get { return (ShowUpgradeNowMessageOriginDetail)GetValue(ProBadgeOriginDetailProperty); }
            set { SetValue(ProBadgeOriginDetailProperty, value); }
        }

        public bool ShowProBadge
        {
            get { return (bool)GetValue(ShowProBadgeProperty); }
            set { SetValue(ShowProBadgeProperty, value); }
        }

        /// <summary>
        /// The origin is always BatteryOptimizationCard; only the detail comes from
        /// ProBadgeOriginDetail.
        /// </summary>
        public ICommand ProBadgeCommand => new ActionCommand(obj =>
        {
            Messenger.Default.Send(new ShowUpgradeNowMessage
            {
                Origin = ShowUpgradeNowMessageOrigin.BatteryOptimizationCard,
                OriginDetail = ProBadgeOriginDetail
            });
        });

        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            _dragStarted = true;
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Reads the slider's final Value before clearing the flag, so this single call stands
            // in for all the ValueChanged events raised during the drag.
            HandleChangedPowerMode(((Slider)sender).Value);
            _dragStarted = false;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Drag completed is not the only event running when we stop to use the thumb. When we click to
            // a value on the box's bounds without drag the thumb, it also triggers the PropertyChange event.
            if (_dragStarted)
            {
                return;
            }

            HandleChangedPowerMode(e.NewValue);
            _dragStarted = false;
        }

        private void HandleChangedPowerMode(double powerModeValue)
        {
            // Example: with ShowProBadge true, a value of 2 or -2 sends the upgrade message and
            // Command is not called. A value of 1, or any value while the badge is off, runs
            // Command with that value, as in Command.Execute(1.0). The comparison is exact double
            // equality, so only values that land exactly on -2 or 2 are caught.
            if (this.ShowProBadge && (powerModeValue == -2 || powerModeValue == 2))
            {
                this.ProBadgeCommand?.Execute(null);
            }
            else
            {
                this.Command?.Execute(powerModeValue);
            }
        }
    }
}
