/*
 * Double-precision rectangle that converts to RectangleF by casting or to Rectangle by rounding;
 * Location gets or sets X and Y together as one PointDB.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Gui.Drawing {
	public struct RectangleDB {
		public double X;
		public double Y;
		public double Width;
		public double Height;

		public RectangleDB(double x, double y, double width, double height) {
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public PointDB Location {
			get { return new PointDB(X, Y); }
			set {
				X = value.X;
				Y = value.Y;
			}
		}

		public RectangleF ToRectangleF() {
			return new RectangleF((float)X, (float)Y, (float)Width, (float)Height);
		}

		public Rectangle ToRectangle() {
			// Each field rounds on its own, so X=0.4 and Width=0.4 both give 0, although the right
			// edge at 0.8 would round to 1.
			return new Rectangle((int)(X + 0.5), (int)(Y + 0.5), (int)(Width + 0.5), (int)(Height + 0.5));
		}

		public override string ToString() {
			return "X=" + X + ", Y=" + Y + ", Width=" + Width + ", Height=" + Height;
		}
	}
}
