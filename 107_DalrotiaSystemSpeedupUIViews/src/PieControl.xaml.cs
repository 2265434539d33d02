/*
 * Draws a gauge from two Arc shapes: arcUsed sets the span the gauge covers, and arcImprove fills
 * part of that span to show a 0 to 100 score. Setting the score string or Improve turns the score
 * into an angle inside the used span. A background thread then moves arcImprove's end toward that
 * angle in small steps, posting each step to the UI dispatcher, which also recolors the arc and
 * icon by score band. A sweep counter shared with those threads stops an older sweep once a newer
 * one starts. A score of exactly 100 sets IsFull, which raises the bubbling IsFilled event.
 */
using Microsoft.Expression.Shapes;
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Dalrotia.SystemSpeedup.UI.Views
{
    /// <summary>
    /// Interaction logic for PieControl.xaml
    /// </summary>
    public partial class PieControl : UserControl
    {
        //Value
        public static readonly DependencyProperty UsedProperty = DependencyProperty.Register("Used",
        typeof(Double), typeof(PieControl), new UIPropertyMetadata(default(Double), changedUpdate));

        /// <summary>
        /// Improve is a percentage of the used span, and changedImprove both starts the arc sweep
        /// and sets IsFull.
        /// </summary>
        public static readonly DependencyProperty ImproveProperty = DependencyProperty.Register("Improve",
        typeof(Double), typeof(PieControl), new PropertyMetadata(default(Double), changedImprove));
        
        //Text
        public static readonly DependencyProperty lblScoreStringProperty = DependencyProperty.Register("lblScoreString",
        typeof(String), typeof(PieControl), new PropertyMetadata("", changedlblScoreString));

        /// <summary>
        /// The change callbacks copy these strings into the labels, but the lblSubtitleString and
        /// lblNameString CLR properties below write the labels directly and never call SetValue, so
        /// GetValue can differ from the text shown.
        /// </summary>
        public static readonly DependencyProperty lblSubtitleStringProperty = DependencyProperty.Register("lblSubtitleString",
        typeof(String), typeof(PieControl), new PropertyMetadata("", changedlblSubtitleString));

        public static readonly DependencyProperty lblNameStringProperty = DependencyProperty.Register("lblNameString",
        typeof(String), typeof(PieControl), new PropertyMetadata("", changedlblNameString));

        //Behaviors
        public static readonly DependencyProperty IsFullProperty = DependencyProperty.Register("IsFull",
        typeof(Boolean), typeof(PieControl), new PropertyMetadata(default(Boolean), changedIsFull));

        //Custom Images
        public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image",
        typeof(String), typeof(PieControl), new PropertyMetadata(default(String), changedImage));

        //Custom Arc Color
        public static readonly DependencyProperty ArcBrushProperty = DependencyProperty.Register(nameof(ArcBrush),
            typeof(Brush), typeof(PieControl), new PropertyMetadata(null));

        //Routed Events
        public static readonly RoutedEvent IsFilledEvent = EventManager.RegisterRoutedEvent("IsFilled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PieControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler IsFilled
        {
            add
            {
                AddHandler(IsFilledEvent, value);
            }
            remove
            {
                RemoveHandler(IsFilledEvent, value);
            }
        }

        //Visibility of labels
        private Visibility lblVisibility;

        //Utilising
        private Double _improveStep;

        /// <summary>
        /// Incremented atomically for each new sweep and read with VolatileRead by the sweep
        /// threads; a thread whose captured id no longer matches stops posting updates.
        /// </summary>
        private int _sweepId;

        private static void changedlblNameString(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).lblName.Content = args.NewValue.ToString();
            }
        }

        private static void changedlblSubtitleString(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).lblSubtitle.Content = args.NewValue.ToString();
            }
        }

        /// <summary>
        /// Image is shown through img's Text, and img's Foreground follows the score color
        /// elsewhere.
        /// </summary>
        private static void changedImage(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).img.Text = args.NewValue as string;
            }
        }
        
        //Arc Properties:
        //1. Used

        public Double arcUsedStartAngle
        {
            set
            {
                arcUsed.StartAngle = value;
            }
            get
            {
                return arcUsed.StartAngle;
            }
        }
        /// <summary>
        /// Setting the end angle recenters both arcs and makes the improve step 1% of the used
        /// span, so an end of 320 with a start of 0 gives a step of 3.2 degrees per tick.
        /// </summary>
        public Double arcUsedEndAngle
        {
            set
            {
                arcUsed.EndAngle = value;
                updateUsed(value);
                this._improveStep = GetUsedAngle() / 100;
            }
            get
            {
                return arcUsed.EndAngle;
            }
        }

        private Double arcUsedAngleValue
        {
            set
            {
                arcUsedAngle.Angle = value;
            }
            get
            {
                return arcUsedAngle.Angle;
            }
        }



        //2. Improve
        public Double arcImproveStartAngle
        {
            set
            {
                arcImprove.StartAngle = value;
            }
            get
            {
                return arcImprove.StartAngle;
            }
        }
        /// <summary>
        /// The setter does not move the arc at once; it starts a sweep thread. The getter returns
        /// the arc's current end, which may be partway through a sweep.
        /// </summary>
        public Double arcImproveEndAngle
        {
            set
            {
                // The sweep runs on its own thread so the 5 ms sleeps between steps never block
                // the UI. The array holds the requested end angle first and the current end angle
                // second, and ChangeValueSlow reads it in that order. The third value identifies
                // the sweep, so an older sweep stops once a newer one has started.
                Thread updateTest = new Thread(this.ChangeValueSlow);
                Double[] args = { value, this.arcImproveEndAngle, Interlocked.Increment(ref this._sweepId) };
                updateTest.Start(args);
            }
            get
            {
                return arcImprove.EndAngle;
            }
        }

        private Double arcImproveAngleValue
        {
            set
            {
                arcImproveAngle.Angle = value;
            }
            get
            {
                return arcImproveAngle.Angle;
            }
        }

        /// <summary>
        /// When set, ArcBrush replaces the score-based colors chosen in UpdateImproveColor.
        /// </summary>
        public Brush ArcBrush
        {
            get { return (Brush)GetValue(ArcBrushProperty); }
            set { SetValue(ArcBrushProperty, value); }
        }

        private Brush improveColor
        {
            set
            {
                arcImprove.Fill = value;
            }
            get
            {
                return arcImprove.Fill;
            }
        }

        //End of Arc Properties

        public Double Used
        { 
            set
            {
                SetValue(UsedProperty, value);
            }
            get
            {
                return (Double)GetValue(UsedProperty);
            }
        }
        public String Image
        {
            set
            {
                SetValue(ImageProperty, value);
            }
            get
            {
                return (String)GetValue(ImageProperty);
            }
        }
        
        public PieControl()
        {
            InitializeComponent();
            // Set on the arc directly, not through arcImproveEndAngle, so construction starts no
            // sweep thread.
            this.arcImprove.EndAngle = 0;
            // Goes through the property so the rotation and _improveStep exist before any score
            // arrives.
            this.arcUsedEndAngle = 320;

            this.IsVisibleChanged += IsVisibleChangedHandler;
         }

        private void IsVisibleChangedHandler(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Acts only when the control goes from not visible to visible. It resets the arc to 0
            // and sweeps back to the angle it held, so the fill animation plays again each time
            // the control is shown.
            if (e.NewValue != null && e.OldValue != null && (bool)e.NewValue && !(bool)e.OldValue)
            {
                var improveEndAngle = this.arcImproveEndAngle;
                this.arcImprove.EndAngle = 0;
                this.arcImproveEndAngle = improveEndAngle;
            }
        }

        /// <summary>
        /// updateUsed ignores its argument, so a new Used value only recomputes the arc rotation
        /// from the current arcUsed angles.
        /// </summary>
        private static void changedUpdate(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).updateUsed((Double)args.NewValue);
            }
        }

        private Double GetUsedAngle()
        {
            return this.arcUsedEndAngle - this.arcUsedStartAngle;
        }

        /// <summary>
        /// Rotates the arcs by 180 plus half the unused gap; with a used span of 320 the gap is 40,
        /// giving 180 + 20 = 200.
        /// </summary>
        private Double GetRotateAngle()
        {
            return 180 + ((360 - this.GetUsedAngle()) / 2);
        }

        /// <summary>
        /// The value parameter is not read. Both arcs always get the same rotation, so arcImprove
        /// starts where arcUsed starts.
        /// </summary>
        public void updateUsed(Double value)
        {
            arcUsedAngle.Angle = GetRotateAngle();
            arcImproveAngle.Angle = arcUsedAngle.Angle;
        }

        public Double Improve
        {
            set
            {
                SetValue(ImproveProperty, value);
            }
            get
            {
                return (Double)GetValue(ImproveProperty);
            }
        }

        private static void changedImprove(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).updateImprove((Double)args.NewValue);
                // Exact comparison: only a value of exactly 100 sets IsFull, and 99.9 or 100.5
                // clears it.
                if ((Double)args.NewValue == 100)
                {
                    (obj as PieControl).IsFull = true;
                }
                else
                {
                    (obj as PieControl).IsFull = false;
                }
            }
        }

        public void updateImprove(Double value)
        {
            try
            {
                // Negative scores mean unknown elsewhere; here they are drawn as an empty arc.
                if (value < 0)
                {
                    value = 0;
                }
                arcImproveAngle.Angle = GetRotateAngle();
                // Percent to angle: a score of 50 with a used span of 320 gives an end angle of
                // 160. Any exception in these steps is caught and discarded.
                arcImproveEndAngle = (value / 100) * this.GetUsedAngle();
                UpdateImproveColor(value);
            }
            catch (Exception)
            { 
            }
        }

        /// <summary>
        /// Writes only the label. Bindings and SetValue go through changedlblScoreString instead,
        /// which also parses the text and moves the arc.
        /// </summary>
        public String lblScoreString
        {
            set
            {
                lblScore.Content = value;
            }
            get
            {
                return lblScore.Content.ToString();
            }
        }

        private static void changedlblScoreString(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null)
            {
                (obj as PieControl).updatelblScoreString(args.NewValue as string);
            }
        }

        /// <summary>
        /// A negative score means unknown: the placeholder label replaces the score and subtitle,
        /// and the icon takes the plain text color instead of the arc color.
        /// </summary>
        private void UpdateElementsVisibility(Double improve)
        {
            if (improve >= 0)
            {
                this.lblScoreUnknown.Visibility = Visibility.Hidden;
                this.lblScore.Visibility = Visibility.Visible;
                this.lblSubtitle.Visibility = Visibility.Visible;

                this.img.Foreground = this.arcImprove.Fill;
            }
            else
            {
                this.lblScoreUnknown.Visibility = Visibility.Visible;
                this.lblScore.Visibility = Visibility.Hidden;
                this.lblSubtitle.Visibility = Visibility.Hidden;

                this.img.Foreground = (SolidColorBrush)this.FindResource("FontColorText");
            }
        }

        public void updatelblScoreString(String value)
        {
            this.lblScoreString = value;

            // Double.Parse uses the current culture and throws on non-numeric text, and the
            // exception leaves this method before the arc or labels update.
            double improve = Double.Parse(value);
            // The argument is ignored; this only resets both arc rotations before the sweep
            // starts.
            this.updateUsed(100);
            // updateImprove runs before the visibility update, so its color check sees the
            // previous unknown state. The dispatcher steps posted by the sweep run later and see
            // the new one.
            this.updateImprove(improve);
            UpdateElementsVisibility(improve);
        }

        public String lblNameString
        {
            set
            {
                lblName.Content = value;
            }
            get
            {
                return lblName.Content.ToString();
            }
        }
        public String lblSubtitleString
        {
            set
            {
                lblSubtitle.Content = value;
            }
            get
            {
                return lblSubtitle.Content.ToString();
            }
        }

        public Boolean IsFull
        {
            set
            {
                SetValue(IsFullProperty, value);
            }
            get
            {
                return (Boolean)GetValue(IsFullProperty);
            }
        }

        /// <summary>
        /// WPF calls this only when the stored value changes, so setting 100 twice raises IsFilled
        /// once, and it fires again only after IsFull has been false in between.
        /// </summary>
        private static void changedIsFull(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            if (args.NewValue != null && obj != null && (Boolean)args.NewValue)
            {
                (obj as PieControl).RaiseIsFilledEvent();
            }
        }


        //Visibility Property

        public void RaiseIsFilledEvent()
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(PieControl.IsFilledEvent);
            RaiseEvent(newEventArgs);
        }

        public Visibility LblVisibility
        {
            set
            {
                this.lblVisibility = value;
                // Hidden collapses every label. Any other value, Collapsed included, shows every
                // label, both lblScore and lblScoreUnknown, regardless of what
                // UpdateElementsVisibility chose.
                switch (value)
                {
                    case Visibility.Hidden:
                        {
                            this.lblScore.Visibility = Visibility.Collapsed;
                            this.lblName.Visibility = Visibility.Collapsed;
                            this.lblScore.Visibility = Visibility.Collapsed;
                            this.lblSubtitle.Visibility = Visibility.Collapsed;
                            this.lblScoreUnknown.Visibility = Visibility.Collapsed;
                            break;
                        }
                    default:
                        {
                            this.lblScore.Visibility = Visibility.Visible;
                            this.lblName.Visibility = Visibility.Visible;
                            this.lblScore.Visibility = Visibility.Visible;
                            this.lblSubtitle.Visibility = Visibility.Visible;
                            this.lblScoreUnknown.Visibility = Visibility.Visible;
                            break;
                        }
                }
            }
            get
            {
                return this.lblVisibility;
            }
        }

        /// <summary>
        /// Runs on the sweep thread. Despite their names, fromValue is the target and toValue is
        /// the current angle. Growing from 0 to 160 with a step of 3.2, it posts 3.2, 6.4 and so on
        /// up to 160, one step every 5 ms. A target of 161 overshoots to 163.2 on the last step,
        /// and the final call then sets 161.
        /// </summary>
        public void ChangeValueSlow(object arg)
        {
            if (arg == null) return;
            double[] args = (Double[])arg;
            if (args.Length < 2) return;

            Double fromValue = args[0];
            Double toValue = args[1];

            Double step = this._improveStep;

            Double multi = 1;
            // When shrinking, the target and step are negated so the same less-than loop counts
            // down. From 160 to 64 the loop runs while -current < -64, subtracting 3.2 each tick.
            if (toValue > fromValue)
            {
                multi = -1;
                fromValue *= multi;
                step *= multi;
            }
            while (toValue * multi < fromValue)
            {
                Thread.Sleep(5);
                toValue += step;
                // Checked after each sleep so an older sweep stops before it posts anything that
                // would overwrite a newer sweep's angle.
                if (args.Length > 2 && args[2] != Thread.VolatileRead(ref this._sweepId)) return;
                if (! this.UpdateImproveArc(toValue)) return;
            }

            if (args.Length > 2 && args[2] != Thread.VolatileRead(ref this._sweepId)) return;
            // Posts the exact target, undoing any overshoot; multiplying by multi restores its
            // sign when shrinking.
            this.UpdateImproveArc(fromValue * multi);
        }

        /// <summary>
        /// Returns false, ending the sweep, when there is no application dispatcher or arc.
        /// Otherwise it returns true once the update is queued, whether or not it has run yet.
        /// </summary>
        private bool UpdateImproveArc(Double value)
        {
            if (Application.Current == null || Application.Current.Dispatcher == null || this.arcImprove == null) return false;
            // BeginInvoke queues the change on the UI thread without waiting, since the sweep
            // thread cannot touch arcImprove itself.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.arcImprove.EndAngle = value;
                UpdateImproveColor(this.arcImprove.EndAngle);
            }));
            return true;
        }

        /// <summary>
        /// Takes an angle and does nothing while the score is unknown, so the arc and icon keep
        /// their last color.
        /// </summary>
        private void UpdateImproveColor(Double value)
        {
            if (this.lblScoreUnknown.Visibility == Visibility.Visible) return;

            // Converts the angle to a percent of the used span, so 160 out of 320 becomes 160 /
            // 3.2 = 50.
            value /= this.GetUsedAngle() / 100;
            if (Equals(ArcBrush, null))
            {
                // Score bands: 30 or below uses BadScoreBrush, above 30 up to 80 uses
                // MediumScoreBrush, and above 80 uses GoodScoreBrush.
                if (value <= 30)
                {
                    this.improveColor = (SolidColorBrush)this.FindResource("BadScoreBrush");
                }
                else if (value <= 80)
                {
                    this.improveColor = (SolidColorBrush)this.FindResource("MediumScoreBrush");
                }
                else
                {
                    this.improveColor = (SolidColorBrush)this.FindResource("GoodScoreBrush");
                }
            }
            else
            {
                this.improveColor = ArcBrush;
            }
            // Keeps the icon in the arc's color.
            img.Foreground = this.improveColor;
        }
    }
}
