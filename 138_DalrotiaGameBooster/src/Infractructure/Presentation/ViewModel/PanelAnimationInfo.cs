/*
 * Plain data holder describing one panel transition: animation kind, duration, easing, split size
 * and direction, with the kind and direction stored as text rather than as the nested enums.
 */
namespace Dalrotia.GameBooster.Infractructure.Presentation.ViewModel
{
    using Dalrotia.GameBooster.Core.CommonUtils;

    public class PanelAnimationInfo
    {
        public enum Animation
        {
            None,
            Translate,
            Scale,
            HorizontalSplit,
            Scroll,
            ScrollBack,
            Empty,
            ZoomIn,
            SmoothZoomIn,
            Slide,
            FlipInRight,
            Fade
        }

        public enum Direction
        {
            Up,
            Down,
            Left,
            Right,
            Center
        }

        /// <summary>
        /// Holds an Animation enum name as text, as filled in by ProxyViewModel.SetActivePage
        /// through ToString.
        /// </summary>
        public string AnimationType
        {
            get;
            set;
        }

        public double Duration
        {
            get;
            set;
        }

        public double EasingAmplitude
        {
            get;
            set;
        }

        public double RelativeSizeOfSplittingPanels
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a Direction enum name as text.
        /// </summary>
        public string TransitionDirection
        {
            get;
            set;
        }
    }
}
