/*
 * Holds an immutable window placement. DialogService copies its top, left, width and height onto a
 * window instead of sizing the window from its view.
 */
namespace Dalrotia.GameBooster.UI.Common
{
    public sealed class Position
    {
        public Position(double top, double left, double width, double height)
        {
            Top = top;
            Left = left;
            Width = width;
            Height = height;
        }

        public double Top { get; private set; }
        public double Left { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }
    }
}
