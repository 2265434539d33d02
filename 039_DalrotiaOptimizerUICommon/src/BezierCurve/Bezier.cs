/*
 * Turns a WPF point collection into a dense, smoothed curve. GetBezier copies the X and Y
 * coordinates into parallel arrays and hands them to CreateSpline. CreateSpline asks
 * CubicSpline.FitGeometric for n * 100 samples and rebuilds points from the arrays it returns.
 * ArrayUtil is a separate helper that formats any array as a comma-separated string.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace BezierCurve
{
    /// <summary>
    /// based on http://en.wikipedia.org/wiki/Tridiagonal_matrix_algorithm
    /// http://mathworld.wolfram.com/CubicSpline.html
    /// </summary>
    public class Bezier
    {
        public static PointCollection GetBezier(PointCollection points)
        {
             // With 0, 1 or 2 points the input instance itself is returned rather than a copy, so
             // the caller gets back the same collection it passed in.
             if (points.Count < 3)
            {
                return points;
            }

            int length = points.Count;
            double[] x = new double[length];
            double[] y = new double[length];
            int i = 0;
            foreach (var point in points)
            {
                x[i] = point.X;
                y[i] = point.Y;
                i++;
            }

            PointCollection pointCollection = CreateSpline(x, y, length);
            return pointCollection;
        }

        //https://social.msdn.microsoft.com/Forums/vstudio/en-US/661e2abc-5465-4b5c-9bd3-e8ca673c9e0b/graph-smooth-line?forum=wpf
        private static PointCollection CreateSpline (double[] x, double[] y, int n)
        {
            int divided = 100;
            // The sample count grows with the input, e.g. 5 input points request 500 samples from
            // the fit.
            int finalNumber = n * divided;

            PointCollection coordinatesCollection = new PointCollection();

            double[] xSpline;
            double[] yResult;

            CubicSpline.FitGeometric(x, y, finalNumber, out xSpline, out yResult);

            int index = 0;
            foreach (double item in xSpline)
            {
                double newItem = item;
                // Output points pair xSpline[k] with yResult[k] by position.
                coordinatesCollection.Add(new Point(newItem, yResult[index]));
                index++;
            }

            return coordinatesCollection;
        }
    }

    public static class ArrayUtil
    {
        /// <summary>
        /// The format text is spliced into the composite item, e.g. ":F2" gives "{0:F2}", so {1.5,
        /// 2} becomes "1.50, 2.00"; an empty array yields an empty string.
        /// </summary>
        public static String ToString<T>(T[] array, String format = "")
        {
            var builder = new System.Text.StringBuilder();
            var actualFormat = "{0" + format + "}";
            for (int i = 0; i < array.Length; i++)
            {
                // The separator is appended only after items that have a successor, so the result
                // has no trailing comma.
                if (i < array.Length - 1)
                {
                    builder.AppendFormat(actualFormat + ", ", array[i]);
                }
                else
                {
                    builder.AppendFormat(actualFormat, array[i]);
                }
            }

            return builder.ToString();
        }
    }
}
