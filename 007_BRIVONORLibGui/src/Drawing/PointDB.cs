/*
 * Double-precision point convertible to GDI+ PointF by casting or to Point by rounding.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Drawing {
	public struct PointDB {
		public double X;
		public double Y;

		public PointDB(double x, double y) {
			X = x;
			Y = y;
		}

		public PointF ToPointF() {
			return new PointF((float)X, (float)Y);
		}

		public Point ToPoint() {
			// Adding 0.5 then truncating: 2.5 gives 3, but -2.7 gives -2.
			return new Point((int)(X + 0.5), (int)(Y + 0.5));
		}

		public override string ToString() {
			return "X=" + X + ", Y=" + Y;
		}
	}
}
