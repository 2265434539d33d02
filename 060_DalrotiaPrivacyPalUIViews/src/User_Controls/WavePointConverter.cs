/*
 * Converts a SingleWaveData into path segments: one cubic Bézier per curve segment, then three
 * straight lines through the corners (100,100), (100,0) and (0,0) of a 0–100 box. The value must
 * be a SingleWaveData.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;
using System.Globalization;

namespace Dalrotia.PrivacyPal.UI.Views.User_Controls
{
    public class WavePointConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            SingleWaveData singleWaveData = value as SingleWaveData;
            PathSegmentCollection segments = new PathSegmentCollection();

            foreach (BeizerCurveSegment obj in singleWaveData.BezierBeizerCurveSegments)
            {
                // Only the control points and the end point are used. A BezierSegment continues
                // from the previous point of its figure, so each segment's StartPoint plays no
                // part here.
                segments.Add(new BezierSegment(obj.FirstControlPoint, obj.SecondControlPoint, obj.EndPoint, true));
            }

            //add 3 more line segments to create an enclosed shape
            segments.Add(new LineSegment(new Point(100, 100), true));
            segments.Add(new LineSegment(new Point(100, 0), true));
            segments.Add(new LineSegment(new Point(0, 0), true));
            return segments;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
