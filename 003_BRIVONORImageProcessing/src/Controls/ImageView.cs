/*
 * Shows one image at a time from a list, with zoom, drag and key panning, brightness and overlay
 * markers. ComputeScreenRoi turns the current image, zoom and view center into a screen rectangle
 * and a first source pixel. TransformPaintedImage uses these to resample only the visible part
 * into a cached image, and only while mResizeRequired is set; it then converts that image to
 * bytes, which are drawn through a GDI device context. Changing the center, the zoom or the shown
 * image sets the flag through InvalidateResize, while a brightness change only repaints. When
 * NavigationOutOfSource is false, KeepNavigationInSource shifts the center after every change so
 * that no border shows.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using BRIVONOR.ImageProcessing.Ipp;

namespace BRIVONOR.ImageProcessing.Controls
{
	/// <summary>
	///   Image viewer control.
	/// </summary>
	/// <remarks>
	///   Does not support shared invocation by different threads! MUST be used by
	///   single GUI control.
	/// </remarks>
	public partial class ImageView : UserControl
	{
		private List<BrivonorImage> mImages = new List<BrivonorImage>();
		private BrivonorImage mImage;
		/// <summary>
		/// Holds the last resampled visible region. It may be the same object as mImage when no
		/// resampling is needed, so it must never be resampled into or disposed while that holds.
		/// </summary>
		private BrivonorImage mResizedImage = new BrivonorImage();
		private int mImageIndex = -1;
		/// <summary>
		/// Index shown before the current one, so that key T can toggle back to it.
		/// </summary>
		private int mLastImageIndex = -1;
		/// <summary>
		/// When false, zoom and center are held so that the image always covers the whole client
		/// area.
		/// </summary>
		private bool mNavigationOutOfSource = true;
		/// <summary>
		/// The view center is an offset in source pixels from the image center: at 0, the image
		/// center lies at the client center. A positive X moves the image left on screen.
		/// </summary>
		private float mZoom = 1f, mSrcCenterX, mSrcCenterY;
		/// <summary>
		/// Recomputed only while a resize is pending, and starts at zero width.
		/// </summary>
		private IppiRect mImgRoi;
		private bool mDragging;
		private Point mDragLocation;
		/// <summary>
		/// Set whenever the view geometry changes, and cleared by TransformPaintedImage once it has
		/// resampled.
		/// </summary>
		private bool mResizeRequired;

		#region Public stuff

		/// <summary>
		/// ResizeRedraw invalidates the whole client on a resize, because the centered image moves
		/// across the client when its size changes.
		/// </summary>
		public ImageView ()
		{
			DoubleBuffered = false;
			ResizeRedraw = true;
			BackColor = SystemColors.ControlDark;
			BorderStyle = BorderStyle.FixedSingle;
		}

		public BrivonorImage Image { get { return mImage; } }

		public BrivonorImage this[int i]
		{
			get { return mImages[i]; }
			// Replacing the shown entry redisplays it at once; other slots show their new image
			// only when navigated to.
			set
			{
				mImages[i] = value;
				if (i == mImageIndex)
					ShowImage(i);
			}
		}

		public int Count { get { return mImages.Count; } }

		public int ImageIndex { get { return mImageIndex; } }

		public bool NavigationOutOfSource
		{
			get { return mNavigationOutOfSource; }
			// Switching to in-source mode re-centers at once but leaves the zoom as it is; the
			// zoom is raised to MinZoomWithoutBorder on the next Zoom set or resize.
			set
			{
				mNavigationOutOfSource = value;
				KeepNavigationInSource();
				InvalidateResize();
			}
		}

		public float SrcCenterX
		{
			get { return mSrcCenterX;}
			set
			{
				if (value != mSrcCenterX)
				{
					mSrcCenterX = value;
					KeepNavigationInSource();
					InvalidateResize();
				}
			}
		}

		public float SrcCenterY
		{
			get { return mSrcCenterY; }
			set
			{
				if (value != mSrcCenterY)
				{
					mSrcCenterY = value;
					KeepNavigationInSource();
					InvalidateResize();
				}
			}
		}

		public float Zoom
		{
			get
			{
				return mZoom;
			}
			set
			{
				// Zero or negative zoom is raised to 0.01, which keeps the divisions by mZoom
				// elsewhere finite.
				if (value < 0.01f) value = 0.01f;
				if (value != mZoom)
				{
					if (mNavigationOutOfSource)
						mZoom = value;
					else
					{
						mZoom = Math.Max(value, MinZoomWithoutBorder);
						KeepNavigationInSource();
					}
					InvalidateResize();
				}
			}
		}

		public float MinZoomWithoutBorder
		{
			// Returns the smallest zoom at which the image covers both dimensions. Example: a
			// client of 800x600 and an image of 400x400 give max(2, 1.5) = 2.
			get
			{
				if (mImage == null) return 1f;
				float x, y;
				x = (float)ClientSize.Width / (float)mImage.SizeX;
				y = (float)ClientSize.Height / (float)mImage.SizeY;
				return Math.Max(x, y);
			}
		}

		public float FitImageZoom
		{
			// Returns the largest zoom at which the whole image fits. With the same 800x600 client
			// and 400x400 image: min(2, 1.5) = 1.5.
			get
			{
				if (mImage == null) return 1f;
				float x, y;
				x = (float)ClientSize.Width / (float)mImage.SizeX;
				y = (float)ClientSize.Height / (float)mImage.SizeY;
				return Math.Min(x, y);
			}
		}

		public IppiRect ImageRoi
		{
			get
			{
				// A zero-size ROI means it was never computed, so a computation is forced here;
				// mImgRoi is only updated while a resize is pending.
				if (mImgRoi.width == 0 || mImgRoi.height == 0)
				    ComputeScreenRoi(out _, out _);
				return mImgRoi;
			}
		}

		public float Brightness
		{
			get { return mImage != null ? mImage.ViewAttributes.Brightness : 1f; }
			// Brightness is stored per image, so each image keeps its own value when switching.
			// Only a repaint is needed, because brightness is applied after resampling.
			set
			{
				if (mImage == null) return;
				mImage.ViewAttributes.Brightness = value;
				Invalidate();
			}
		}

		public void Clear ()
		{
			mImages.Clear();
			ShowImage(-1);
		}

		public void AddImage (BrivonorImage img)
		{
			mImages.Add(img);
			OnImageListChanged();
		}

		public void InsertImage (int index, BrivonorImage img)
		{
			mImages.Insert(index, img);
			// An insert at or before the shown slot shifts the shown image up by one. Example:
			// shown index 2, insert at 1 → mImages[2] is no longer mImage → index 3.
			if (mImageIndex >= 0 && mImageIndex < mImages.Count && mImages[mImageIndex] != mImage) mImageIndex++;
			OnImageListChanged();
		}

		public void RemoveImage (BrivonorImage img)
		{
			mImages.Remove(img);
			// Moves the index down when the shown image shifted down or fell off the end.
			// ShowImage then redisplays, and with an index of -1 it falls back to the last image.
			if (mImageIndex >= mImages.Count || (mImageIndex >= 0 && mImages[mImageIndex] != mImage)) mImageIndex--;
			ShowImage(mImageIndex);
		}

		public void RemoveImage (int index)
		{
			mImages.RemoveAt(index);
			if (mImageIndex >= mImages.Count || (mImageIndex >= 0 && mImages[mImageIndex] != mImage)) mImageIndex--;
			ShowImage(mImageIndex);
		}

		public void ShowImage ()
		{
			ShowImage(-1);
		}

		public void ShowImage (int i)
		{
			// An out-of-range index, including -1 from ShowImage(), selects the last image. An
			// empty list clears mImage but leaves mImageIndex unchanged.
			if (i < 0 || i >= mImages.Count)
				i = mImages.Count - 1;

			if (i < 0) mImage = null;
			else
			{
				mImage = mImages[i];
				mLastImageIndex = mImageIndex;
				mImageIndex = i;
			}

			KeepNavigationInSource();
			InvalidateResize();
			OnImageListChanged();
		}

		public void ShowPreviousImage ()
		{
			int i = mImageIndex - 1;
			// Wraps around at both ends of the list.
			if (i < 0) i = mImages.Count - 1;
			ShowImage(i);
		}

		public void ShowNextImage ()
		{
			int i = mImageIndex + 1;
			if (i >= mImages.Count) i = 0;
			ShowImage(i);
		}

		public void ShowLastViewedImage ()
		{
			ShowImage(mLastImageIndex);
		}

		private void InvalidateResize ()
		{
			mResizeRequired = true;
			Invalidate();
		}

		private void KeepNavigationInSource ()
		{
			if (mNavigationOutOfSource)
				return;

		    // Moves the center so that any gap on the left or right, and on the top or bottom,
		    // closes. This relies on the zoom being at least MinZoomWithoutBorder, so that only
		    // one side can have a gap.
		    if (!ComputeScreenRoi(out var outRoi, out _))
		        return;

		    // After this subtraction Width is minus the right gap. Example: left gap 50 gives
		    // Width = -50 and a shift of (100-50)/zoom, moving the image 50 px left; right gap 100
		    // with X = 0 gives a shift of -100/zoom, moving it right.
		    outRoi.Width -= ClientRectangle.Width;
			if (outRoi.X < 0)
			{
				outRoi.Width += outRoi.X;
				outRoi.X = 0;
			}
			if (outRoi.Width > 0)
				outRoi.Width = 0;
			mSrcCenterX += (2 * outRoi.X + outRoi.Width) / mZoom;

			outRoi.Height -= ClientRectangle.Height;
			if (outRoi.Y < 0)
			{
				outRoi.Height += outRoi.Y;
				outRoi.Y = 0;
			}
			if (outRoi.Height > 0)
				outRoi.Height = 0;
			mSrcCenterY += (2 * outRoi.Y + outRoi.Height) / mZoom;
		}

		#endregion

		#region Event handling

		protected override void OnPaint (PaintEventArgs e)
		{
			if (ClientRectangle.Width <= 1 || ClientRectangle.Height <= 1)
			    // App. Dispose() erfolgte
			    return;

			if (!ComputeScreenRoi(out var outRoi, out var imgStart))
			{
				// Clear image region
				using (var brush = new SolidBrush(BackColor))
    				e.Graphics.FillRectangle(brush, ClientRectangle);
				return;
			}

			// Beware: resize required is unset in TransformPaintedImage() and used below
			var resizeRequired = mResizeRequired;

			// The flag is captured first, so that PositionChanged fires after a resampling paint.
			var dc = e.Graphics.GetHdc();
			var imgRegion = TransformPaintedImage(outRoi, imgStart);

			PaintBorders(dc, outRoi);
			PaintImage(dc, imgRegion, outRoi);

			// A converted image is a temporary owned here, while mResizedImage is the cache and
			// must survive.
			if (imgRegion != mResizedImage)
			    imgRegion.Dispose();

			// The HDC must be released before drawing through the Graphics object again.
			e.Graphics.ReleaseHdc(dc);

			PaintMarkers(e.Graphics);

			if (resizeRequired)
				OnPositionChanged();
		}

	    protected override void OnPaintBackground (PaintEventArgs e)
	    {
		    /*
		     * Paint of background in image rendering artificially affects the size of
		     * the control (external influence buggers). So we are doing it in OnPaint
		     * It's important to implement this event handler because otherwise the
		     * image control does not redraw at all.
		     */
	    }

		private void PaintBorders (IntPtr dc, Rectangle outRoi)
		{
		    // Fills up to four strips around outRoi with the back color. The top and bottom strips
		    // span the full width; the left and right ones cover only outRoi's height, so corners
		    // are not painted twice.
		    var size = ClientRectangle;
		    var outBrush = Gdi.CreateSolidBrush(ColorTranslator.ToWin32(BackColor));
			var oldBrush = Gdi.SelectObject(dc, outBrush);

			// Draw screen area outside of image
			if (outRoi.Top > 0)
			    Gdi.PatBlt(dc, 0, 0, size.Width, outRoi.Top, Gdi.TernaryROP.PATCOPY);
			if (outRoi.Bottom < size.Bottom)
			    Gdi.PatBlt(dc, 0, outRoi.Bottom,
				    size.Width, size.Bottom - outRoi.Bottom, Gdi.TernaryROP.PATCOPY);
			if (outRoi.Left > 0)
			    Gdi.PatBlt(dc, 0, outRoi.Top, outRoi.Left, outRoi.Height, Gdi.TernaryROP.PATCOPY);
			if (outRoi.Right < size.Right)
			    Gdi.PatBlt(dc, outRoi.Right, outRoi.Top,
				    size.Right - outRoi.Right, outRoi.Height, Gdi.TernaryROP.PATCOPY);

			// The old brush is selected back in before deleting the created one, because a brush
			// still selected into a DC must not be deleted.
			Gdi.SelectObject(dc, oldBrush);
			Gdi.DeleteObject(outBrush);
		}

		private bool ComputeScreenRoi (out Rectangle outRoi, out Point imgStart)
		{
			// Returns false when there is no image, no planes or no visible area.
			outRoi = new Rectangle();
			imgStart = new Point(0, 0);

			if (mImage == null) return false;
			if (mImage.NumPlanes == 0) return false;

			var clientRect = ClientRectangle;

			// Compute screen ROI while keeping image start in absolute image coordinates
			outRoi.X = Convert.ToInt32(.5f * clientRect.Width - (.5f * mImage.SizeX + mSrcCenterX) * mZoom);
			// Off-screen columns are skipped by starting at a later source pixel. Example: client
			// 800 wide, image 1000, zoom 1, center 0 gives X = -100, so imgStart.X = 100, X = 0
			// and Width = 900, clipped to 800.
			if (outRoi.X < 0)
			{
				imgStart.X = (int)(-outRoi.X / mZoom);
				outRoi.X += (int)(imgStart.X * mZoom);
			}
			outRoi.Width = Convert.ToInt32((mImage.SizeX - imgStart.X) * mZoom);
			if (outRoi.Right > clientRect.Right)
			    outRoi.Width = clientRect.Right - outRoi.X;

			outRoi.Y = clientRect.Height / 2 - Convert.ToInt32((.5 * mImage.SizeY + mSrcCenterY) * mZoom);
			if (outRoi.Y < 0)
			{
				imgStart.Y = (int)(-outRoi.Y / mZoom);
				outRoi.Y += (int)(imgStart.Y * mZoom);
			}
			outRoi.Height = Convert.ToInt32((mImage.SizeY - imgStart.Y) * mZoom);
			if (outRoi.Bottom > clientRect.Bottom)
			    outRoi.Height = clientRect.Bottom - outRoi.Y;

			if (mResizeRequired)
			{
				// Compute ROI of image
				int right = Convert.ToInt32(mSrcCenterX + .5 * (clientRect.Width / mZoom + mImage.SizeX)) + 1;
				if (right > mImage.SizeX) right = mImage.SizeX;
				int bottom = Convert.ToInt32(mSrcCenterY + .5 * (clientRect.Height / mZoom + mImage.SizeY)) + 1;
				if (bottom > mImage.SizeY) bottom = mImage.SizeY;

				mImgRoi = new IppiRect(imgStart.X, imgStart.Y, right - imgStart.X, bottom - imgStart.Y);
			}

			return (outRoi.Width > 0 && outRoi.Height > 0);
		}

		/// <summary>
		///   Resizes image, applies various effects and does color conversion to 32 bit.
		/// </summary>
		/// <remarks>
		///   At least ComputeScreenRoi() has to be called before.
		/// </remarks>
		private BrivonorImage TransformPaintedImage (Rectangle outRoi, Point imgStart)
		{
			var atts = mImage.ViewAttributes;

			if (mResizeRequired)
			{
				// The image is reused as is only when it is already at screen size and the zoom
				// error amounts to less than a tenth of a pixel across it. Before resampling, the
				// cache is split from the source image so that Resize does not write into the
				// image being read.
				if (mImage.SizeX == outRoi.Width && mImage.SizeY == outRoi.Height &&
					Math.Abs(mZoom - 1f) * Math.Max(outRoi.Width, outRoi.Height) < .1)
				{
					// No resizing necessary
					mResizedImage = mImage;
				}
				else
				{
					// BrivonorImage auf Bildbereich verkleinern. Überflüssiger Bereich kommt weg.
					if (mResizedImage == mImage)
					    mResizedImage = new BrivonorImage();
					Img.Resize(mImage, mResizedImage, imgStart.X, imgStart.Y, outRoi.Width, outRoi.Height,
						mZoom, atts.Interpolation);
				}

				mResizeRequired = false;
			}

			// Returns the cache itself when no brightness change or byte conversion is needed;
			// otherwise it returns a new image that the caller must dispose.
			if (Math.Abs(atts.Brightness - 1f) < .004 && mResizedImage.PixelType == PixelType.Byte)
			    return mResizedImage;

			var convertedImg = new BrivonorImage();
			// Signed single-plane float data takes a color mapping of its own instead of the byte
			// conversion.
			if (atts.SignToColor && mImage.PixelType == PixelType.Float && mImage.NumPlanes == 1)
			    ScaleMapSignToColor(mResizedImage, convertedImg, atts);
			else
			{
				// Um den Helligkeitsbereich zu verschieben (Kontrast auf der anderen
				// Seite zu verstärken), wird der Pixelwert ggf. auf 1 gesättigt.
				try
				{
					Img.ConvertToByte(mResizedImage, convertedImg, atts.Brightness);
				}
				catch (OverflowException)
				{
				}
			}

			return convertedImg;
		}

		private void PaintMarkers (Graphics gfx)
		{
			// Only called after ComputeScreenRoi succeeded, so mImage is set here.
			foreach (var marker in mImage.ViewAttributes.Markers)
			{
				// The pen is cloned, so the width changes below do not alter the marker's own pen.
				using (var pen = (Pen)marker.Pen.Clone())
				{
					if (marker.CoordinateSystem == MarkerCoordinateSystem.Source)
					{
						// Maps source pixel coordinates to screen coordinates with the same center
						// and zoom as ComputeScreenRoi. Unless ZoomPen is set, the pen width is
						// divided by the zoom so that strokes keep their screen width.
						gfx.Transform = new Matrix(
							mZoom, 0, 0, mZoom,
							ClientRectangle.Width / 2 - (mSrcCenterX + mImage.SizeX / 2) * mZoom,
							ClientRectangle.Height / 2 - (mSrcCenterY + mImage.SizeY / 2) * mZoom);
						if (!marker.ZoomPen)
						    pen.Width /= mZoom;
					}
					else
					{
						// Other markers use coordinates from 0 to 1 across the client area; the
						// pen is scaled by the larger dimension.
						gfx.ScaleTransform(ClientRectangle.Width - 1, ClientRectangle.Height - 1);
						pen.Width /= Math.Max(ClientRectangle.Width - 1, ClientRectangle.Height - 1);
					}
					gfx.DrawPath(pen, marker.Path);
					gfx.ResetTransform();
				}
			}
		}

		protected override void OnResize (EventArgs e)
		{
			// Marks the view for resampling, since the visible region depends on the client size.
			mResizeRequired = true;
			// Re-applies the minimum-zoom clamp so it follows the new client size.
			if (!mNavigationOutOfSource)
			{
				mZoom = Math.Max(mZoom, MinZoomWithoutBorder);	// Zoom-Skalierung überprüfen
				KeepNavigationInSource();
			}
			base.OnResize(e);
		}

		protected override void OnMouseEnter (EventArgs e)
		{
			// Takes focus on hover so that wheel and key input reach this control.
			Focus();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseWheel (MouseEventArgs e)
		{
			// One wheel notch (delta 120) multiplies the zoom by 2^0.25 ≈ 1.19, so four notches
			// double it; the Zoom setter applies the in-source clamp.
			Zoom *= (float) Math.Pow(2, e.Delta / 480.0);
			InvalidateResize();
			
			base.OnMouseWheel(e);
		}

		protected override void OnMouseDown (MouseEventArgs e)
		{
			mDragging = true;
			mDragLocation = e.Location;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp (MouseEventArgs e)
		{
			mDragging = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove (MouseEventArgs e)
		{
			if (mDragging)
			{
				// Dragging right by dx lowers the center by dx/zoom source pixels, so the image
				// follows the cursor.
				mSrcCenterX += (mDragLocation.X - e.X) / mZoom;
				mSrcCenterY += (mDragLocation.Y - e.Y) / mZoom;
				KeepNavigationInSource();

				if (mDragLocation != e.Location)
				{
					mDragLocation = e.Location;
					InvalidateResize();
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnLostFocus (EventArgs e)
		{
			mDragging = false;
			base.OnLostFocus(e);
		}

		protected override bool ProcessCmdKey (ref Message msg, Keys keys)
		{
			switch (keys)
			{
			case Keys.D1:
			case Keys.D2:
			case Keys.D3:
			case Keys.D4:
			case Keys.D5:
			case Keys.D6:
			case Keys.D7:
			case Keys.D8:
			case Keys.D9:
				// Keys 1 to 9 select indexes 0 to 8; an index past the list shows the last image.
				ShowImage(keys - Keys.D1);
				return true;

			// PageUp and PageDown scale the brightness by 1.1.
			case Keys.Prior: Brightness *= 1.1f; return true;
			case Keys.Next: Brightness /= 1.1f; return true;
			// A factor of about √2 per press, so two presses double the zoom.
			case Keys.Add: Zoom *= 1.414f; return true;
			case Keys.Subtract: Zoom /= 1.414f; return true;
			case Keys.T: ShowLastViewedImage(); return true;

			// Moves by one source pixel; a larger center value moves the image left on screen.
			case Keys.Control | Keys.Left: SrcCenterX += 1; return true;
			case Keys.Control | Keys.Right: SrcCenterX -= 1; return true;
			case Keys.Control | Keys.Up: SrcCenterY += 1; return true;
			case Keys.Control | Keys.Down: SrcCenterY -= 1; return true;

			case Keys.Alt | Keys.Left: ShowPreviousImage(); return true;
			case Keys.Alt | Keys.Right: ShowNextImage(); return true;
			}

			return false;
		}

		#endregion

		#region Public utility

		public Point ScreenToImage (Point location)
		{
			if (mImage == null)
				return new Point();

		    // Inverse of the paint mapping, floored to whole pixels, taking (width-1)/2 as the
		    // client center. Example: width 801, zoom 2, image 100, center 0, X 402 → (402-400)/2
		    // + 50 = 51. The result is not clamped to the image.
		    var x = (int)Math.Floor((location.X - .5 * (ClientRectangle.Width - 1)) / mZoom +
			    .5 * mImage.SizeX + mSrcCenterX);
			var y = (int)Math.Floor((location.Y - .5 * (ClientRectangle.Height - 1)) / mZoom +
				.5 * mImage.SizeY + mSrcCenterY);
			return new Point(x, y);
		}

		/// <summary>
		///   Stores the image in the current view.
		/// </summary>
		/// <param name="filename">Name of the file for the image.</param>
		public void StoreViewToFile (string filename, System.Drawing.Imaging.ImageFormat format)
		{
		    // Nothing is written when no part of the image is visible. A pending resize is done
		    // here and clears the flag, so the next paint does not raise PositionChanged.
		    if (!ComputeScreenRoi(out var outRoi, out var imgStart))
		        return;

		    var img = TransformPaintedImage(outRoi, imgStart);
			try
			{
				img.StoreToFile(filename, format);
			}
			finally
			{
				if (img != mResizedImage)
				    img.Dispose();
			}
		}

		#endregion

		#region Position changed event

		/// <summary>
		///   View center or image as changed
		/// </summary>
		public event EventHandler<EventArgs> PositionChanged;

		/// <summary>
		/// Raised from OnPaint after a paint that resampled the view.
		/// </summary>
		public virtual void OnPositionChanged ()
		{
			var handler = PositionChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		#endregion

		#region Image list changed event

		public event EventHandler<EventArgs> ImageListChanged;

		/// <summary>
		/// Raised by AddImage, InsertImage and ShowImage, and so also after Clear and RemoveImage.
		/// </summary>
		public virtual void OnImageListChanged ()
		{
			var handler = ImageListChanged;
			handler?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
