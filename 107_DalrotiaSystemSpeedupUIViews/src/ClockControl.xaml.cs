/*
 * Draws a round gauge whose outer arc sweeps to a time value, with the arc's color and the overlay
 * texts showing how that value compares with earlier and bounding times. Callers set dependency
 * properties, and each change callback adjusts text blocks and visibility. Most callbacks then
 * call UpdateClockLook, which picks the arc color through GetTimeBrush and GetBootRate and
 * animates the arc end angle from GetAngle. IsMeasuring runs a looping sweep storyboard, kept in
 * _storyboard until measuring is turned off, and IsImproved switches the face to a checkmark view.
 * Tick marks are drawn once in the constructor around a fixed center.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Markup;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// ClockControl.xaml componentii logici de interactiune
    /// </summary>
    public partial class ClockControl : System.Windows.Controls.UserControl, IComponentConnector
    {
        #region Enums

        /// <summary>
        /// Three-level rating read only by GetTimeBrush: Good maps to green, Medium to orange and
        /// Bad to red.
        /// </summary>
        private enum BootRate
        {
            Good,
            Medium,
            Bad
        }

        #endregion

        #region Static Fields

        /// <summary>
        /// Its callback copies the new value into txtSubtitle, while the SubTitle wrapper below
        /// reads and writes txtSubtitle directly instead of going through this property.
        /// </summary>
        public static readonly DependencyProperty SubTitleProperty = DependencyProperty.Register(
            nameof(SubTitle),
            typeof(string),
            typeof(ClockControl),
            new PropertyMetadata(string.Empty, ClockControl.changedSubTitle));

        /// <summary>
        /// Changes made through this property, such as bindings or SetValue, run
        /// changedCurrentTime, which fills txtCurrentTime and redraws. The CurrentTime wrapper only
        /// touches the text block, so it does not raise that callback.
        /// </summary>
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register(
            nameof(CurrentTime),
            typeof(double),
            typeof(ClockControl),
            new PropertyMetadata(0.0, ClockControl.changedCurrentTime));

        public static readonly DependencyProperty LastOptimizedTimeProperty = DependencyProperty.Register(
            nameof(LastOptimizedTime),
            typeof(double),
            typeof(ClockControl),
            new PropertyMetadata(0.0, ClockControl.changedLastOptimizedTime));

        public static readonly DependencyProperty LastNotOptimizedTimeProperty = DependencyProperty.Register(
            nameof(LastNotOptimizedTime),
            typeof(double),
            typeof(ClockControl),
            new PropertyMetadata(0.0, ClockControl.changedLastNotOptimizedTime));

        /// <summary>
        /// MinTime and MaxTime share changedTimeBounds. Their defaults of 0 and 60 give a 60-unit
        /// range, the same 60 that GetAngle divides by for small values.
        /// </summary>
        public static readonly DependencyProperty MinTimeProperty = DependencyProperty.Register(
            nameof(MinTime),
            typeof(double),
            typeof(ClockControl),
            new PropertyMetadata(0.0, ClockControl.changedTimeBounds));

        public static readonly DependencyProperty MaxTimeProperty = DependencyProperty.Register(
            nameof(MaxTime),
            typeof(double),
            typeof(ClockControl),
            new PropertyMetadata(60.0, ClockControl.changedTimeBounds));

        public static readonly DependencyProperty ValueExistsProperty = DependencyProperty.Register(
            nameof(ValueExists),
            typeof(bool),
            typeof(ClockControl),
            new PropertyMetadata(false, ClockControl.changedValueExists));

        public static readonly DependencyProperty IsImprovedProperty = DependencyProperty.Register(
            nameof(IsImproved),
            typeof(bool),
            typeof(ClockControl),
            new PropertyMetadata(false, ClockControl.changedIsImproved));

        public static readonly DependencyProperty IsMeasuringProperty = DependencyProperty.Register(
            nameof(IsMeasuring),
            typeof(bool),
            typeof(ClockControl),
            new PropertyMetadata(false, ClockControl.changedIsMeasuring));

        /// <summary>
        /// IsPopup has no change callback, so a new value only affects colors at the next
        /// UpdateClockLook, which another property change has to trigger.
        /// </summary>
        public static readonly DependencyProperty IsPopupProperty = DependencyProperty.Register(
            nameof(IsPopup),
            typeof(bool),
            typeof(ClockControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty IsHyperBoostProperty = DependencyProperty.Register(
            nameof(IsHyperBoost),
            typeof(bool),
            typeof(ClockControl),
            new PropertyMetadata(false, ClockControl.changedIsHyperBoost));

        #endregion

        #region Properties

        public string SubTitle
        {
            get
            {
                return this.txtSubtitle.Text;
            }

            set
            {
                this.txtSubtitle.Text = value;
            }
        }

        /// <summary>
        /// The getter parses the displayed text with the current culture, and any parse failure,
        /// such as empty text, yields 0.0. The setter writes the text with ToString in the same
        /// culture, so a round trip reads back the same number.
        /// </summary>
        public double CurrentTime
        {
            get
            {
                try
                {
                    return Convert.ToDouble(this.txtCurrentTime.Text);
                }
                catch (Exception)
                {
                    return 0.0;
                }
            }

            set
            {
                this.txtCurrentTime.Text = value.ToString();
            }
        }

        public double LastOptimizedTime
        {
            get
            {
                return (double)this.GetValue(LastOptimizedTimeProperty);
            }

            set
            {
                this.SetValue(LastOptimizedTimeProperty, value);
            }
        }

        public double LastNotOptimizedTime
        {
            get
            {
                return (double)this.GetValue(LastNotOptimizedTimeProperty);
            }

            set
            {
                this.SetValue(LastNotOptimizedTimeProperty, value);
            }
        }

        public double MinTime
        {
            get
            {
                return (double)this.GetValue(MinTimeProperty);
            }

            set
            {
                this.SetValue(MinTimeProperty, value);
            }
        }

        public double MaxTime
        {
            get
            {
                return (double)this.GetValue(MaxTimeProperty);
            }

            set
            {
                this.SetValue(MaxTimeProperty, value);
            }
        }

        public bool ValueExists
        {
            get
            {
                return (bool)this.GetValue(ValueExistsProperty);
            }

            set
            {
                this.SetValue(ValueExistsProperty, value);
            }
        }

        public bool IsImproved
        {
            get
            {
                return (bool)this.GetValue(IsImprovedProperty);
            }

            set
            {
                this.SetValue(IsImprovedProperty, value);
            }
        }

        public bool IsMeasuring
        {
            get
            {
                return (bool)this.GetValue(IsMeasuringProperty);
            }

            set
            {
                this.SetValue(IsMeasuringProperty, value);
            }
        }

        public bool IsPopup
        {
            get
            {
                return (bool)this.GetValue(IsPopupProperty);
            }

            set
            {
                this.SetValue(IsPopupProperty, value);
            }
        }

        public bool IsHyperBoost
        {
            get
            {
                return (bool)this.GetValue(IsHyperBoostProperty);
            }

            set
            {
                this.SetValue(IsHyperBoostProperty, value);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each callback here ignores a null new value. obj is the ClockControl that owns the
        /// property, because every property is registered on this type.
        /// </summary>
        private static void changedSubTitle(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as ClockControl).txtSubtitle.Text = args.NewValue.ToString();
            }
        }

        private static void changedCurrentTime(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as ClockControl).txtCurrentTime.Text = args.NewValue.ToString();
                (obj as ClockControl).UpdateClockLook();
            }
        }

        private static void changedLastOptimizedTime(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as ClockControl).UpdateClockLook();
            }
        }

        /// <summary>
        /// The not-optimized time is shown as text and also feeds the improvement test in
        /// UpdateClockLook.
        /// </summary>
        private static void changedLastNotOptimizedTime(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as ClockControl).txtLastNotOptimizedTime.Text = args.NewValue.ToString();
                (obj as ClockControl).UpdateClockLook();
            }
        }

        private static void changedTimeBounds(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as ClockControl).UpdateClockLook();
            }
        }

        /// <summary>
        /// Switches between the numeric reading and the txtUnknownValue placeholder. While
        /// IsImproved is set, the checkmark view controls visibility, so nothing changes here. The
        /// numbers show only when the value exists and no measurement is running; during measuring,
        /// or when the value becomes false, the placeholder shows instead.
        /// </summary>
        private static void changedValueExists(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                ClockControl clock = (ClockControl)obj;

                if (clock.IsImproved)
                {
                    return;
                }
                else if ((bool)args.NewValue && !clock.IsMeasuring)
                {                    
                    clock.txtCurrentTime.Visibility = Visibility.Visible;
                    clock.txtSubtitle.Visibility = Visibility.Visible;
                    clock.txtUnknownValue.Visibility = Visibility.Collapsed;
                }
                else
                {
                    clock.txtCurrentTime.Visibility = Visibility.Collapsed;
                    clock.txtSubtitle.Visibility = Visibility.Collapsed;
                    clock.txtUnknownValue.Visibility = Visibility.Visible;
                }
            }
        }

        private static void changedIsImproved(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                ClockControl clock = (ClockControl)obj;

                if ((bool)args.NewValue)
                {
                    // Turning on the improved state ends any measurement. When IsMeasuring was
                    // true, this assignment fires changedIsMeasuring, which stops the sweep
                    // storyboard and redraws before the redraw at the end of this method.
                    clock.IsMeasuring = false;
                }
                else
                {
                    // Leaving the improved state restores whichever reading applies, either the
                    // number or the unknown placeholder, and swaps the large checkmark for the
                    // small one.
                    if (clock.ValueExists)
                    { // daca mai exista banuiala
                        clock.txtCurrentTime.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        clock.txtUnknownValue.Visibility = Visibility.Visible;
                    }

                    clock.txtSubtitle.Visibility = Visibility.Visible;

                    clock.imgCheckMark.Visibility = Visibility.Collapsed;
                    clock.imgSmallCheckMark.Visibility = Visibility.Visible;
                }

                clock.UpdateClockLook();
            }
        }

        private static void changedIsMeasuring(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                ClockControl clock = (ClockControl)obj;
                if ((bool)args.NewValue)
                {
                    // The redraw runs first and starts the one-second arc animation;
                    // BeginStoryboard below then takes over EndAngle with the repeating sweep.
                    clock.UpdateClockLook();
                    // A fresh storyboard is created on each start and kept in _storyboard so that
                    // the false branch can stop it.
                    clock._storyboard = new Storyboard();
                    clock._storyboard.RepeatBehavior = RepeatBehavior.Forever;

                    // Sweeps the arc end angle from 11 to 357 degrees over two seconds, repeated
                    // forever.
                    DoubleAnimation dblAnim = new DoubleAnimation(11, 357, new Duration(TimeSpan.FromSeconds(2)));
                    Storyboard.SetTarget(dblAnim, clock.arcOuter);
                    Storyboard.SetTargetProperty(dblAnim, new PropertyPath(Microsoft.Expression.Shapes.Arc.EndAngleProperty));
                    clock._storyboard.Children.Add(dblAnim);
                    clock.arcOuter.BeginStoryboard(clock._storyboard);
                }
                else
                {
                    // The field is null when measuring was never started on this instance.
                    if (clock._storyboard != null)
                        clock._storyboard.Stop();

                    // After the storyboard stops, the redraw animates the arc to the angle of the
                    // actual reading.
                    clock.UpdateClockLook();

                    if (clock.ValueExists)
                    { // daca mai exista banuiala
                        clock.txtCurrentTime.Visibility = Visibility.Visible;
                        clock.txtUnknownValue.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Only a true value does anything; setting the property back to false leaves the full arc
        /// and the changed placeholder text in place.
        /// </summary>
        private static void changedIsHyperBoost(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ClockControl clock = obj as ClockControl;
            if (args.NewValue != null && clock != null &&
                (bool)args.NewValue)
            {
                clock.arcOuter.EndAngle = 360;
                // Passing null removes any running animation on EndAngle, so the local value of
                // 360 set above becomes visible; otherwise an active animation would keep
                // overriding it.
                clock.arcOuter.BeginAnimation(Microsoft.Expression.Shapes.Arc.EndAngleProperty, null);
                clock.txtUnknownValue.Text = "$";
                clock.txtUnknownValue.Foreground = new BrushConverter().ConvertFromString("#00aaff") as Brush;
                clock.txtUnknownValue.FontSize = 72;
            }
        }

        #endregion

        public ClockControl()
        {
            // Ticks are added to gridViewBox, so they can only be drawn after InitializeComponent
            // has created that grid.
            InitializeComponent();
            DrawClockTicks();
        }

        #region Private Fields

        /// <summary>
        /// The center and the tick radii are in the control's own drawing units. Each tuple holds
        /// the outer radius, then the inner radius, of a tick line.
        /// </summary>
        private readonly Point _clockCenter = new Point(95, 95);
        private readonly Tuple<int, int> _bigTickRadius = new Tuple<int, int>(88, 79);
        private readonly Tuple<int, int> _smallTickRadius = new Tuple<int, int>(86, 81);
        private Storyboard _storyboard;
        /// <summary>
        /// Smallest drop from LastNotOptimizedTime to CurrentTime that UpdateClockLook treats as an
        /// improvement worth showing in detail.
        /// </summary>
        private const uint IgnoredAmplitude = 10;

        #endregion

        #region Private Methods

        private void DrawClockTicks()
        {
            // FindResource throws if PrimaryBrush is not found anywhere in the resource lookup
            // chain.
            Brush primaryBrush = this.FindResource("PrimaryBrush") as Brush;

            // The loop runs 61 times; i = 0 and i = 60 land on the same spot because the angle
            // reaches a full 2π.
            for (int i = 0; i <= 60; i++)
            {
                // Each step is 6 degrees (π/30 radians), so 60 steps make a full circle.
                double angle = Math.PI * i / 30;

                Line tick = new Line
                {
                    Stroke = primaryBrush,
                    StrokeThickness = 1
                };

                var rTuple = _bigTickRadius;
                // Every 15th step (0, 15, 30, 45, 60) gets the longer tick with aliased edges,
                // giving sharp quarter marks; all other steps use the shorter radii.
                if (i % 15 != 0)
                {
                    rTuple = _smallTickRadius;
                }
                else
                {
                    tick.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                }

                // Sine drives X and cosine drives Y, so i = 0 sits straight below the center and i
                // = 15 lies to its right. With an outer radius of 88, the i = 15 tick starts at
                // (183, 95).
                tick.X1 = _clockCenter.X + rTuple.Item1 * Math.Sin(angle);
                tick.Y1 = _clockCenter.Y + rTuple.Item1 * Math.Cos(angle);

                tick.X2 = _clockCenter.X + rTuple.Item2 * Math.Sin(angle);
                tick.Y2 = _clockCenter.Y + rTuple.Item2 * Math.Cos(angle);

                this.gridViewBox.Children.Add(tick);
            }
        }

        private BootRate GetBootRate()
        {
            // A running measurement is always rated Medium, whatever the numbers.
            if (IsMeasuring)
            {
                return BootRate.Medium;
            }

            // A range under 0.01 means Min and Max effectively coincide. The rating is then Good
            // only when the optimized time is positive and matches MaxTime.
            if (MaxTime - MinTime < 0.01)
            {
                if (LastOptimizedTime > 0.0 && MaxTime - LastOptimizedTime < 0.01)
                {
                    return BootRate.Good;
                }

                return BootRate.Medium;
            }

            // For ranges under 10, an optimized time below 1 gives Medium. Otherwise CurrentTime
            // is compared with LastOptimizedTime: below +10 is Good, from +10 up to +20 is Medium
            // and above +20 is Bad, so optimized 30 with current 45 gives Medium. A value of
            // exactly +20 matches none of these and continues to the percentage test.
            if (MaxTime - MinTime < 10) //foarte apropiate amplitudinile
            {
                if (LastOptimizedTime < 1)
                {
                    return BootRate.Medium;
                }
                else
                {
                    if (CurrentTime < LastOptimizedTime + 10)
                    {
                        return BootRate.Good;
                    }
                    else if (CurrentTime >= LastOptimizedTime + 10 && CurrentTime < LastOptimizedTime + 20)
                    {
                        return BootRate.Medium;
                    }
                    else if (CurrentTime > LastOptimizedTime + 20)
                    {
                        return BootRate.Bad;
                    }
                }
            }

            // Otherwise the position within the range decides, and amplitude is one percent of
            // that range. With Min 20 and Max 60, amplitude is 0.4. Current 30 is 10 above Min,
            // within 12, so Good; current 50 is 30 above, which reaches 30, so Bad; current 40 is
            // Medium.
            double amplitude = (MaxTime - MinTime) / 100;
            if (CurrentTime - MinTime <= 30 * amplitude)
            {
                return BootRate.Good;
            }
            else if (CurrentTime - MinTime >= 75 * amplitude)
            {
                return BootRate.Bad;
            }

            return BootRate.Medium;
        }

        /// <summary>
        /// Returns radians for the arc end. Values up to 55 map onto a 60-unit circle, so 30 gives
        /// π (180 degrees) and 55 gives 330 degrees.
        /// </summary>
        private double GetAngle()
        {
            double angle;

            if (this.CurrentTime <= 55)
            {
                angle = 2 * Math.PI * this.CurrentTime / 60;
            }
            else
            {
                // Larger values scale between 10 and 350 degrees by CurrentTime/MaxTime: 80 with a
                // MaxTime of 100 gives 10 + 340 × 0.8 = 282 degrees. A range under 0.01 pins the
                // arc at 350 degrees.
                if (MaxTime - MinTime < 0.01)
                {
                    angle = 350 * Math.PI / 180;
                }
                else
                {
                    angle = 10 * Math.PI / 180 + (350 * Math.PI / 180 - 10 * Math.PI / 180) * this.CurrentTime / MaxTime;
                }
            }

            return angle;
        }

        /// <summary>
        /// The improved state always uses green; otherwise the color comes from GetBootRate, with
        /// orange as the fallback.
        /// </summary>
        private Brush GetTimeBrush()
        {
            if (IsImproved)
            {
                return new BrushConverter().ConvertFromString("#29b311") as Brush;
            }
            else
            {
                switch (GetBootRate())
                {
                    case BootRate.Good:
                        return new BrushConverter().ConvertFromString("#29b311") as Brush;
                    case BootRate.Medium:
                        return new BrushConverter().ConvertFromString("#ff8809") as Brush;
                    case BootRate.Bad:
                        return new BrushConverter().ConvertFromString("#f62f4b") as Brush;
                    default:
                        return new BrushConverter().ConvertFromString("#ff8809") as Brush;
                }
            }
        }

        /// <summary>
        /// Central redraw, called by most property callbacks. In the improved state it chooses
        /// between the detailed improvement view and a plain large checkmark; outside that state,
        /// readings below 1 leave the face untouched. Colors change only when IsPopup is set, and
        /// then the arc end angle is set or animated.
        /// </summary>
        private void UpdateClockLook()
        {
            //starea "optimizat"
            if (IsImproved)
            {
                txtUnknownValue.Visibility = Visibility.Collapsed;

                // Example: a not-optimized time of 45 and a current time of 30 differ by 15, which
                // is at least 10, so the number, the subtitle and the improvement panel show with
                // the small checkmark. A smaller gain shows only the large checkmark.
                if (LastNotOptimizedTime - CurrentTime >= IgnoredAmplitude)
                { // mostra informatiile despre improvementul realizat
                    imgCheckMark.Visibility = Visibility.Collapsed;
                    imgSmallCheckMark.Visibility = Visibility.Visible;
                    txtCurrentTime.Visibility = Visibility.Visible;
                    txtSubtitle.Visibility = Visibility.Visible;
                    pnlImprovement.Visibility = Visibility.Visible;
                }
                else
                {
                    imgCheckMark.Visibility = Visibility.Visible;
                    imgSmallCheckMark.Visibility = Visibility.Collapsed;
                    txtCurrentTime.Visibility = Visibility.Collapsed;
                    txtSubtitle.Visibility = Visibility.Collapsed;
                    pnlImprovement.Visibility = Visibility.Collapsed;
                }

            }
            else if (CurrentTime < 1)
            {
                // Returns before recoloring and drawing the arc, so a reading under 1 keeps
                // whatever arc was shown before.
                return;
            }

            //schimba culoarea
            if (IsPopup)
            {
                if (!IsImproved)
                {
                    Brush brush = GetTimeBrush();

                    this.arcOuter.Fill = brush;
                    this.txtCurrentTime.Foreground = brush;
                    this.txtSubtitle.Foreground = FindResource("PrimaryBrush") as Brush;
                }
                else
                {
                    // The improved popup uses a fixed blue arc, with both texts in PrimaryBrush.
                    Brush bgBrush = FindResource("PrimaryBrush") as Brush;

                    this.arcOuter.Fill = new BrushConverter().ConvertFromString("#2ea2f8") as Brush;
                    this.txtCurrentTime.Foreground = bgBrush;
                    this.txtSubtitle.Foreground = bgBrush;
                }
            }

            //deseneaza arcul
            if (IsImproved)
            {
                arcOuter.EndAngle = 360;
                // Clears any EndAngle animation, as changedIsHyperBoost does, so the full circle
                // stays in place.
                arcOuter.BeginAnimation(Microsoft.Expression.Shapes.Arc.EndAngleProperty, null);
            }
            else
            {
                double angle = GetAngle() * 180 / Math.PI;

                // Each redraw restarts from 10 degrees and eases out over one second to the new
                // angle, replacing any earlier animation on EndAngle.
                DoubleAnimation animEndAngle = new DoubleAnimation(10, angle, new Duration(TimeSpan.FromSeconds(1)));
                animEndAngle.EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                arcOuter.BeginAnimation(Microsoft.Expression.Shapes.Arc.EndAngleProperty, animEndAngle);
            }
        }

        #endregion
    }
}
