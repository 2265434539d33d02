/*
 * Spins the control's content continuously as a waiting indicator, starting the animation on
 * construction except in a designer.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for WaitingArrowControl.xaml
    /// </summary>
    public partial class WaitingArrowControl : UserControl
    {
        /// <summary>
        /// Sets both the spin direction and the mirroring: -1 takes the angle to -360, which is
        /// counterclockwise, and flips the content horizontally.
        /// </summary>
        private const int RotatingDirection = -1;

        public WaitingArrowControl()
        {
            InitializeComponent();
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                StartAnimation();
            }
        }

        private void StartAnimation()
        {
            // Each two-second cycle animates from the starting angle of 0 to -360 degrees and
            // repeats forever.
            var animation = new DoubleAnimation(
                360 * WaitingArrowControl.RotatingDirection,
                new Duration(TimeSpan.FromSeconds(2)))
            {
                RepeatBehavior = RepeatBehavior.Forever
            };
            // The group applies the mirror before the rotation, both about the centre set by
            // RenderTransformOrigin (0.5, 0.5).
            var arrowTransform = new TransformGroup();
            var scaleTransform = new ScaleTransform(WaitingArrowControl.RotatingDirection, 1);
            var rotateTransform = new RotateTransform();
            arrowTransform.Children.Add(scaleTransform);
            arrowTransform.Children.Add(rotateTransform);
            this.RenderTransform = arrowTransform;
            this.RenderTransformOrigin = new Point(0.5, 0.5);
            rotateTransform.BeginAnimation(RotateTransform.AngleProperty, animation);
        }
    }
}
