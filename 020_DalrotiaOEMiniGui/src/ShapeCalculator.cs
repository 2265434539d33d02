/*
 * Builds a path string for a Width by Height rounded rectangle that can carry a downward arrow on
 * its bottom edge. CalculatePathData clears the reused PathBuilder, starts just right of the
 * top-left corner and walks the outline clockwise. Each helper continues from the point the
 * previous one reached.
 */
namespace Dalrotia.OE.MiniGui
{
    public class ShapeCalculator
    {
        public enum ArrowPosition
        {
            Left,
            Top,
            Right,
            Bottom
        }

        private PathBuilder pathBuilder = new PathBuilder();

        /// <summary>
        /// Arrow stays at its enum default, Left, which draws no arrow; only Bottom adds one.
        /// </summary>
        public ShapeCalculator()
        {
            ArrowLength = 10;
            ArrowWidth = 10;
            ArrowPositionX = ArrowDefaultPosition;
        }

        public ArrowPosition Arrow { get; set; }

        public int ArrowLength { get; set; }
        public int ArrowWidth { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public int CornerRadius { get; set; }

        // An arrow position of HideArrow hides the arrow.
        public const int HideArrow = 0;

        // An uninitialized arrow position goes to the middle of the bottom.
        public const int ArrowDefaultPosition = -1;

        public int ArrowPositionX { get; set; } // Can be used to disable arrow if 0

        public string CalculatePathData()
        {
            pathBuilder.Clear();
            pathBuilder.MoveTo(CornerRadius, 0);

            AddTopBorder();
            AddTopRightCorner();
            AddRightBorder();

            AddRightBottomCorner();
            AddBottomBorder();
            AddBottomLeftCorner();

            AddLeftBorder();
            AddTopLeftCorner();

            return pathBuilder.GetPathString();
        }

        private void AddTopLeftCorner()
        {
            // Each corner passes three points: where the previous edge ended, the rectangle's
            // corner, and where the next edge starts. This one ends at the start point
            // (CornerRadius, 0).
            pathBuilder.Corner(0, CornerRadius, 0, 0, CornerRadius, 0);
        }

        private void AddLeftBorder()
        {
            pathBuilder.Vertical(CornerRadius);
        }

        private void AddBottomLeftCorner()
        {
            pathBuilder.Corner(CornerRadius, Height, 0, Height, 0, Height - CornerRadius);
        }

        private void AddBottomBorder()
        {
            if (Arrow == ArrowPosition.Bottom)
            {
                // The tip defaults to the centre and takes ArrowPositionX only when it is not -1
                // and is less than Width; a 180-wide shape gets tip 90.
                int arrowTipX = Width / 2;
                if ( (ArrowPositionX != ArrowDefaultPosition) && (ArrowPositionX < Width) )
                {
                    arrowTipX = ArrowPositionX;
                }

                if (ArrowPositionX != HideArrow)
                {
                    // The points run right to left, matching the bottom edge's direction: tip 90
                    // with ArrowWidth 10 gives (100, Height), (90, Height + 10), (80, Height).
                    pathBuilder.Polygon(arrowTipX + ArrowWidth, Height, arrowTipX, Height + ArrowLength, arrowTipX - ArrowWidth, Height);
                }
            }

            pathBuilder.Horizontal(CornerRadius);
        }

        private void AddRightBottomCorner()
        {
            pathBuilder.Corner(Width, Height - CornerRadius, Width, Height, Width - CornerRadius, Height);
        }

        private void AddRightBorder()
        {
            pathBuilder.Vertical(Height - CornerRadius);
        }

        private void AddTopRightCorner()
        {
            pathBuilder.Corner(Width - CornerRadius, 0, Width, 0, Width, CornerRadius);
        }

        private void AddTopBorder()
        {
            pathBuilder.Horizontal(Width - CornerRadius);
        }
    }
}
