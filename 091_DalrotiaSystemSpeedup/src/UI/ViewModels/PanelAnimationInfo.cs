/*
 * Plain settings for a panel transition. The text properties hold names of the nested Animation
 * and Direction values, such as "Scale" or "Left", rather than the enum values themselves.
 */
namespace Dalrotia.SystemSpeedup.UI.ViewModels
{
    public class PanelAnimationInfo
    {
        public string AnimationType { get; set; }
        public double Duration { get; set; }
        public double EasingAmplitude { get; set; }
        /// <summary>
        /// A fraction, set to 0.5 for transitions built by the proxy view model.
        /// </summary>
        public double RelativeSizeOfSplittingPanels { get; set; }
        public string TransitionDirection { get; set; }

        public enum Animation
        {
            None,
            Translate,
            Scale,
            HorizontalSplit,
            Scroll,
            ScrollBack,
            // used by the SystemSpeedup view models (140), declared nowhere
            Curtain, Dissolve, Fade, FadeAndMove, FadeOut, MoveFrom, MoveIn, Slide, SlideAndFade, SlideIn, Wipe
        };

        public enum Direction
        {
            Up,
            Down,
            Left,
            Right,
            Center,
            // used by the SystemSpeedup view models (140), declared nowhere
            Down_to_Up, Right_to_Left, FromLeft, FromRight, Horizontal, Vertical
        };
    }
}
