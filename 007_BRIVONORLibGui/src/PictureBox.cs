/*
 * Shows one image in a dialog control under a chosen size mode, or a translucent slashed-circle
 * sign when no image is set. OnPaint picks between the two, and PaintImage dispatches on SizeMode
 * to a painter that builds source and destination rectangles for DrawImage. Changing Image or
 * SizeMode invalidates the control and raises the matching event.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using BRIVONOR.Lib.Gui.Localization;

namespace BRIVONOR.Lib.Gui {
	public class PictureBox : DialogControl {
		private Image mImage;
		private PictureBoxSizeMode mSizeMode;
		private Color mNoImageSignColor;
		private readonly Padding mNoImageMargin = new Padding(30, 30, 30, 30);
		private readonly float mNoImageSignPenWidthFactor = 0.1f;
		/// <summary>
		/// Grey6 at alpha 128 of 255, so the sign is drawn about half transparent.
		/// </summary>
		private readonly Color mDefaultNoImageSignColor = Color.FromArgb(128, Styles.BRIVONORColor.Grey6);

		public PictureBox() : base() {
			BorderWidth = 0;
			mImage = null;
			mSizeMode = PictureBoxSizeMode.Normal;
			mNoImageSignColor = mDefaultNoImageSignColor;
		}

		public Image Image {
			get { return mImage; }
			// Unlike SizeMode, assigning the same image again still repaints and raises
			// ImageChanged.
			set {
				mImage = value;
				OnImageChanged(EventArgs.Empty);
			}
		}

		public PictureBoxSizeMode SizeMode {
			get { return mSizeMode; }
			set {
				if (mSizeMode != value) {
					mSizeMode = value;
					OnSizeModeChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Ignores proposedSize and returns the image's pixel size plus the non-client area, or
		/// just that area when there is no image.
		/// </summary>
		public override Size GetPreferredSize(Size proposedSize) {
			Size preferredSize = new Size();

			if (mImage != null) {
				preferredSize.Width = mImage.Width;
				preferredSize.Height = mImage.Height;
			}
			preferredSize += GetNonClientArea().Size;
			return preferredSize;
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics grfx = e.Graphics;

			if (mImage != null)
				PaintImage(grfx);
			else
				PaintNoImageSign(grfx);

			base.OnPaint(e);
		}

		private void PaintImage(Graphics grfx) {
			switch(mSizeMode) {
				case PictureBoxSizeMode.Normal: PaintInSizeModeNormal(grfx); break;
				case PictureBoxSizeMode.StretchImage: PaintInSizeModeStretchImage(grfx); break;
				case PictureBoxSizeMode.CenterImage: PaintInSizeModeCenterImage(grfx); break;
				case PictureBoxSizeMode.Zoom: PaintInSizeModeZoom(grfx); break;
				case PictureBoxSizeMode.CenterImageAndShrinkIfNeeded: {
					// Compares raw pixel sizes: an image larger on either axis is fitted by zoom,
					// otherwise it is centred at its physical size.
					bool imageIsBiggerThanClient = mImage.Width > ClientSize.Width || mImage.Height > ClientSize.Height;
					if (imageIsBiggerThanClient)
						PaintInSizeModeZoom(grfx);
					else
						PaintInSizeModeCenterImage(grfx);
					break;
				}
				default: break;
			}
		}

		private void PaintInSizeModeNormal(Graphics grfx) {
			Rectangle source = new Rectangle();

			source.X = 0;
			source.Y = 0;
			// Draws at 1:1 from the top-left corner and crops to the client, so an 800x600 image
			// in a 640x480 client shows its upper-left 640x480.
			source.Width = Math.Min(mImage.Width, ClientSize.Width);
			source.Height = Math.Min(mImage.Height, ClientSize.Height);
			Rectangle dest = new Rectangle();
			dest.X = 0;
			dest.Y = 0;
			dest.Width = source.Width;
			dest.Height = source.Height;
			grfx.DrawImage(mImage, dest, source, GraphicsUnit.Pixel);
		}

		/// <summary>
		/// The image is taken in inches at its own DPI and drawn over the whole client area in
		/// pixels, whatever its resolution.
		/// </summary>
		private void PaintInSizeModeStretchImage(Graphics grfx) {
			float imageWidth = mImage.Width / mImage.HorizontalResolution;
			float imageHeight = mImage.Height / mImage.VerticalResolution;
			RectangleF source = new RectangleF(0, 0, imageWidth, imageHeight);
			RectangleF dest = new RectangleF(0, 0, ClientSize.Width, ClientSize.Height);
			grfx.DrawImage(mImage, dest, source, GraphicsUnit.Inch);
		}

		private void PaintInSizeModeCenterImage(Graphics grfx) {
			// Sizes are in inches (image pixels over image DPI, client pixels over screen DPI), so
			// the image appears at its physical size.
			float imageWidth = mImage.Width / mImage.HorizontalResolution;
			float imageHeight = mImage.Height / mImage.VerticalResolution;
			float displayWidth = ClientSize.Width / grfx.DpiX;
			float displayHeight = ClientSize.Height / grfx.DpiY;
			RectangleF source = new RectangleF();
			// When the image is wider than the display, the source starts half the excess in; a 4
			// in image on a 3 in display starts at 0.5 in.
			source.X = imageWidth > displayWidth ? (imageWidth - displayWidth) / 2.0f : 0;
			source.Y = imageHeight > displayHeight ? (imageHeight - displayHeight) / 2.0f : 0;
			source.Width = imageWidth;
			source.Height = imageHeight;
			RectangleF dest = new RectangleF();
			// A smaller image is offset by half the spare inches, converted back to pixels; a 300
			// px image at 150 DPI is 2 in, so it is 192 px wide on a 96 DPI screen.
			dest.X = Math.Max(0f, (displayWidth - imageWidth) / 2.0f) * grfx.DpiX;
			dest.Y = Math.Max(0f, (displayHeight - imageHeight) / 2.0f) * grfx.DpiY;
			dest.Width = source.Width * grfx.DpiX;
			dest.Height = source.Height * grfx.DpiY;
			grfx.DrawImage(mImage, dest, source, GraphicsUnit.Inch);
		}

		private void PaintInSizeModeZoom(Graphics grfx) {
			// The aspect ratio comes from inch sizes, so unequal horizontal and vertical DPI still
			// keep the true shape.
			float imageWidth = mImage.Width / mImage.HorizontalResolution;
			float imageHeight = mImage.Height / mImage.VerticalResolution;
			double imageAspect = imageWidth / imageHeight;
			Rectangle source = new Rectangle();
			source.X = 0;
			source.Y = 0;
			source.Width = mImage.Width;
			source.Height = mImage.Height;
			Rectangle dest = new Rectangle();
			// The smaller scale factor decides the fit: a 400x300 client with a 2x1 in image gives
			// 200 < 300, so the image is 400 wide and 200 high, centred at y 50.
			if (ClientSize.Width / imageWidth < ClientSize.Height / imageHeight) {
				dest.Width = ClientSize.Width;
				dest.Height = (int)Math.Round(ClientSize.Width / imageAspect);
			}
			else {
				dest.Width = (int)Math.Round(ClientSize.Height * imageAspect);
				dest.Height = ClientSize.Height;
			}
			dest.X = (ClientSize.Width - dest.Width) / 2;
			dest.Y = (ClientSize.Height - dest.Height) / 2;
			grfx.DrawImage(mImage, dest, source, GraphicsUnit.Pixel);
		}

		private void PaintNoImageSign(Graphics grfx) {
			int sideLength = ClientSize.Width - mNoImageMargin.Horizontal;
			int sideLengthHeightBased = ClientSize.Height - mNoImageMargin.Vertical;
			int sideLengthMin = Math.Min(sideLength, sideLengthHeightBased);
			// The first pass sets the pen to 10% of the smaller inner side, with a minimum of 1
			// px.
			float penWidth = (float)Math.Max(1.0, sideLengthMin * mNoImageSignPenWidthFactor);
			// The second pass shrinks the circle by the rounded-up pen width so the centred stroke
			// stays inside the margins; a 200x160 client gives a 10 px pen and a 90 px circle at
			// (55, 35).
			sideLength = ClientSize.Width - mNoImageMargin.Horizontal - (int)Math.Ceiling(penWidth);
			sideLengthHeightBased = ClientSize.Height - mNoImageMargin.Vertical - (int)Math.Ceiling(penWidth);
			sideLengthMin = Math.Min(sideLength, sideLengthHeightBased);
			int x = (ClientSize.Width - mNoImageMargin.Horizontal - sideLengthMin) / 2 + mNoImageMargin.Left;
			int y = (ClientSize.Height - mNoImageMargin.Vertical - sideLengthMin) / 2 + mNoImageMargin.Top;
			Rectangle circleRect = new Rectangle();
			circleRect.X = x;
			circleRect.Y = y;
			circleRect.Width = sideLengthMin;
			circleRect.Height = sideLengthMin;

			// A client too small for the margins gives a zero or negative side, and nothing is
			// drawn.
			if (circleRect.Width > 0 && circleRect.Height > 0) {
				using (Pen pen = new Pen(mNoImageSignColor, penWidth)) {
					pen.Alignment = System.Drawing.Drawing2D.PenAlignment.Center;
					pen.LineJoin = System.Drawing.Drawing2D.LineJoin.Bevel;
					using (System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath()) {
						// Both half-circle arcs start at -45 degrees; GraphicsPath joins the first
						// arc's end to the second arc's start with a line, which crosses the
						// circle diagonally.
						path.AddArc(circleRect, -45, 180);
						path.AddArc(circleRect, -45, -180);
						grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
						grfx.DrawPath(pen, path);
					}
				}
			}
		}

		protected virtual void OnImageChanged(EventArgs e) {
			Invalidate();
			if (ImageChanged != null)
				ImageChanged(this, e);
		}

		public event EventHandler ImageChanged;

		protected virtual void OnSizeModeChanged(EventArgs e) {
			Invalidate();
			if (SizeModeChanged != null)
				SizeModeChanged(this, e);
		}

		public event EventHandler SizeModeChanged;
	}
}
