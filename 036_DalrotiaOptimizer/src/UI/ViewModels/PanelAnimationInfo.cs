namespace Dalrotia.Optimizer.UI.ViewModels
{
	public class PanelAnimationInfo
	{
		public enum Direction
		{
			Up,
			Down,
			Left,
			Right,
			Center,
        // Further names the UI uses: directions of their own, then other names for the ones above (the new page
        // coming in from the top moves down).
        None, Next, Forward, Backward,
        Top = Up, Bottom = Down, FromTop = Down,
    };
		public enum Animation
		{
			None,
			Translate,
			Scale,
			HorizontalSplit,
            Scroll,
            ScrollBack,
        // Further names the UI uses.
        Alpha, Fade, GoBack, Horizontal, Overwrite, Slide,
    }

		/// <summary>
		/// The enum values are stored as names (via ToString), so renaming an enum member changes
		/// what the view receives.
		/// </summary>
		public string AnimationType { get; set; }
		public string TransitionDirection { get; set; }
		public double EasingAmplitude { get; set; }
		public double RelativeSizeOfSplittingPanels { get; set; }
		public double Duration { get; set; }
	}
}
