/*
 * Adjusts a control's look and motion through two flags. Turning PopupView on enlarges the title
 * and adds space above it; turning Animated on starts an endless spin of the rotateTransform
 * element. Both callbacks act only on a change to true, so setting a flag back to false leaves the
 * title or the animation as it was.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for RestartCounterControl.xaml
    /// </summary>
    public partial class RestartCounterControl : UserControl
    {
        public bool PopupView
        {
            get { return (bool)GetValue(PopupViewProperty); }
            set { SetValue(PopupViewProperty, value); }
        }

        public bool Animated
        {
            get { return (bool)GetValue(AnimatedProperty); }
            set { SetValue(AnimatedProperty, value); }
        }

        public static readonly DependencyProperty PopupViewProperty =
            DependencyProperty.Register(
            "PopupView",
            typeof(bool),
            typeof(RestartCounterControl),
            new PropertyMetadata(false, changedPopupView));

        public static readonly DependencyProperty AnimatedProperty =
            DependencyProperty.Register(
            "Animated",
            typeof(bool),
            typeof(RestartCounterControl),
            new PropertyMetadata(false, changedAnimated));

        /// <summary>
        /// With PopupView true the title gets font size 18 and a 30-unit top margin.
        /// </summary>
        private static void changedPopupView(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                RestartCounterControl ctrl = (RestartCounterControl)obj;
                if ((bool)args.NewValue)
                {
                    ctrl.txtTitle.FontSize = 18;
                    ctrl.txtTitle.Margin = new Thickness(0, 30, 0, 0);
                }
            }
        }

        /// <summary>
        /// The callback fires only on change, so setting Animated to true again while it is already
        /// true does not restart the spin.
        /// </summary>
        private static void changedAnimated(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                RestartCounterControl ctrl = (RestartCounterControl)obj;
                if ((bool)args.NewValue)
                {
                    ctrl.StartAnimation();
                }
            }
        }

        public RestartCounterControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Start the animation
        /// </summary>
        private void StartAnimation()
        {
            // Each one-second cycle turns the angle to 630 degrees, one full turn plus 270,
            // slowing toward the end under the ease-out. With no From given, each repeat starts
            // again from the transform's unanimated angle.
            DoubleAnimation animation = new DoubleAnimation(630, new Duration(TimeSpan.FromSeconds(1)));
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.EasingFunction = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
    }
}
