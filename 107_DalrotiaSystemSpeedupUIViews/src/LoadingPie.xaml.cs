/*
 * Draws a percentage as a pie arc and reports when it fills. Setting Used runs changedUpdate,
 * which clamps the value, turns it into the arc's end angle through updateUsed and then sets
 * IsFull. IsFull's own callback raises the bubbling IsFilled routed event when it becomes true.
 * The Icon and ProgressColor callbacks copy each new value straight onto the named txtIcon and
 * arcUsed elements of the control's markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for LoadingPie.xaml
    /// </summary>
    public partial class LoadingPie : UserControl
    {
        /// <summary>
        /// Pass-throughs to the arcUsed element's angles, so updateUsed reads as plain assignments.
        /// </summary>
        private double arcUsedStartAngle { get => arcUsed.StartAngle; set => arcUsed.StartAngle = value; }
        private double arcUsedEndAngle { get => arcUsed.EndAngle; set => arcUsed.EndAngle = value; }

        public static readonly DependencyProperty UsedProperty = DependencyProperty.Register("Used",
                                                                                             typeof(double),
                                                                                             typeof(LoadingPie),
                                                                                             new UIPropertyMetadata(0D, changedUpdate));
        /// <summary>
        /// Runs only when Used actually changes. Any value above 100 or below 0 is replaced by 100
        /// before drawing, so for example -5 draws a full arc and marks the pie full.
        /// </summary>
        private static void changedUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            var arcValue = (double)args.NewValue;
            if (arcValue > 100D || arcValue < 0D)//calc for percent
            {
                arcValue = 100D;
            }

            (obj as LoadingPie).updateUsed(arcValue);
            // IsFull is written after the arc is redrawn, so IsFilled handlers see the finished
            // arc. A dependency property callback fires only on change, so reaching 100 again
            // while already full raises no second event.
            if (arcValue == 100)
            {
                (obj as LoadingPie).IsFull = true;
            }
            else
            {
                (obj as LoadingPie).IsFull = false;
            }
        }
        /// <summary>
        /// Gets or sets used
        /// </summary>		
        public double Used
        {
            get => (double)GetValue(UsedProperty);
            set => SetValue(UsedProperty, value);
        }

        /// <summary>
        /// Maps 0–100 onto 0–320 degrees, always starting at 0: Used = 50 gives 50 / 100 × 320 =
        /// 160, and 100 gives 320. It does no clamping itself, so direct callers must pass a value
        /// in range.
        /// </summary>
        public void updateUsed(double value)
        {
            arcUsedEndAngle = value / 100D * 320D;//320 angles
            arcUsedStartAngle = 0.0D;
        }

        public static readonly DependencyProperty IsFullProperty = DependencyProperty.Register("IsFull",
                                                                                             typeof(bool),
                                                                                             typeof(LoadingPie),
                                                                                             new PropertyMetadata(false, changedIsFull));

        /// <summary>
        /// Gets or sets IsFull
        /// </summary>		
        public bool IsFull
        {
            get => (bool)GetValue(IsFullProperty);
            set => SetValue(IsFullProperty, value);
        }
        /// <summary>
        /// Raises IsFilled only on the change to true; going back to false raises nothing.
        /// </summary>
        private static void changedIsFull(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if ((bool)args.NewValue)
            {
                (obj as LoadingPie).RaiseIsFilledEvent();
            }
        }
        public static readonly DependencyProperty IconProperty = DependencyProperty.Register("Icon",
                                                                                             typeof(string),
                                                                                             typeof(LoadingPie),
                                                                                             new PropertyMetadata("&#xE023;", icon));
        /// <summary>
        /// Gets or sets Icon
        /// </summary>		
        public string Icon
        {
            get => (string)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
        private static void icon(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LoadingPie).txtIcon.Text = (string)args.NewValue;
        }

        /// <summary>
        /// One brush colors both the icon text and the arc, keeping them matched.
        /// </summary>
        public static readonly DependencyProperty ProgressColorProperty = DependencyProperty.Register("ProgressColor",
                                                                                                      typeof(Brush),
                                                                                                      typeof(LoadingPie),
                                                                                                      new PropertyMetadata(Brushes.Black, progressColor));
        /// <summary>
        /// Gets or sets ProgressColor
        /// </summary>		
        public Brush ProgressColor
        {
            get => (Brush)GetValue(ProgressColorProperty);
            set => SetValue(ProgressColorProperty, value);
        }
        private static void progressColor(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            (obj as LoadingPie).txtIcon.Foreground = (Brush)args.NewValue;
            (obj as LoadingPie).arcUsed.Fill = (Brush)args.NewValue;
        }
        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent IsFilledEvent = EventManager.RegisterRoutedEvent(
                                                                                            "IsFilled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LoadingPie));
        /// Provide CLR accessors for the event
        public event RoutedEventHandler IsFilled
        {
            add => AddHandler(IsFilledEvent, value);
            remove => RemoveHandler(IsFilledEvent, value);
        }

        // This method raises the IsFilled event
        public void RaiseIsFilledEvent()
        {
            // The args carry IsFilledEvent, so ancestors listening for IsFilled receive it as it
            // bubbles up from this control.
            var newEventArgs = new RoutedEventArgs(LoadingPie.IsFilledEvent);
            RaiseEvent(newEventArgs);
        }
        public LoadingPie()
        {
            this.InitializeComponent();
        }
    }
}
