/*
 * Animates the replacement of a content control's content. When Content changes, OnContentChanged
 * renders the presenter into a bitmap and paints it onto template shapes.
 * BeginAnimateContentReplacement then picks a translate, scale, split or scroll routine that moves
 * the snapshot and the presenter with RenderTransforms. Each routine builds its timelines through
 * CreateAnimation, which reads Duration at call time. The first animated change also hooks
 * CompositionTarget.Rendering to count frames, and a one-shot timer started on the first counted
 * frame compares that count with minFps. If too few frames were drawn, it sets a static flag that
 * stops animation for every instance.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Dalrotia.Optimizer.UI.Common;
using Dalrotia.Optimizer.UI.ViewModels;

namespace Dalrotia.Optimizer.UI.Views {
	/// <summary>
	/// Expects a template with PART_PaintArea, PART_PaintAreaAbove, PART_UpperPaintArea and
	/// PART_LowerPaintArea shapes and a PART_MainContent presenter; without the paint area and the
	/// presenter, content changes are shown without animation.
	/// </summary>
	public class AnimatedContentControl : ContentControl, IHasContent {
		/// <summary>
		/// Contains standard types of animations.
		/// </summary>
		public enum Animation {
			None, Translate, Scale, HorizontalSplit, Scroll, ScrollBack
		}
		/// <summary>
		/// Contains standard directions for animations.
		/// </summary>
		public enum Direction {
			Up, Down, Left, Right, Center
		}
		/// <summary>
		/// Type of animation that triggered when the Content is changed.
		/// </summary>
		public Animation AnimationType
		{
			get { return (Animation)GetValue(AnimationTypeProperty); }
			set { SetValue(AnimationTypeProperty, value); }
		}
		/// <summary>
		/// None, the default, makes OnContentChanged skip all snapshot and animation work.
		/// </summary>
		public static readonly DependencyProperty AnimationTypeProperty = DependencyProperty.Register("AnimationType", typeof(Animation), typeof(AnimatedContentControl), new PropertyMetadata(Animation.None));
		/// <summary>
		/// Direction of the transition, where the new content comes from. For ex It comes from left side to right side.
		/// </summary>
		public Direction TransitionDirection
		{
			get { return (Direction)GetValue(TransitionDirectionProperty); }
			set { SetValue(TransitionDirectionProperty, value); }
		}
		/// <summary>
		/// Read on each change; for HorizontalSplit with a panel size at or below 0, or at or above
		/// 1, it is overwritten with Down or Up.
		/// </summary>
		public static readonly DependencyProperty TransitionDirectionProperty = DependencyProperty.Register("TransitionDirection", typeof(Direction), typeof(AnimatedContentControl), new PropertyMetadata(Direction.Up));

		/// <summary>
		/// Duration of the transition in seconds.
		/// </summary>
		public double Duration
		{
			get { return (double)GetValue(DurationProperty); }
			set { SetValue(DurationProperty, value); }
		}
		/// <summary>
		/// Seconds; converted to a TimeSpan in CreateAnimation, and also the length of the
		/// frame-rate sampling window.
		/// </summary>
		public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(double), typeof(AnimatedContentControl), new PropertyMetadata(0.5));

		/// <summary>
		/// Frames counted by CompositionTarget_Rendering during one sampling window; CheckFps
		/// resets it to zero.
		/// </summary>
		int m_frameCount;
		/// <summary>
		/// True from the first counted frame until CheckFps ends the window, so only one timer
		/// exists per window.
		/// </summary>
		bool m_fpsTrackingRunning;
		/// <summary>
		/// Plain copy of Duration taken on the dispatcher, so the timer callback, which runs on a
		/// thread-pool thread, can use it without reading a dependency property.
		/// </summary>
		double _duration = 0.5;
		Timer m_timer;
		/// <summary>
		/// Makes sure the Rendering handler is added only once per instance.
		/// </summary>
		bool initializedFpsMeasureing;
		/// <summary>
		/// Minimum frames per second; with a Duration of 0.5 the window needs at least 7.5 frames,
		/// so 7 fails and 8 passes.
		/// </summary>
		static int minFps = 15;
		/// <summary>
		/// Static, so it is shared by every instance: one slow sample turns animation off for all
		/// of them for the rest of the process.
		/// </summary>
		static bool animationDisabled;
		/// <summary>
		/// Gates frame counting so that frames are counted only after an animation has started.
		/// </summary>
		bool checkFps = false;

		public Point OldTransformOrigin
		{
			get { return (Point)GetValue(OldTransformOriginProperty); }
			set { SetValue(OldTransformOriginProperty, value); }
		}

		public Point NewTransformOrigin
		{
			get { return (Point)GetValue(NewTransformOriginProperty); }
			set { SetValue(NewTransformOriginProperty, value); }
		}

		public double EasingAmplitude
		{
			get { return (double)GetValue(EasingAmplitudeProperty); }
			set { SetValue(EasingAmplitudeProperty, value); }
		}

		public double RelativeSizeOfSplittingPanels
		{
			get { return (double)GetValue(RelativeSizeOfSplittingPanelsProperty); }
			set { SetValue(RelativeSizeOfSplittingPanelsProperty, value); }
		}
		/// <summary>
		/// Centre origins by default; the scale and split routines overwrite them for each
		/// direction.
		/// </summary>
		public static readonly DependencyProperty OldTransformOriginProperty = DependencyProperty.Register("OldTransformOrigin", typeof(Point), typeof(AnimatedContentControl), new PropertyMetadata(new Point(0.5, 0.5)));

		public static readonly DependencyProperty NewTransformOriginProperty = DependencyProperty.Register("NewTransformOrigin", typeof(Point), typeof(AnimatedContentControl), new PropertyMetadata(new Point(0.5, 0.5)));

		public static readonly DependencyProperty EasingAmplitudeProperty = DependencyProperty.Register("EasingAmplitude", typeof(double), typeof(AnimatedContentControl), new PropertyMetadata((double)0));

		/// <summary>
		/// Fraction of the height given to the upper panel in a split; the default of 1.0 makes
		/// HorizontalSplit fall back to an upward Scale.
		/// </summary>
		public static readonly DependencyProperty RelativeSizeOfSplittingPanelsProperty = DependencyProperty.Register("RelativeSizeOfSplittingPanels", typeof(double), typeof(AnimatedContentControl), new PropertyMetadata(1.0));
		static AnimatedContentControl()
		{
			// Makes the theme look up a style keyed by this type, and that style supplies the
			// PART_ template.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedContentControl), new FrameworkPropertyMetadata(typeof(AnimatedContentControl)));
		}
		Shape m_paintArea;
		Shape m_upperPaintArea;
		Shape m_lowerPaintArea;
		Shape m_paintAreaAbove;
		ContentPresenter m_mainContent;
		public override void OnApplyTemplate()
		{
			// Parts are found with as-casts, so a missing or wrongly typed part leaves its field
			// null instead of throwing.
			m_paintArea = Template.FindName("PART_PaintArea", this) as Shape;
			m_paintAreaAbove = Template.FindName("PART_PaintAreaAbove", this) as Shape;
			m_upperPaintArea = Template.FindName("PART_UpperPaintArea", this) as Shape;
			m_lowerPaintArea = Template.FindName("PART_LowerPaintArea", this) as Shape;
			m_mainContent = Template.FindName("PART_MainContent", this) as ContentPresenter;
			base.OnApplyTemplate();
		}
		protected override void OnContentChanged(object oldContent, object newContent)
		{
			// Animates only when the required parts exist, an animation type is set, the
			// frame-rate check has not disabled animation, and the control is at least one pixel
			// in each dimension after truncation; a width of 0.7 becomes 0 and is skipped, because
			// RenderTargetBitmap needs a positive pixel size.
			if (m_paintArea != null && m_mainContent != null && AnimationType != Animation.None && !animationDisabled && (int)ActualWidth > 0 && (int)ActualHeight > 0) {
				// A real split needs two panel snapshots; a size of 0.25 on a control 400 high
				// gives a 100-pixel upper slice and a 300-pixel lower one.
				if ((AnimationType == Animation.HorizontalSplit) && (RelativeSizeOfSplittingPanels < 1 && RelativeSizeOfSplittingPanels > 0))
					CreateBrushesFromVisual(m_mainContent, m_lowerPaintArea, m_upperPaintArea);
				else {
					// One frozen brush is shared by both overlay shapes; they start hidden, and
					// each routine makes visible the one it animates.
					var backgroundBrush = CreateBrushFromVisual(m_mainContent);
					m_paintArea.Fill = backgroundBrush;
					m_paintArea.Visibility = Visibility.Hidden;

					m_paintAreaAbove.Fill = backgroundBrush;
					m_paintAreaAbove.Visibility = Visibility.Hidden;
				}
			
				// Runs only inside the guard above, so the routines do not check the parts for
				// null themselves.
				BeginAnimateContentReplacement();
				
			}
			base.OnContentChanged(oldContent, newContent);
		}
		void BeginAnimateContentReplacement()
		{
			// Hooked once and never removed; the handler ignores frames while checkFps is false.
			if (!initializedFpsMeasureing) {
				initializedFpsMeasureing = true;
				CompositionTarget.Rendering += CompositionTarget_Rendering;
			}
			if (!animationDisabled) {
				checkFps = true;
				// Invoke runs synchronously on the application dispatcher, so _duration is set
				// before any frame of this animation is counted.
				Application.Current.Dispatcher.Invoke(new Action(() =>_duration = Duration));
			}
			switch (AnimationType) {
				case Animation.Translate:
					BeginTranslateAnimateContentReplacement();
					break;
				case Animation.Scale:
					BeginScaleAnimateContentReplacement();
					break;
				case Animation.HorizontalSplit:
					// Out-of-range sizes turn the split into a full-height scale: 0 or less scales
					// downward and 1 or more scales upward, and the direction change stays on the
					// property.
					if (RelativeSizeOfSplittingPanels <= 0) {
						TransitionDirection = Direction.Down;
						BeginScaleAnimateContentReplacement();
					} else if (RelativeSizeOfSplittingPanels >= 1) {
						TransitionDirection = Direction.Up;
						BeginScaleAnimateContentReplacement();
					} else
						BeginHorizontalSplitContentReplacement();
					break;
				case Animation.Scroll:
					BeginScrollAnimateContentReplacement();
					break;
				case Animation.ScrollBack:
					BeginScrollBackAnimateContentReplacement();
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Timer callback, run once per window. With a window of 0.5 s, 10 frames logs 20 fps and,
		/// being at least 7.5, leaves animation on; 7 frames logs 14 fps and disables animation for
		/// every instance.
		/// </summary>
		private void CheckFps(object state)
		{
			m_timer.Dispose();
			checkFps = false;
			Trace.WriteLine((int)(m_frameCount / _duration) + " fps");
			if (m_frameCount < (minFps * _duration)) {
				if (MixpanelViewHelper.MixpanelService != null)
					MixpanelHelper.SendGeneralEvent(MixpanelViewHelper.MixpanelService, "disabled animations");
				animationDisabled = true;
			}
			// Clearing these lets the next animated change start a new window with a new timer.
			m_frameCount = 0;
			m_fpsTrackingRunning = false;
		}

		/// <summary>
		/// Runs on every rendered frame for the life of the control, but counts only while checkFps
		/// is set.
		/// </summary>
		void CompositionTarget_Rendering(object sender, EventArgs e)
		{
			if (!checkFps)
				return;

			if (m_fpsTrackingRunning == false) {
				m_fpsTrackingRunning = true;
				// One-shot timer (period -1) due after the animation length, for example 500 ms
				// for 0.5 s; the window starts at the first rendered frame, not at the content
				// change.
				m_timer = new Timer(CheckFps, null, (int)(1000 * _duration), -1);
			}
			m_frameCount++;
		}

		/// <summary>
		/// Slides the snapshot overlay away in TransitionDirection, from offset 0 to a full width
		/// or height, uncovering the new content in place; the overlay is hidden when the animation
		/// completes. Center starts nothing.
		/// </summary>
		void BeginScrollBackAnimateContentReplacement()
		{
			// Create a RenderTransform
			var t = new TranslateTransform();
			m_paintAreaAbove.RenderTransform = t;
			m_paintAreaAbove.Visibility = Visibility.Visible;
			switch (TransitionDirection) {
				case Direction.Down:
					t.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0, ActualHeight, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Up:
					t.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0, -ActualHeight, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Left:
					t.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0, -ActualWidth, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Right:
					t.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0, ActualWidth, (s, e) => { m_paintAreaAbove.Visibility = Visibility.Hidden; }));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Slides the new content in from a full width or height away to 0 while the snapshot stays
		/// still underneath, then hides the snapshot; Down starts the content at -ActualHeight,
		/// above the control.
		/// </summary>
		void BeginScrollAnimateContentReplacement()
		{
			// Create a RenderTransform
			var t = new TranslateTransform();
			m_mainContent.RenderTransform = t;
			m_paintArea.Visibility = Visibility.Visible;
			// Clears any transform left on the paint area by an earlier scale or translate, so the
			// snapshot stays unmoved.
			m_paintArea.RenderTransform = null;
			switch (TransitionDirection) {
				case Direction.Down:
					t.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(-ActualHeight, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Up:
					t.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(ActualHeight, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Left:
					t.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(ActualWidth, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Right:
					t.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(-ActualWidth, 0, (s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Mirror of the split: the presenter shrinks to 0 about the row at the split fraction
		/// while both panel snapshots grow from 0 to 1.
		/// </summary>
		void BeginReverseSplitContentReplacement()
		{
			var mainContentTransform = new ScaleTransform();
			var upperTransform = new ScaleTransform();
			var lowerTransform = new ScaleTransform();
			m_upperPaintArea.RenderTransform = upperTransform;
			m_lowerPaintArea.RenderTransform = lowerTransform;
			m_mainContent.RenderTransform = mainContentTransform;
			m_paintArea.Visibility = Visibility.Visible;
			OldTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);
			mainContentTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));

			upperTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));
			lowerTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));
		}

		/// <summary>
		/// New content grows from zero height about the split line stored in NewTransformOrigin,
		/// while the upper and lower snapshots each collapse from 1 to 0.
		/// </summary>
		void BeginHorizontalSplitContentReplacement()
		{
			var mainContentTransform = new ScaleTransform();
			var upperTransform = new ScaleTransform();
			var lowerTransform = new ScaleTransform();
			m_upperPaintArea.RenderTransform = upperTransform;
			m_lowerPaintArea.RenderTransform = lowerTransform;
			m_mainContent.RenderTransform = mainContentTransform;
			m_paintArea.Visibility = Visibility.Visible;
			NewTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);
			mainContentTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));

			upperTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));
			lowerTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));
		}

		/// <summary>
		/// The old snapshot shrinks to 0 and the new content grows from 0 along the same axis; for
		/// Down the new origin is the top edge and the old origin the bottom edge, while Left and
		/// Right use the vertical edges.
		/// </summary>
		void BeginScaleAnimateContentReplacement()
		{
			var mainContentTransform = new ScaleTransform();
			var paintAreaTransform = new ScaleTransform();
			m_paintArea.RenderTransform = paintAreaTransform;
			m_mainContent.RenderTransform = mainContentTransform;
			m_paintArea.Visibility = Visibility.Visible;
			switch (TransitionDirection) {
				case Direction.Down:
					NewTransformOrigin = new Point(0.5, 0);
					OldTransformOrigin = new Point(0.5, 1);
					mainContentTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));

					paintAreaTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));
					break;
				case Direction.Up:
					NewTransformOrigin = new Point(0.5, 1);
					OldTransformOrigin = new Point(0.5, 0);
					mainContentTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));

					paintAreaTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));
					break;
				case Direction.Left:
					NewTransformOrigin = new Point(1, 0.5);
					OldTransformOrigin = new Point(0, 0.5);
					mainContentTransform.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(0, 1));

					paintAreaTransform.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(1, 0));
					break;
				case Direction.Right:
					NewTransformOrigin = new Point(0, 0.5);
					OldTransformOrigin = new Point(1, 0.5);
					mainContentTransform.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(0, 1));

					paintAreaTransform.BeginAnimation(ScaleTransform.ScaleXProperty, CreateAnimation(1, 0));
					break;
				case Direction.Center:
					NewTransformOrigin = new Point(0.5, 0.5);
					OldTransformOrigin = new Point(0.5, RelativeSizeOfSplittingPanels);
					// Center builds the growth with a Duration of 0 so the new content appears at
					// full size at once, then restores Duration so only the snapshot shrinks over
					// time; CreateAnimation reads Duration when called, so this order matters.
					var oldDuration = Duration;
					Duration = 0;
					mainContentTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(0, 1));
					Duration = oldDuration;
					paintAreaTransform.BeginAnimation(ScaleTransform.ScaleYProperty, CreateAnimation(1, 0));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Moves both together: the new content goes from a full size away to 0, and the snapshot
		/// goes from 0 to a full size the other way, so they travel side by side; only the
		/// snapshot's animation hides it when done.
		/// </summary>
		void BeginTranslateAnimateContentReplacement()
		{
			// Create a RenderTransform
			var mainContentTransform = new TranslateTransform();

			// Create the TranslateTransform.
			var paintAreaTransform = new TranslateTransform();

			m_paintArea.RenderTransform = paintAreaTransform;
			m_mainContent.RenderTransform = mainContentTransform;
			m_paintArea.Visibility = Visibility.Visible;

			switch (TransitionDirection) {
				case Direction.Down:
					mainContentTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(-ActualHeight, 0));

					paintAreaTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0, ActualHeight,
						(s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Up:
					mainContentTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(ActualHeight, 0));
					paintAreaTransform.BeginAnimation(TranslateTransform.YProperty, CreateAnimation(0, -ActualHeight,
						(s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Left:
					mainContentTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(ActualWidth, 0));

					paintAreaTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0, -ActualWidth,
						(s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				case Direction.Right:
					mainContentTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(-ActualWidth, 0));

					paintAreaTransform.BeginAnimation(TranslateTransform.XProperty, CreateAnimation(0, ActualWidth,
						(s, e) => { m_paintArea.Visibility = Visibility.Hidden; }));
					break;
				default:
					break;
			}
		}
		/// <summary>
		/// Builds a linear timeline of Duration seconds from the start value to the end value. The
		/// Completed handler must be attached before Freeze, because a frozen timeline cannot be
		/// changed afterwards.
		/// </summary>
		AnimationTimeline CreateAnimation(double from, double to, EventHandler whenDone = null)
		{
			var dur = new Duration(TimeSpan.FromSeconds(Duration));
			DoubleAnimation animation;
			if (EasingAmplitude != 0) {
				animation = new DoubleAnimation(from, to, dur);
			} else
				animation = new DoubleAnimation(from, to, dur);
			if (whenDone != null)
				animation.Completed += whenDone;
			animation.Freeze();
			return animation;
		}
		/// <summary>
		/// Takes a snapshot at 96 DPI, sized to the control's truncated pixel size; a null visual
		/// throws ArgumentNullException.
		/// </summary>
		Brush CreateBrushFromVisual(Visual v)
		{
			if (v == null) throw new ArgumentNullException("v");
			// Render to a bitmap.
			var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(v);
			// Create the brush.
			var brush = new ImageBrush(bitmap);
			// Freeze it to improve performance.
			brush.Freeze();
			return brush;
		}

		/// <summary>
		/// Renders once, then crops the bitmap at y = ActualHeight × fraction; with a height of 400
		/// and 0.25, the upper crop is rows 0–99 and the lower crop starts at row 100 and spans 300
		/// rows. The shape heights are set to match the crops.
		/// </summary>
		private void CreateBrushesFromVisual(Visual visual, Shape lowerPaintArea, Shape upperPaintArea)
		{
			if (visual == null) throw new ArgumentNullException("visual");
			var bitmap = new RenderTargetBitmap((int)ActualWidth, (int)ActualHeight, 96, 96, PixelFormats.Pbgra32);
			bitmap.Render(visual);
			var lowerPaintAreaImage = new Image();
			var upperPaintAreaImage = new Image();
			lowerPaintAreaImage.Width = ActualWidth;
			lowerPaintAreaImage.Height = ActualHeight * (1 - RelativeSizeOfSplittingPanels);
			upperPaintAreaImage.Width = ActualWidth;
			upperPaintAreaImage.Height = ActualHeight * RelativeSizeOfSplittingPanels;
			var upperPaintAreaBitmap = new CroppedBitmap(bitmap,new Int32Rect(0, 0, (int)bitmap.Width, (int)(ActualHeight * RelativeSizeOfSplittingPanels)));
			var lowerPaintAreaBitmap = new CroppedBitmap(bitmap,new Int32Rect(0, (int)(ActualHeight * RelativeSizeOfSplittingPanels), (int)bitmap.Width, (int)(ActualHeight * (1 - RelativeSizeOfSplittingPanels))));
			lowerPaintArea.Fill = new ImageBrush(lowerPaintAreaBitmap);
			lowerPaintArea.Height = ActualHeight * (1 - RelativeSizeOfSplittingPanels);

			upperPaintArea.Fill = new ImageBrush(upperPaintAreaBitmap);
			upperPaintArea.Height = ActualHeight * RelativeSizeOfSplittingPanels;
		}
	}
}
