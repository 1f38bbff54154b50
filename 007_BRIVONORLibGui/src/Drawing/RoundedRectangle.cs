/*
 * Builds a closed GraphicsPath that outlines a rectangle. Each corner selected by the
 * RectangleCorners flags becomes a quarter-circle arc, and the others stay square. The main Create
 * traces the outline clockwise, starting at the top-left corner. The other overloads forward to it
 * and fill in all corners and a radius of 5 where those are not given. The caller receives a new
 * path on every call.
 */
using System.Drawing.Drawing2D;
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Drawing
{
    public class RoundedRectangle
    {
        private RoundedRectangle()
        {
        }

        public static GraphicsPath Create(int x, int y, int width, int height, 
                                          int radius, RectangleCorners corners)
        {
            // r and b are the right and bottom edges. rr, bb, lx and ty are where the straight
            // edges stop short of a rounded corner. rightCorner and bottomCorner locate the arc's
            // bounding square. For example, x=0, width=100 and radius=5 give r=100, rr=95, lx=5
            // and rightCorner=90.
            int r = x + width;
            int b = y + height;
            int rr = r - radius;
            int bb = b - radius;
            int lx = x + radius;
            int ty = y + radius;
            int diameter = radius * 2;
            int rightCorner = r - diameter;
            int bottomCorner = b - diameter;
            
            GraphicsPath path = new GraphicsPath();
            path.StartFigure();
            
            // Create rectangle with rounded corners.
            if ((corners & RectangleCorners.TopLeft) == RectangleCorners.TopLeft)
                path.AddArc(x, y, diameter, diameter, 180.0f, 90.0f);
            else
            {
                // For a square corner, the path runs up the left edge to the corner and then along
                // the top to lx, so the top edge starts where an arc would have ended.
                path.AddLine(x, ty, x, y);
                path.AddLine(x, y, lx, y);
            }

            // The straight edges always run between the corner end points. Consecutive segments in
            // one figure are joined by GraphicsPath, so arcs and lines form a single outline.
            path.AddLine(lx, y, rr, y);
            if ((corners & RectangleCorners.TopRight) == RectangleCorners.TopRight)
                path.AddArc(rightCorner, y, diameter, diameter, 270.0f, 90.0f);
            else
            {
                path.AddLine(rr, y, r, y);
                path.AddLine(r, y, r, ty);
            }

            path.AddLine(r, ty, r, bb);
            if ((corners & RectangleCorners.BottomRight) == RectangleCorners.BottomRight)
                path.AddArc(rightCorner, bottomCorner, diameter, diameter, 0.0f, 90.0f);
            else
            {
                path.AddLine(r, bb, r, b);
                path.AddLine(r, b, rr, b);
            }

            path.AddLine(rr, b, lx, b);
            if ((corners & RectangleCorners.BottomLeft) == RectangleCorners.BottomLeft)
                path.AddArc(x, bottomCorner, diameter, diameter, 90.0f, 90.0f);
            else
            {
                path.AddLine(lx, b, x, b);
                path.AddLine(x, b, x, bb);
            }

            path.AddLine(x, bb, x, ty);

            // Closing the figure joins the final left-edge segment back to the starting point.
            path.CloseFigure();

            return path;
        }

        public static GraphicsPath Create(Rectangle rect, int radius, RectangleCorners corners)
        {
            return Create(rect.X, rect.Y, rect.Width, rect.Height, radius, corners);
        }

        public static GraphicsPath Create(int x, int y, int width, int height, int radius)
        {
            return Create(x, y, width, height, radius, RectangleCorners.All);
        }

        public static GraphicsPath Create(Rectangle rect, int radius)
        {
            return Create(rect.X, rect.Y, rect.Width, rect.Height, radius);
        }

        public static GraphicsPath Create(int x, int y, int width, int height)
        {
            // Uses a default radius of 5, with all corners rounded through the overload above.
            return Create(x, y, width, height, 5);
        }

        public static GraphicsPath Create(Rectangle rect)
        {
            return Create(rect.X, rect.Y, rect.Width, rect.Height);
        }
    }
}
