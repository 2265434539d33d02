/*
 * Holds the four points of one cubic Bézier curve (start, end and two control points) as plain
 * settable values.
 */
using System.Windows.Media.Animation;
using System.Windows;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class BeizerCurveSegment
    {
        public Point StartPoint { get; set; }
        public Point EndPoint { get; set; }
        public Point FirstControlPoint { get; set; }
        public Point SecondControlPoint { get; set; }
    }
}
