// The path-markup builder ShapeCalculator draws the MiniGui border with (first commit lacks it).
using System.Globalization;
using System.Text;

namespace Dalrotia.OE.MiniGui
{
    /// <summary>Builds a WPF path-markup string (the syntax Geometry.Parse reads) one segment at a time.</summary>
    public class PathBuilder
    {
        private readonly StringBuilder path = new StringBuilder();

        public void Clear() => this.path.Clear();

        public void MoveTo(int x, int y) => this.Append("M", x, y);

        public void Horizontal(int x) => this.Append("H", x);

        public void Vertical(int y) => this.Append("V", y);

        /// <summary>A line to the corner's start, then a curve bent by the true corner point to its end.</summary>
        public void Corner(int startX, int startY, int cornerX, int cornerY, int endX, int endY)
        {
            this.Append("L", startX, startY);
            this.Append("Q", cornerX, cornerY);
            this.Append(string.Empty, endX, endY);
        }

        /// <summary>Straight lines through the given points, in order.</summary>
        public void Polygon(int x1, int y1, int x2, int y2, int x3, int y3)
        {
            this.Append("L", x1, y1);
            this.Append("L", x2, y2);
            this.Append("L", x3, y3);
        }

        /// <summary>The path so far, closed back to its start.</summary>
        public string GetPathString() => this.path.ToString() + "Z";

        private void Append(string command, params int[] values)
        {
            this.path.Append(command);
            for (var i = 0; i < values.Length; i++)
            {
                this.path.Append(i == 0 ? string.Empty : ",").Append(values[i].ToString(CultureInfo.InvariantCulture));
            }

            this.path.Append(' ');
        }
    }
}
