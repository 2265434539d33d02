/*
 * Holds the settings for one panel transition: the animation kind and direction as strings, plus
 * duration, easing amplitude and the relative size of splitting panels. The two enums supply the
 * names whose ToString values fill those strings.
 */
namespace Dalrotia.PrivacyPal.Infractructure.Presentation.ViewModel
{
    public class PanelAnimationInfo
    {
        // ReSharper disable InconsistentNaming
        public enum Animation
        {
            /// <summary>
            /// None is zero, so a default Animation value is None.
            /// </summary>
            None = 0,
            Translate,
            Scale,
            HorizontalSplit,
            Scroll,
            ScrollBack,
            Explosion,
            Fade,
            Slide, FadeScale, Move, Transparency, ZoomIn // used by the view models
        }

        public enum Direction
        {
            Up = 0,
            Down,
            Left,
            Right,
            Center,
            Top, Downwards, LeftRight, Backward // used by the view models
        }
        // ReSharper restore InconsistentNaming


        #region Properties

        public string AnimationType { get; set; }

        public double Duration { get; set; }

        public double EasingAmplitude { get; set; }

        public double RelativeSizeOfSplittingPanels { get; set; }

        public string TransitionDirection { get; set; }

        #endregion Properties
    }
}
