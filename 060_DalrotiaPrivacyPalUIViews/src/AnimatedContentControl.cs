/*
 * Swaps the content of a templated content control with an animated transition. When content
 * changes, the presenter is rendered into a bitmap, that picture is painted on template shapes,
 * and the chosen animation moves, scales or fades it away while the presenter brings the new
 * content in. OnApplyTemplate must run first to resolve the named parts. OnContentChanged prepares
 * the snapshot and calls BeginAnimateContentReplacement, which dispatches on AnimationType and
 * TransitionDirection to one Begin method; most of these build timelines with CreateAnimation,
 * while the explosion steps a 3D mesh on a timer. A frame counter hooked to the render loop
 * measures each transition, and a rate under the threshold sets a static flag that turns animation
 * off for every instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Windows.Threading;
using Dalrotia.PrivacyPal.UI.Common;
using Image = System.Windows.Controls.Image;
using System.Threading;

namespace Dalrotia.PrivacyPal.UI.Views
{
    /// <summary>
    ///     Animates between old and new content when the content property is changed.
    /// </summary>
    [TemplatePart(Name = "PART_PaintArea", Type = typeof (Shape))]
    [TemplatePart(Name = "PART_PaintAreaAbove", Type = typeof (Shape))]
    [TemplatePart(Name = "PART_UpperPaintArea", Type = typeof (Shape))]
    [TemplatePart(Name = "PART_LowerPaintArea", Type = typeof (Shape))]
    [TemplatePart(Name = "PART_Viewport3D", Type = typeof (Viewport3D))]
    [TemplatePart(Name = "PART_MainContent", Type = typeof (ContentPresenter))]
    public class AnimatedContentControl : ContentControl, IHasContent, IDisposable
    {
        /// <summary>
        /// Chooses the transition OnContentChanged runs; None skips both the snapshot and the
        /// animation, and HorizontalSplit runs as Scale when RelativeSizeOfSplittingPanels is
        /// outside the open range 0 to 1.
        /// </summary>
        public enum Animation
        {
            None,
            Translate,
            Scale,
            HorizontalSplit,
            Scroll,
            ScrollBack,
            Explosion,
            Fade
        }

        /// <summary>
        /// Only Translate, Scroll, ScrollBack and Scale read this; Center has a case only in the
        /// Scale transition, where the new content appears at once and the old picture shrinks
        /// vertically.
        /// </summary>
        public enum Direction
        {
            Up,
            Down,
            Left,
            Right,
            Center
        }

        public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register(
            "AnimationType",
            typeof (Animation),
            typeof (AnimatedContentControl), new PropertyMetadata(Animation.None));

        public static readonly DependencyProperty TransitionDirectionProperty = DependencyProperty.Register(
            "TransitionDirection",
            typeof (Direction),
            typeof (AnimatedContentControl), new PropertyMetadata(Direction.Up));

        /// <summary>
        /// Length of each transition in seconds, passed to TimeSpan.FromSeconds in CreateAnimation;
        /// the explosion derives its per-tick fade step from it, and the frame-rate check times its
        /// sampling window by it.
        /// </summary>
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register(
            "Duration",
            typeof (double),
            typeof (AnimatedContentControl), new PropertyMetadata(0.5));

        /// <summary>
        /// Written by the scale and split transitions before they start; this class stores it but
        /// doesn't read it back.
        /// </summary>
        public static readonly DependencyProperty OldTransformOriginProperty =
            DependencyProperty.Register("OldTransformOrigin", typeof (Point),
                typeof (AnimatedContentControl),
                new PropertyMetadata(new Point(0.5, 0.5)));

        public static readonly DependencyProperty NewTransformOriginProperty =
            DependencyProperty.Register("NewTransformOrigin", typeof (Point),
                typeof (AnimatedContentControl),
                new PropertyMetadata(new Point(0.5, 0.5)));

        /// <summary>
        /// Only compared with zero: any non-zero value lets CreateAnimation attach a quadratic ease
        /// to animations that ask for one, and the magnitude itself is never used.
        /// </summary>
        public static readonly DependencyProperty EasingAmplitudeProperty =
            DependencyProperty.Register("EasingAmplitude", typeof (double),
                typeof (AnimatedContentControl),
                new PropertyMetadata(0.0));

        /// <summary>
        /// Fraction of the height, from the top, at which the horizontal split cuts; values at or
        /// below 0 or at or above 1 make HorizontalSplit run as a Scale transition instead.
        /// </summary>
        public static readonly DependencyProperty RelativeSizeOfSplittingPanelsProperty =
            DependencyProperty.Register("RelativeSizeOfSplittingPanels", typeof (double),
                typeof (AnimatedContentControl),
                new PropertyMetadata(1.0));

        /// <summary>
        /// Template parts resolved in OnApplyTemplate; each may be null if the template lacks it or
        /// it has another type.
        /// </summary>
        private Shape m_paintArea;
        private Shape m_upperPaintArea;
        private Shape m_lowerPaintArea;
        private Shape m_paintAreaAbove;
        private Viewport3D m_viewport3D;
        private ContentPresenter m_mainContent;
        /// <summary>
        /// Copy of Duration taken on the dispatcher, so the frame-rate timer callback, which runs
        /// on a thread-pool thread, can read it without touching the dependency property.
        /// </summary>
        private double _duration = 0.5;
        /// <summary>
        /// True once this instance has subscribed to CompositionTarget.Rendering, so the handler is
        /// added only once; Dispose clears it.
        /// </summary>
        private bool _initializedFpsMeasureing;
        /// <summary>
        /// Static, so once any instance measures a slow frame rate, every instance skips animation
        /// from then on; this code only ever sets it to true.
        /// </summary>
        private static bool _animationDisabled;
        /// <summary>
        /// Requests a measurement: set when a transition begins, cleared by CheckFps.
        /// </summary>
        private bool _checkFps;
        /// <summary>
        /// True from the first counted frame until CheckFps runs, so only one timer is started per
        /// measurement.
        /// </summary>
        private bool _fpsTrackingRunning;
        private Timer _timer;
        private int _frameCount;
        /// <summary>
        /// Minimum acceptable frames per second; with a 0.5 second window a measurement needs more
        /// than 8.5 frames, so 8 or fewer disable animation.
        /// </summary>
        private static int _minFps = 17;

        public Animation AnimationType
        {
            get { return (Animation) GetValue(AnimationTypeProperty); }
            set { SetValue(AnimationTypeProperty, value); }
        }

        public Direction TransitionDirection
        {
            get { return (Direction) GetValue(TransitionDirectionProperty); }
            set { SetValue(TransitionDirectionProperty, value); }
        }

        public double Duration
        {
            get { return (double) GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        public Point OldTransformOrigin
        {
            get { return (Point) GetValue(OldTransformOriginProperty); }
            set { SetValue(OldTransformOriginProperty, value); }
        }

        public Point NewTransformOrigin
        {
            get { return (Point) GetValue(NewTransformOriginProperty); }
            set { SetValue(NewTransformOriginProperty, value); }
        }

        public double EasingAmplitude
        {
            get { return (double) GetValue(EasingAmplitudeProperty); }
            set { SetValue(EasingAmplitudeProperty, value); }
        }

        public double RelativeSizeOfSplittingPanels
        {
            get { return (double) GetValue(RelativeSizeOfSplittingPanelsProperty); }
            set { SetValue(RelativeSizeOfSplittingPanelsProperty, value); }
        }


        /// <summary>
        /// Points the default style key at this type so the control takes its own theme style
        /// rather than ContentControl's.
        /// </summary>
        static AnimatedContentControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (AnimatedContentControl),
                new FrameworkPropertyMetadata(typeof (AnimatedContentControl)));
        }

        /// <summary>
        /// Looks up the named parts after the template is applied; a missing part or one of the
        /// wrong type comes back null through the as casts. OnContentChanged checks only the paint
        /// area and the main presenter, and the other parts are used without null checks by the
        /// transitions that need them.
        /// </summary>
        public override void OnApplyTemplate()
        {
            m_paintArea = Template.FindName("PART_PaintArea", this) as Shape;
            m_paintAreaAbove = Template.FindName("PART_PaintAreaAbove", this) as Shape;
            m_upperPaintArea = Template.FindName("PART_UpperPaintArea", this) as Shape;
            m_lowerPaintArea = Template.FindName("PART_LowerPaintArea", this) as Shape;
            m_viewport3D = Template.FindName("PART_Viewport3D", this) as Viewport3D;
            m_mainContent = Template.FindName("PART_MainContent", this) as ContentPresenter;
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Runs when Content changes: renders the presenter into a bitmap as it is drawn at this
        /// moment, loads that picture into the paint shapes, and starts the transition before
        /// passing the change on to the base class.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (m_paintArea != null && m_mainContent != null)
            {
                switch (AnimationType)
                {
                    case Animation.None:
                        break;
                    default:
                        // RenderTargetBitmap needs a positive pixel size, so a side under one
                        // pixel skips animation: a width of 0.6 casts to 0. The static disable
                        // flag also short-circuits here, leaving only the base content change.
                        if (!_animationDisabled && (int)ActualWidth > 0 && (int)ActualHeight > 0)
                        {
                            if (AnimationType == Animation.HorizontalSplit)
                            {
                                // prepare the brushes for the splitting
                                if (RelativeSizeOfSplittingPanels < 1.0 && RelativeSizeOfSplittingPanels > 0.0)
                                {
                                    // For a split strictly between 0 and 1, the snapshot is cut at
                                    // that height into two brushes, one for each split shape.
                                    CreateBrushesFromVisual(m_mainContent, m_lowerPaintArea, m_upperPaintArea);
                                }
                                else
                                {
                                    // Split values at the ends use one whole-page brush as the
                                    // other transitions do, because BeginAnimateContentReplacement
                                    // then runs a Scale transition.
                                    Brush pageBrush = CreateBrushFromVisual(m_mainContent);
                                    m_paintArea.Fill = pageBrush;
                                    m_paintArea.RenderTransform = null;
                                    m_paintArea.Visibility = Visibility.Hidden;
                                    m_paintArea.Opacity = 1.0;
                                    m_paintAreaAbove.Fill = pageBrush;
                                    m_paintAreaAbove.Visibility = Visibility.Hidden;
                                }
                            }
                            else
                            {
                                // The same snapshot brush goes to both the lower shape and the
                                // above shape; both start hidden and each Begin method reveals
                                // only the one it animates. The local RenderTransform and Opacity
                                // of the lower shape are set to none and 1 before the transition
                                // starts.
                                Brush pageBrush = CreateBrushFromVisual(m_mainContent);
                                m_paintArea.Fill = pageBrush;
                                m_paintArea.RenderTransform = null;
                                m_paintArea.Visibility = Visibility.Hidden;
                                m_paintArea.Opacity = 1.0;
                                m_paintAreaAbove.Fill = pageBrush;
                                m_paintAreaAbove.Visibility = Visibility.Hidden;
                            }
                            // Started after the snapshot has been taken and before
                            // base.OnContentChanged.
                            BeginAnimateContentReplacement();
                        }
                        break;
                }
            }
            // Reached on every path, including when parts are missing or animation is off, so base
            // handling runs regardless.
            base.OnContentChanged(oldContent, newContent);
        }

        /// <summary>
        /// Arms the frame-rate measurement, then dispatches on AnimationType to one Begin method.
        /// </summary>
        private void BeginAnimateContentReplacement()
        {
            // test the fps of the render loop
            if (!_initializedFpsMeasureing)
            {
                // Subscribed only on the first transition; the flag keeps later transitions from
                // adding the handler again.
                _initializedFpsMeasureing = true;
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
            if (!_animationDisabled)
            {
                // Tells the render handler to start counting frames for this transition; the
                // window lasts _duration seconds.
                _checkFps = true;
                // Invoke runs the lambda synchronously, so _duration holds the current Duration
                // before the first counted frame starts the timer.
                Application.Current.Dispatcher.Invoke(new Action(() => { _duration = Duration; }), null);
            }
            switch (AnimationType)
            {
                case Animation.None:
                    break;

                case Animation.Translate:
                    BeginTranslateAnimateContentReplacement();
                    break;

                case Animation.Scale:
                    BeginScaleAnimateContentReplacement();
                    break;

                case Animation.HorizontalSplit:
                    // Edge split values become a plain Scale transition, downward at 0 and upward
                    // at 1. This writes the TransitionDirection property itself, so the new value
                    // stays for later transitions.
                    if (RelativeSizeOfSplittingPanels <= 0.0)
                    {
                        TransitionDirection = Direction.Down;
                        BeginScaleAnimateContentReplacement();
                    }
                    else if (RelativeSizeOfSplittingPanels >= 1.0)
                    {
                        TransitionDirection = Direction.Up;
                        BeginScaleAnimateContentReplacement();
                    }
                    else
                    {
                        BeginHorizontalSplitContentReplacement();
                    }
                    break;

                case Animation.Scroll:
                    BeginScrollAnimateContentReplacement();
                    break;

                case Animation.ScrollBack:
                    BeginScrollBackAnimateContentReplacement();
                    break;

                case Animation.Explosion:
                    BeginExplosionContentReplacement();
                    break;

                case Animation.Fade:
                    BeginFadeAnimateContentReplacement();
                    break;
            }
        }

        /// <summary>
        /// Runs once per rendered frame. It does nothing unless a measurement was requested; the
        /// first frame of a measurement starts a one-shot timer, and every frame, that one
        /// included, adds to the count.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (!_checkFps)
            {
                return;
            }
            if (!_fpsTrackingRunning)
            {
                _fpsTrackingRunning = true;
                // Due time is _duration in milliseconds and a period of -1 fires once: a 0.5
                // second duration checks after 500 ms.
                _timer = new Timer(CheckFps, null, (int)(1000.0 * _duration), -1);
            }
            _frameCount++;
        }

        /// <summary>
        /// Runs on a thread-pool thread when the one-shot timer fires; it reports the frame rate,
        /// decides whether to disable animation, and resets the counters for the next transition.
        /// </summary>
        private void CheckFps(object state)
        {
            _timer.Dispose();
            _checkFps = false;
            // The trace shows frames per second: 20 frames over 0.5 s prints 40 fps.
            System.Diagnostics.Trace.WriteLine((int)(_frameCount / _duration) + " fps");
            // Compares the count with the minimum for the window: 17 × 0.5 = 8.5, so 8 frames
            // disable animation and 9 keep it.
            if (_frameCount < _minFps * _duration)
            {
                _animationDisabled = true;
            }
            _frameCount = 0;
            _fpsTrackingRunning = false;
        }

        /// <summary>
        /// Slides the snapshot on the above shape off the control in TransitionDirection while the
        /// presenter stays still underneath; the shape is hidden when the slide completes. Down
        /// moves it by +ActualHeight and Right by +ActualWidth, Up and Left by the negatives.
        /// </summary>
        private void BeginScrollBackAnimateContentReplacement()
        {
            // A fresh transform replaces the one left by the previous transition.
            var translateTransform = new TranslateTransform();
            m_paintAreaAbove.RenderTransform = translateTransform;
            m_paintAreaAbove.Visibility = Visibility.Visible;

            switch (TransitionDirection)
            {
                case Direction.Down:
                    // useEasingFunction is false, so the EaseIn mode passed here has no effect and
                    // the slide is linear.
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(0, ActualHeight, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Up:
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(0, -ActualHeight, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Left:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(0, -ActualWidth, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Right:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(0, ActualWidth, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
            }
        }

        /// <summary>
        /// Slides the presenter in from beyond the edge opposite TransitionDirection into place,
        /// over the still snapshot on the paint area, which is hidden when the slide completes. Up
        /// starts the presenter at +ActualHeight, below the control, and moves it to 0.
        /// </summary>
        private void BeginScrollAnimateContentReplacement()
        {
            var translateTransform = new TranslateTransform();
            m_mainContent.RenderTransform = translateTransform;
            m_paintArea.Visibility = Visibility.Visible;
            // The snapshot stays put; only the presenter moves.
            m_paintArea.RenderTransform = null;

            switch (TransitionDirection)
            {
                case Direction.Down:
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(-ActualHeight, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Up:
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(ActualHeight, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Left:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(ActualWidth, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
                case Direction.Right:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(-ActualWidth, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            false, EasingMode.EaseIn));
                    break;
            }
        }

        /// <summary>
        /// Runs the horizontal split backwards: the presenter collapses vertically from full height
        /// while both split shapes grow from zero, with OldTransformOrigin set to (0.5, split
        /// fraction).
        /// </summary>
        private void BeginReverseSplitContentReplacement()
        {
            var scaleTransform = new ScaleTransform();
            var upperScaleTransform = new ScaleTransform();
            var lowerScaleTransform = new ScaleTransform();
            m_upperPaintArea.RenderTransform = upperScaleTransform;
            m_lowerPaintArea.RenderTransform = lowerScaleTransform;

            m_mainContent.RenderTransform = scaleTransform;
            m_paintArea.Visibility = Visibility.Visible;
            OldTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
            upperScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
            lowerScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
        }

        /// <summary>
        /// Closes the split snapshot: both split shapes shrink vertically to zero while the
        /// presenter grows from zero to full height. NewTransformOrigin is set to the split point,
        /// so a split of 0.25 gives (0.5, 0.25).
        /// </summary>
        private void BeginHorizontalSplitContentReplacement()
        {
            var lowerScaleTransform = new ScaleTransform();
            var upperScaleTransform = new ScaleTransform();
            var scaleTransform = new ScaleTransform();
            m_upperPaintArea.RenderTransform = lowerScaleTransform;
            m_lowerPaintArea.RenderTransform = upperScaleTransform;

            m_mainContent.RenderTransform = scaleTransform;
            m_paintArea.Visibility = Visibility.Visible;
            NewTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);

            scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
            lowerScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
            upperScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
        }

        /// <summary>
        /// Swaps by scaling along one axis: the presenter grows from 0 to 1 and the snapshot on the
        /// paint area shrinks from 1 to 0. The two origins sit on opposite edges; for Up the new
        /// content's origin is the bottom (0.5, 1) and the old picture's is the top (0.5, 0).
        /// </summary>
        private void BeginScaleAnimateContentReplacement()
        {
            var scaleTransform = new ScaleTransform();
            var viewScaleTransform = new ScaleTransform();
            m_paintArea.RenderTransform = viewScaleTransform;
            m_mainContent.RenderTransform = scaleTransform;
            m_paintArea.Visibility = Visibility.Visible;

            switch (TransitionDirection)
            {
                case Direction.Down:
                    NewTransformOrigin = new Point(0.5, 0);
                    OldTransformOrigin = new Point(0.5, 1);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
                    viewScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Up:
                    NewTransformOrigin = new Point(0.5, 1);
                    OldTransformOrigin = new Point(0.5, 0);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
                    viewScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Left:
                    NewTransformOrigin = new Point(1, 0.5);
                    OldTransformOrigin = new Point(0, 0.5);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty,
                        CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
                    viewScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty,
                        CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Right:
                    NewTransformOrigin = new Point(0, 0.5);
                    OldTransformOrigin = new Point(1, 0.5);
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty,
                        CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
                    viewScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty,
                        CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
                    break;
                // Center scales only vertically, with the old picture's origin at the height
                // fraction RelativeSizeOfSplittingPanels.
                case Direction.Center:
                    NewTransformOrigin = new Point(0.5, 0.5);
                    OldTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);
                    // CreateAnimation reads Duration when it builds the timeline, so setting it to
                    // 0 for one call makes the presenter's growth instant; restoring it before the
                    // second call gives the snapshot's shrink the full length, for example 0 s and
                    // 0.5 s. Both writes go through the dependency property.
                    var duration = Duration;
                    Duration = 0.0;
                    scaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(0, 1, easingMode: EasingMode.EaseIn));
                    Duration = duration;
                    viewScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty,
                        CreateAnimation(1, 0, easingMode: EasingMode.EaseIn));
                    break;
            }
        }

        /// <summary>
        /// Combines a cross-fade with a slide: the presenter fades in and moves from off-screen to
        /// 0, while the snapshot fades out and moves off-screen the same way and is hidden on
        /// completion. Only the opacity animations pass useEasingFunction, so only they can be
        /// eased; the slides are linear.
        /// </summary>
        private void BeginTranslateAnimateContentReplacement()
        {
            var translateTransform = new TranslateTransform();
            var translateContentTransform = new TranslateTransform();
            m_paintArea.RenderTransform = translateContentTransform;
            m_mainContent.RenderTransform = translateTransform;
            m_paintArea.Visibility = Visibility.Visible;

            // The presenter eases in while the snapshot eases out; both ease only when
            // EasingAmplitude is non-zero.
            m_mainContent.BeginAnimation(OpacityProperty,
                CreateAnimation(0, 1, useEasingFunction: true, easingMode: EasingMode.EaseIn));
            m_paintArea.BeginAnimation(OpacityProperty,
                CreateAnimation(1, 0, useEasingFunction: true, easingMode: EasingMode.EaseOut));

            switch (TransitionDirection)
            {
                // Down: the presenter comes from -ActualHeight above and the snapshot leaves to
                // +ActualHeight below, so both move downwards together.
                case Direction.Down:
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(-ActualHeight, 0, easingMode: EasingMode.EaseIn));
                    translateContentTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(0, ActualHeight,
                            (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Up:
                    translateTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(ActualHeight, 0, easingMode: EasingMode.EaseIn));
                    translateContentTransform.BeginAnimation(TranslateTransform.YProperty,
                        CreateAnimation(0, -ActualHeight,
                            (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Left:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(ActualWidth, 0, easingMode: EasingMode.EaseIn));
                    translateContentTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(0, -ActualWidth,
                            (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            easingMode: EasingMode.EaseIn));
                    break;
                case Direction.Right:
                    translateTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(-ActualWidth, 0, easingMode: EasingMode.EaseIn));
                    translateContentTransform.BeginAnimation(TranslateTransform.XProperty,
                        CreateAnimation(0, ActualWidth,
                            (s, e) => { m_paintArea.Visibility = Visibility.Hidden; },
                            easingMode: EasingMode.EaseIn));
                    break;
            }
        }

        /// <summary>
        /// Cross-fades only: presenter opacity goes from 0 to 1 with EaseOut and snapshot opacity
        /// from 1 to 0 with EaseIn, both eased only when EasingAmplitude is non-zero. The paint
        /// area isn't hidden afterwards and ends at opacity 0.
        /// </summary>
        private void BeginFadeAnimateContentReplacement()
        {
            m_paintArea.Visibility = Visibility.Visible;
            m_mainContent.BeginAnimation(OpacityProperty,
                CreateAnimation(0, 1, useEasingFunction: true, easingMode: EasingMode.EaseOut));
            m_paintArea.BeginAnimation(OpacityProperty,
                CreateAnimation(1, 0, useEasingFunction: true, easingMode: EasingMode.EaseIn));
        }

        /// <summary>
        /// Breaks a snapshot of the whole control into a grid of textured tiles in the 3D viewport
        /// and flies them apart from the mouse position frame by frame on a DispatcherTimer, while
        /// their shared brush fades out.
        /// </summary>
        private void BeginExplosionContentReplacement()
        {
            var sender = this;
            var senderSize = sender.RenderSize;
            // With hit testing off on the viewport, input passes to the elements behind it while
            // the tiles fly.
            m_viewport3D.IsHitTestVisible = false;
            var fieldOfView = 20.0;
            // The camera sits over the control's centre, looking along +z with -y as up so that
            // screen y runs downward, at the distance where the 20° horizontal field of view spans
            // the control's width: for a width of 800, 800 / tan(10°) / 2 ≈ 2268.6, so z ≈
            // -2268.6.
            m_viewport3D.Camera = new PerspectiveCamera(new Point3D(senderSize.Width/2.0, senderSize.Height/2.0,
                -senderSize.Width/Math.Tan(fieldOfView/2.0*Math.PI/180.0)/2.0), new Vector3D(0, 0, 1),
                new Vector3D(0, -1, 0), fieldOfView);
            m_viewport3D.ClipToBounds = false;
            var light = new ModelVisual3D();
            light.Content = new AmbientLight(Colors.White);
            // A light is added on every explosion; the finishing tick clears all children, light
            // included.
            m_viewport3D.Children.Add(light);
            m_viewport3D.Visibility = Visibility.Visible;

            var mousePos = Mouse.GetPosition(sender);
            // The blast origin sits at the mouse, half a width beyond the tile plane on the far
            // side from the camera, so the tiles are pushed towards the viewer.
            var expPoint = new Point3D(mousePos.X, mousePos.Y, 0.5*senderSize.Width);
            int nCols = 10;
            int nRows = 10;
            // The longer side keeps 10 tiles and the other is scaled so tiles stay roughly square:
            // 800×600 gives 10 columns and (int)(10×600/800) = 7 rows. A side under a tenth of the
            // other gives 0, and no tiles are built.
            if (senderSize.Width > senderSize.Height)
            {
                nRows = (int) (nCols*senderSize.Height/senderSize.Width);
            }
            else
            {
                nCols = (int) (nRows*senderSize.Width/senderSize.Height);
            }
            // Per-tile step in texture space, as fractions of 1, and in model space, in units
            // along x and y.
            var xTexStep = 1.0/nCols;
            var yTexStep = 1.0/nRows;
            var xstep = new Vector3D(senderSize.Width*xTexStep, 0, 0);
            var ystep = new Vector3D(0, senderSize.Height*yTexStep, 0);
            // CreateBrush leaves the brush unfrozen, which the tick handler needs in order to
            // change its opacity.
            var cloneBrush = CreateBrush(this);
            var material = new DiffuseMaterial(cloneBrush);
            // Per-tile state indexed by offset / 4: velocity, rotation vector and current centre,
            // each applied once per tick.
            var velocities = new Vector3D[nCols*nRows];
            var angularVelocities = new Vector3D[nCols*nRows];
            var centers = new Point3D[nCols*nRows];
            // Each tile has four corners and six triangle indices, so the capacities are preset to
            // the final counts.
            var positions = new Point3DCollection(4*nCols*nRows);
            var textureCoordinates = new PointCollection(4*nCols*nRows);
            var triangleIndices = new Int32Collection(6*nCols*nRows);
            var offset = 0;
            for (var x = 0; x < nCols; x++)
            {
                for (var y = 0; y < nRows; y++)
                {
                    // Tile (x, y) starts at its grid position on the z = 0 plane; its corners go
                    // top-left, top-right, bottom-right, bottom-left.
                    var point = (Point3D)(x*xstep + y*ystep);
                    positions.Add(point);
                    positions.Add(point + xstep);
                    positions.Add(point + xstep + ystep);
                    positions.Add(point + ystep);
                    textureCoordinates.Add(new Point(x*xTexStep, y*yTexStep));
                    textureCoordinates.Add(new Point((x + 1)*xTexStep, y*yTexStep));
                    textureCoordinates.Add(new Point((x + 1)*xTexStep, (y + 1)*yTexStep));
                    textureCoordinates.Add(new Point(x*xTexStep, (y + 1)*yTexStep));
                    // Two triangles, (0,2,1) and (0,3,2), cover each quad; the BackMaterial set
                    // below keeps a tile visible from either side once it turns.
                    triangleIndices.Add(offset);
                    triangleIndices.Add(offset + 2);
                    triangleIndices.Add(offset + 1);
                    triangleIndices.Add(offset);
                    triangleIndices.Add(offset + 3);
                    triangleIndices.Add(offset + 2);

                    // Each corner's vector from the blast point, divided by its squared length,
                    // has length 1/distance and points away from the blast: a corner 400 units
                    // straight ahead of it gives (0, 0, -0.0025).
                    var elemVelocity = positions[offset] - expPoint;
                    var elemVelocity2 = positions[offset + 1] - expPoint;
                    var elemVelocity3 = positions[offset + 2] - expPoint;
                    var elemVelocity4 = positions[offset + 3] - expPoint;
                    elemVelocity /= elemVelocity.LengthSquared;
                    elemVelocity2 /= elemVelocity2.LengthSquared;
                    elemVelocity3 /= elemVelocity3.LengthSquared;
                    elemVelocity4 /= elemVelocity4.LengthSquared;

                    // Summed over the four corners and scaled by twice the width, this is the
                    // tile's move per tick; with width 800 and corners near that example, about
                    // 1600 × -0.01 = -16 along z, so tiles near the blast travel fastest.
                    velocities[offset/4] = 2*senderSize.Width*(elemVelocity + elemVelocity2 + elemVelocity3 +
                                                               elemVelocity4);

                    var center = centers[offset/4] = (Point3D)((x + 0.5)*xstep + ((y + 0.5)*ystep));
                    // Angular velocity sums each corner's push crossed with its arm from the tile
                    // centre, times 200; its direction is the spin axis and its length, in
                    // degrees, the turn per tick.
                    angularVelocities[offset/4] = 200*
                                                  (Vector3D.CrossProduct(elemVelocity, positions[offset] - center) +
                                                   Vector3D.CrossProduct(elemVelocity2, positions[offset + 1] - center) +
                                                   Vector3D.CrossProduct(elemVelocity3, positions[offset + 2] - center) +
                                                   Vector3D.CrossProduct(elemVelocity4, positions[offset + 3] - center));

                    offset += 4;
                }
            }

            var mesh = new MeshGeometry3D();
            mesh.Positions = positions;
            mesh.TextureCoordinates = textureCoordinates;
            mesh.TriangleIndices = triangleIndices;

            var model = new GeometryModel3D(mesh, material);
            model.BackMaterial = material;
            var geometry = new ModelVisual3D();
            geometry.Content = model;
            m_viewport3D.Children.Add(geometry);

            // The timer ticks about 60 times a second and each tick takes opacityDelta from the
            // brush: with Duration 0.5 that is 1/30 per tick over about 30 ticks.
            var timer = new DispatcherTimer();
            var ticks = 0;
            var opacityDelta = 1.0/(Duration*60.0);

            timer.Interval = TimeSpan.FromSeconds(0.0166666666666667);
            timer.Tick += (d, e) =>
            {
                cloneBrush.Opacity = 1 - (++ticks*opacityDelta);
                // The run ends once opacity falls below one step; clearing removes both the tiles
                // and the light added for this explosion.
                if (cloneBrush.Opacity < opacityDelta)
                {
                    timer.Stop();
                    m_viewport3D.Children.Clear();
                    m_viewport3D.Visibility = Visibility.Collapsed;
                    return;
                }

                mesh.Positions = null; // bind to nothing while we change it
                // One rotation and one transform serve every tile in this tick, reset with each
                // tile's axis, angle and centre.
                var rotation = new AxisAngleRotation3D();
                var xform = new RotateTransform3D(rotation);
                for (var i = 0; i < positions.Count; i += 4)
                {
                    var elemVelocity = velocities[i/4];
                    rotation.Axis = angularVelocities[i/4];
                    rotation.Angle = angularVelocities[i/4].Length;
                    xform.CenterX = centers[i/4].X;
                    xform.CenterY = centers[i/4].Y;
                    xform.CenterZ = centers[i/4].Z;
                    // Each corner turns about the tile's current centre and then moves by the
                    // tile's velocity; positions persist between ticks, so spin and travel
                    // accumulate.
                    positions[i] = xform.Transform(positions[i]) + elemVelocity;
                    positions[i + 1] = xform.Transform(positions[i + 1]) + elemVelocity;
                    positions[i + 2] = xform.Transform(positions[i + 2]) + elemVelocity;
                    positions[i + 3] = xform.Transform(positions[i + 3]) + elemVelocity;

                    // The centre moves with the tile so the next tick's rotation pivots on the
                    // tile and not on its starting place.
                    centers[i/4] += elemVelocity;
                }

                mesh.Positions = positions;
            };
            timer.Start();
        }

        /// <summary>
        /// Renders the given element into a 96 dpi bitmap the size of this control, so one
        /// device-independent unit is one pixel, and wraps it in an image brush. The brush is left
        /// unfrozen so its opacity can change, and the cache hints are set on it for its use on the
        /// 3D tiles.
        /// </summary>
        Brush CreateBrush(FrameworkElement v)
        {
            if (v == null) throw new ArgumentNullException("v");

            var rtb = new RenderTargetBitmap((int) ActualWidth, (int) ActualHeight, 96.0, 96.0,
                PixelFormats.Pbgra32);
            rtb.Render(v);
            var result = new ImageBrush(rtb)
            {
                ViewportUnits = BrushMappingMode.Absolute
            };
            RenderOptions.SetCachingHint(result, CachingHint.Cache);
            RenderOptions.SetCacheInvalidationThresholdMinimum(result, 40.0);
            return result;
        }

        /// <summary>
        /// Builds a frozen DoubleAnimation from from to to lasting Duration seconds. A quadratic
        /// ease in the given mode is attached only when useEasingFunction is true and
        /// EasingAmplitude is non-zero; every other case runs linearly. The optional whenDone
        /// handler is hooked to Completed before freezing.
        /// </summary>
        private AnimationTimeline CreateAnimation(double from, double to, EventHandler whenDone = null,
            bool useEasingFunction = false, EasingMode easingMode = EasingMode.EaseIn)
        {
            var duration = new Duration(TimeSpan.FromSeconds(Duration));
            DoubleAnimation animation;
            if (EasingAmplitude != 0.0)
            {
                if (useEasingFunction)
                {
                    IEasingFunction easing = new QuadraticEase {EasingMode = easingMode};
                    animation = new DoubleAnimation(from, to, duration)
                    {
                        EasingFunction = easing
                    };
                }
                else
                {
                    animation = new DoubleAnimation(from, to, duration);
                }
            }
            else
            {
                animation = new DoubleAnimation(from, to, duration);
            }
            if (whenDone != null)
            {
                animation.Completed += whenDone;
            }
            animation.Freeze();
            return animation;
        }

        /// <summary>
        /// Takes the same 96 dpi snapshot as CreateBrush but freezes the brush, since the paint
        /// shapes only display it; the caller fills both paint shapes with this one instance.
        /// </summary>
        private Brush CreateBrushFromVisual(Visual v)
        {
            if (v == null) throw new ArgumentNullException("v");

            var rtb = new RenderTargetBitmap((int) ActualWidth, (int) ActualHeight, 96.0, 96.0,
                PixelFormats.Pbgra32);
            rtb.Render(v);
            var result = new ImageBrush(rtb);
            result.Freeze();
            return result;
        }

        /// <summary>
        /// Cuts one snapshot at the split height. With a height of 600 and a split of 0.25, the
        /// first crop covers rows 0 to 149 (150 tall) and the second starts at row 150 and is 450
        /// tall; each split shape's height is set to match the crop it shows.
        /// </summary>
        private void CreateBrushesFromVisual(Visual visual, Shape lowerPaintArea, Shape upperPaintArea)
        {
            if (visual == null) throw new ArgumentNullException("visual");

            var rtb = new RenderTargetBitmap((int) ActualWidth, (int) ActualHeight, 96.0, 96.0,
                PixelFormats.Pbgra32);
            rtb.Render(visual);
            var upperImage = new Image();
            var lowerImage = new Image();
            upperImage.Width = ActualWidth;
            upperImage.Height = ActualHeight*(1 - RelativeSizeOfSplittingPanels);
            lowerImage.Width = ActualWidth;
            lowerImage.Height = ActualHeight*RelativeSizeOfSplittingPanels;

            var lowerSource = new CroppedBitmap(rtb,
                new Int32Rect(0, 0, (int) rtb.Width, (int) (ActualHeight*RelativeSizeOfSplittingPanels)));
            var upperSource = new CroppedBitmap(rtb,
                new Int32Rect(0, (int) (ActualHeight*RelativeSizeOfSplittingPanels), (int) rtb.Width,
                    (int) (ActualHeight*(1 - RelativeSizeOfSplittingPanels))));

            // lowerPaintArea receives the bottom crop at the lower height and upperPaintArea the
            // top crop at the upper height.
            lowerPaintArea.Fill = new ImageBrush(upperSource);
            lowerPaintArea.Height = ActualHeight*(1 - RelativeSizeOfSplittingPanels);
            upperPaintArea.Fill = new ImageBrush(lowerSource);
            upperPaintArea.Height = ActualHeight*RelativeSizeOfSplittingPanels;
        }

        /// <summary>
        /// The frame-rate timer is released and the CompositionTarget.Rendering subscription is
        /// removed. Any running explosion DispatcherTimer is left as it is.
        /// </summary>
        public void Dispose()
        {
            // _timer exists only after a measurement has started.
            if (_timer != null)
            {
                _timer.Dispose();
            }
            if (_initializedFpsMeasureing)
            {
                // CompositionTarget.Rendering is a static event, so removing the handler stops the
                // render loop from calling into this instance; clearing the flag lets a later
                // transition subscribe again.
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                _initializedFpsMeasureing = false;
            }
        }
    }
}
