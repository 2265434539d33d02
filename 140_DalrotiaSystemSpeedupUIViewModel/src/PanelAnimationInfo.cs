/*
 * Settings for a panel animation, with nested enums naming its possible directions and kinds.
 */
using Microsoft.Practices.Prism.ViewModel;

namespace Dalrotia.SystemSpeedup.UI.ViewModels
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
        };

        public enum Animation
        {
            None,
            Translate,
            Scale,
            HorizontalSplit,
	    Scroll,
            ScrollBack,
        };

        /// <summary>
        /// Held as a string rather than the Animation enum, so no value is checked against the enum
        /// names here; TransitionDirection works the same way against Direction.
        /// </summary>
        public string AnimationType { get; set; }
        public double Duration { get; set; }
        public double EasingAmplitude { get; set; }
        public double RelativeSizeOfSplittingPanels { get; set; }
        public string TransitionDirection { get; set; }
    }
}
