/*
 * A WinForms control that plots vectors as polylines, with sample index along a position axis and
 * sample value along a value axis, either horizontally or turned vertical. Each paint fills the
 * background, draws markers and a frame, adds the optional button strip, then turns each vector
 * into screen points through ComputeVectorPoints. That conversion uses the shared zoom, center and
 * min/max value state. Mouse wheel, drag and the zoom buttons change that state and raise
 * PositionChanged. Changing the vector list raises VectorListChanged, and StoreViewToFile repeats
 * the drawing, without buttons, into a bitmap.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using BRIVONOR.ImageProcessing.Controls;

namespace BRIVONOR.ImageProcessing.Controls
{
	public class PlotView : UserControl
	{
		//===================================================================================
		// existing member variables
		//===================================================================================

		private List<BrivonorVector> mVectors = new List<BrivonorVector>();
		/// <summary>
		/// Marker sets drawn as full-length lines behind the plot; callers edit them through
		/// Markers.
		/// </summary>
		private List<PlotViewMarker> mMarkers = new List<PlotViewMarker>();
		private bool mShowButtons = true;
		private bool mVertical;
		private bool mMirrorValue = false;
		/// <summary>
		/// Offset, in samples, of the view center from the middle of each vector whose
		/// ViewAttributes.FixPosition is false; changed by dragging and by SrcCenter.
		/// </summary>
		private float mSrcCenter = 0;
		private bool mDragging;
		/// <summary>
		/// Mouse location at the previous drag step; each move applies only the delta since then.
		/// </summary>
		private Point mDragLocation;
		/// <summary>
		/// Width of one toolbar button image, set only while DrawButtons runs, so click hit-testing
		/// uses the size from the last paint.
		/// </summary>
		private int mButtonSize;
		private bool mNavigatePositionAxis = true;
		private bool mNavigateValueAxis = true;

		private float mMinValue = 0.0f;
		private float mMaxValue = 1.0f;
		/// <summary>
		/// Pixels per sample along the position axis; 2 places adjacent samples two pixels apart.
		/// </summary>
		private float mZoom = 1.0f;
		/// <summary>
		/// Value range restored by the fit button; setting it has no effect until that click.
		/// </summary>
		private float mFullRangeMinValue = 0.0f;
		private float mFullRangeMaxValue = 255.0f;

		//===================================================================================
		// constructor
		//===================================================================================

		public PlotView()
		{
			BackColor = Color.White;
			DoubleBuffered = true;
			// Repaints the whole control on resize, since every coordinate is laid out relative to
			// the client size.
			ResizeRedraw = true;
		}

		//===================================================================================
		// public properties
		//===================================================================================

		/// <summary>
		/// vector i displayed in this control
		/// </summary>
		public BrivonorVector this[int i]
		{
			get { return mVectors[i]; }
			set
			{
				mVectors[i] = value;
				OnVectorListChanged();
				Invalidate();
			}
		}

		/// <summary>
		/// number of vectors displayed in this control
		/// </summary>
		public int Count
		{
			get { return mVectors.Count; }
		}

		/// <summary>
		/// markers to display (read-only, but the list members can change)
		/// </summary>
		public List<PlotViewMarker> Markers
		{
			get { return mMarkers; }
		}

		/// <summary>
		/// toggle buttons on/off display
		/// </summary>
		public bool ShowButtons
		{
			get { return mShowButtons; }
			set { mShowButtons = value; Invalidate(); }
		}

		/// <summary>
		/// toggle vertical display of vector "Y" data
		/// </summary>
		public bool Vertical
		{
			get { return mVertical; }
			set { mVertical = value; Invalidate(); }
		}

		/// <summary>
		/// mirror Y axis (value axis)
		/// </summary>
		public bool MirrorValue
		{
			get { return mMirrorValue; }
			set { mMirrorValue = value; Invalidate(); }
		}

		/// <summary>
		/// whether actions can navigate the position axis (default true)
		/// </summary>
		public bool NavigatePositionAxis
		{
			get { return mNavigatePositionAxis; }
			set { mNavigatePositionAxis = value; }
		}

		/// <summary>
		/// whether actions can navigate the value axis (default true)
		/// </summary>
		public bool NavigateValueAxis
		{
			get { return mNavigateValueAxis; }
			set { mNavigateValueAxis = value; }
		}

		/// <summary>
		/// view center (position axis)
		/// </summary>
		public float SrcCenter
		{
			get { return mSrcCenter; }
			set
			{
				// Only an actual change repaints and raises PositionChanged, so setting the same
				// center twice raises no event.
				if (value != mSrcCenter)
				{
					mSrcCenter = value;
					Invalidate();
					OnPositionChanged();
				}
			}
		}

		/// <summary>
		/// zoom factor
		/// </summary>
		public float Zoom
		{
			get { return mZoom; }
			set
			{
				if (value != mZoom)
				{
					mZoom = value;
					Invalidate();
					OnPositionChanged();
				}
			}
		}

		/// <summary>
		/// view min value
		/// </summary>
		public float MinValue
		{
			get { return mMinValue; }
			set
			{
				mMinValue = value;
				// Keeps MaxValue at least one float step above MinValue, so MaxValue - MinValue,
				// used as a divisor when scaling, stays nonzero. Unlike Zoom, no PositionChanged
				// is raised.
				mMaxValue = Math.Max(mMaxValue, NextFloatUp(mMinValue));
				Invalidate();
			}
		}

		/// <summary>
		/// view max value
		/// </summary>
		public float MaxValue
		{
			get { return mMaxValue; }
			set
			{
				mMaxValue = value;
				// Mirror of MinValue: MinValue is pushed at least one float step below the new
				// maximum. Example: MaxValue 0 with MinValue 0 moves MinValue to -float.Epsilon.
				mMinValue = Math.Min(mMinValue, -NextFloatUp(-mMaxValue));
				Invalidate();
			}
		}

		/// <summary>
		/// min full range
		/// </summary>
		public float FullRangeMinValue
		{
			get { return mFullRangeMinValue; }
			set { mFullRangeMinValue = value; }
		}

		/// <summary>
		/// max full range
		/// </summary>
		public float FullRangeMaxValue
		{
			get { return mFullRangeMaxValue; }
			set { mFullRangeMaxValue = value; }
		}

		//===================================================================================
		// public methods
		//===================================================================================

		/// <summary>
		/// clear list of vectors
		/// </summary>
		public void Clear()
		{
			mVectors.Clear();
			OnVectorListChanged();
			Invalidate();
		}

		/// <summary>
		/// add a vector to the plot view
		/// </summary>
		public void AddVector(BrivonorVector vec)
		{
			mVectors.Add(vec);
			OnVectorListChanged();
			Invalidate();
		}

		/// <summary>
		/// insert a vector into the plot view
		/// </summary>
		public void InsertVector(int index, BrivonorVector vec)
		{
			mVectors.Insert(index, vec);
			OnVectorListChanged();
			Invalidate();
		}

		/// <summary>
		/// remove a vector from the plot view
		/// </summary>
		public void RemoveVector(BrivonorVector vec)
		{
			mVectors.Remove(vec);
			OnVectorListChanged();
			Invalidate();
		}

		/// <summary>
		/// remove a vector used in the plot view
		/// </summary>
		public void RemoveVector(int index)
		{
			mVectors.RemoveAt(index);
			OnVectorListChanged();
			Invalidate();
		}

		//===================================================================================
		// control painting
		//===================================================================================

		protected override void OnPaint(PaintEventArgs e)
		{
			// A client area of one pixel or less in either direction draws nothing at all.
			if (ClientRectangle.Width <= 1 || ClientRectangle.Height <= 1)
				return;
			Graphics gfx = e.Graphics;

			// Background, markers and frame come first so buttons and vector lines paint over
			// them.
			DrawBackground(gfx);

			gfx.SmoothingMode = SmoothingMode.AntiAlias;
			if (ShowButtons)
				DrawButtons(gfx);

			foreach (BrivonorVector vec in mVectors)
			{
				PointF[] pts = ComputeVectorPoints(vec);
				if (pts != null)
				{
					using (Pen pen = new Pen(vec.ViewAttributes.Color))
					{
						// Exceptions from DrawLines are caught and ignored, so one vector that
						// cannot be drawn does not stop the others.
						try { gfx.DrawLines(pen, pts); }
						catch { }
					}
				}
			}

		}

		/// <summary>
		/// Left empty because DrawBackground fills the whole client area inside OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void DrawBackground(Graphics gfx)
		{
			Rectangle cr = ClientRectangle;

			using (Brush br = new SolidBrush(BackColor))
				gfx.FillRectangle(br, cr);

			// Shrinking by one pixel keeps the right and bottom frame edges inside the client
			// area, as DrawRectangle covers width + 1 pixels.
			cr.Width--;
			cr.Height--;

			// draw markers
			foreach (PlotViewMarker mark in mMarkers)
			{
				Pen pen = mark.Pen;
				// posAx true means a vertical line: position-axis markers in horizontal mode,
				// value-axis markers in vertical mode. xs is then the line length and ys the
				// extent along which it is placed.
				bool posAx = (mark.Axis == MarkerAxis.PositionAxis) ^ mVertical;
				float xs = posAx ? cr.Height : cr.Width;
				float ys = posAx ? cr.Width : cr.Height;

				float ampFac = (ys - 1) / (MaxValue - MinValue);
				foreach (float val in mark.Positions)
				{
					float va = val;
					float y;
					// View coordinates are fractions of the extent: 0.5 puts the line in the
					// middle.
					if (mark.CoordinateSystem == MarkerCoordinateSystem.View)
						y = va * ys;
					else
					{
						if (mark.Axis == MarkerAxis.ValueAxis)
						{
							// Same value mapping as the data lines. With ys 100 and range 0 to 1,
							// value 0.25 gives 24.75, flipped to 75.25 in horizontal unmirrored
							// mode so larger values sit higher.
							y = ampFac * (va - MinValue);
							if (mMirrorValue ^ !mVertical)
								y = (ys - y);
						}
						else
						{
							// Position markers are placed from the view middle, moved by
							// mSrcCenter and scaled by the zoom.
							y = ys/2 + 0.5f + (va - mSrcCenter) * mZoom;
						}
					}

					if (posAx)
						gfx.DrawLine(pen, y, 0, y, xs);
					else
						gfx.DrawLine(pen, 0, y, xs, y);
				}
			}

			gfx.DrawRectangle(Pens.Black, cr);
		}

		private void DrawButtons(Graphics gfx)
		{
			int x = 1, y = 1;

			// Buttons are drawn left to right at y = 1 (save, zoom in, zoom out, fit), spaced by
			// the PlotZoomIn image width.
			mButtonSize = Properties.Resources.PlotZoomIn.Width;
			gfx.DrawImageUnscaled(Properties.Resources.PlotSave, x, y); x += mButtonSize;
			gfx.DrawImageUnscaled(Properties.Resources.PlotZoomIn, x, y); x += mButtonSize;
			gfx.DrawImageUnscaled(Properties.Resources.PlotZoomOut, x, y); x += mButtonSize;
			gfx.DrawImageUnscaled(Properties.Resources.PlotZoomFit, x, y);
		}

		/// <summary>
		/// Returns the smallest float greater than v by stepping its IEEE bit pattern: +1 grows a
		/// positive value, -1 shrinks a negative one toward zero. Zero gives float.Epsilon, NaN and
		/// positive infinity come back unchanged, and negative infinity steps to float.MinValue.
		/// </summary>
		private static float NextFloatUp(float v)
		{
			if (float.IsNaN(v) || float.IsPositiveInfinity(v))
				return v;
			if (v == 0)
				return float.Epsilon;
			int bits = BitConverter.ToInt32(BitConverter.GetBytes(v), 0);
			bits += v > 0 ? 1 : -1;
			return BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
		}

		/// <summary>
		/// Maps the visible samples of src, with a margin at each edge, to screen points. It
		/// returns null when fewer than two points remain, since DrawLines needs two. Sample k
		/// lands at x = (k - start + 0.5) * mZoom, where start is the first visible sample position
		/// computed below.
		/// </summary>
		private unsafe PointF[] ComputeVectorPoints(BrivonorVector src)
		{
			if (src == null || src.Length == 0)
				return null;

			PlotViewAttributes attr = src.ViewAttributes;

			// get visible section from source
			Size viewSize = mVertical ? new Size(ClientSize.Height, ClientRectangle.Width) : ClientSize;
			// First visible sample position, centering the view on the vector. Example: Length
			// 200, width 100, zoom 1 and both centers 0 give 50.
			float fVecPos0 = 0.5f * (src.Length - viewSize.Width / mZoom) + attr.SrcCenter;
			if (!attr.FixPosition)
				fVecPos0 += mSrcCenter;
			int iVecPos1 = (int)(fVecPos0 + viewSize.Width / mZoom + 2);
			if (iVecPos1 > src.Length) iVecPos1 = src.Length;

			// compute view left offset (may be less than zero; clipped to integer then if so)
			float xLeft = (-(float)Math.IEEERemainder(fVecPos0, 1) - 0.5f) * mZoom;
			// Starts one sample earlier so the line enters from beyond the left edge; for 50 this
			// draws sample 49 at x = -0.5.
			fVecPos0 -= 1;
			// When the vector begins inside the view, drawing starts at sample 0 and xLeft moves
			// right instead. Example: Length 50, width 100 and zoom 1 give start -25, so sample 0
			// lands at x = 25.5.
			if (fVecPos0 < 0)
			{
				xLeft = (-fVecPos0 - 0.5f) * mZoom;
				fVecPos0 = 0;
			}
			int iVecPos0 = (int)(fVecPos0 + 0.5f);

			// adjusted view length
			int viewLength = iVecPos1 - iVecPos0;
			// Fewer than two samples in view cannot form a line.
			if (viewLength < 2)
				return null;

			// auxiliaries: vertical & value axis conversion
			bool valueMirror = mMirrorValue ^ !mVertical;
			float scaleAdjust = MinValue;
			float ampScale = (viewSize.Height - 1) / (MaxValue - MinValue);

			PointF[] pos = new PointF[viewLength];

			for (int i = 0;  i < viewLength;  i++)
			{
				float x = xLeft + i * mZoom;
				// attr.Scale converts raw data into view units before MinValue is subtracted.
				// Example: height 101, range 0 to 1, value 0.25 gives 25, flipped to 75
				// horizontally.
				float y = ampScale * (src.Data[iVecPos0 + i] * attr.Scale - scaleAdjust);
				if (valueMirror)
					y = viewSize.Height - 1 - y;
				// Vertical mode swaps the coordinates so positions run down and values run across.
				if (mVertical)
				{
					pos[i].X = y;
					pos[i].Y = x;
				}
				else
				{
					pos[i].X = x;
					pos[i].Y = y;
				}
			}
			return pos;
		}

		//===================================================================================
		// events
		//===================================================================================

		protected override void OnMouseEnter(EventArgs e)
		{
			// Taking focus on enter lets the control get wheel input without a click.
			Focus();
			base.OnMouseEnter(e);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			// Shift+wheel zooms the position axis, and the plain wheel zooms the value axis. One
			// notch (delta 120) scales by 2^0.25, about 1.19; the sign is inverted for the value
			// axis, so scrolling up shrinks the value range.
			if ((ModifierKeys & Keys.Shift) != 0)
			{
				if (NavigatePositionAxis)
					Zoom *= (float)Math.Pow(2.0, e.Delta / 480.0);
			}
			else
			{
				if (NavigateValueAxis)
					ZoomValueAxis((float)Math.Pow(2.0, -e.Delta / 480.0));
			}
			base.OnMouseWheel(e);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// A drag starts only if at least one axis may be navigated.
			mDragging = NavigatePositionAxis || NavigateValueAxis;
			mDragLocation = e.Location;
			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			mDragging = false;
			base.OnMouseUp(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (mDragging)
			{
				// dPos is in samples (pixels / mZoom), and dVal is a fraction of the plot height,
				// later multiplied by the value range. Example: horizontal, zoom 2, mouse moved 10
				// px right gives dPos -5, so the content follows the mouse.
				float dPos, dVal;
				if (mVertical)
				{
					dPos = (float)(mDragLocation.Y - e.Y) / mZoom;
					dVal = (float)(e.X - mDragLocation.X) / (ClientRectangle.Width - 1);
				}
				else
				{
					dPos = (float)(mDragLocation.X - e.X) / mZoom;
					dVal = (float)(mDragLocation.Y - e.Y) / (ClientRectangle.Height - 1);
				}
				// Fields are changed directly rather than through SrcCenter, MinValue or MaxValue,
				// so one repaint and one PositionChanged cover both axes.
				if (NavigatePositionAxis)
					mSrcCenter += dPos;
				if (NavigateValueAxis)
				{
					if (mMirrorValue)
						dVal = -dVal;
					dVal *= (MaxValue - MinValue);
					mMinValue -= dVal;
					mMaxValue -= dVal;
				}
				// The repaint and the event happen only when the mouse actually moved.
				if (mDragLocation != e.Location)
				{
					mDragLocation = e.Location;
					Invalidate();
					OnPositionChanged();
				}
			}
			base.OnMouseMove(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			// Hit-tests the button strip: each button spans mButtonSize pixels from x = 1, ordered
			// save, zoom in, zoom out, fit. Zoom in scales the value range by 1/1.1, and zoom out
			// by 1.1.
			if (ShowButtons && e.Y <= 1+mButtonSize)
			{
				if (e.X <= 1 + mButtonSize)
				{
					SaveFileDialog dlg = new SaveFileDialog();
					dlg.Filter = "Jpeg (*.jpg)|*.jpg|All Files (*.*)|*.*";
					dlg.FilterIndex = 0;
					if (dlg.ShowDialog() == DialogResult.OK)
					{
						try
						{
							StoreViewToFile(dlg.FileName, ImageFormat.Jpeg);
						}
						catch (Exception ex)
						{
							string str = "Saving plot view as image failed.\n\n" + ex.Message;
							MessageBox.Show(str, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
						}
					}
				}
				else if (e.X <= 1 + 2 * mButtonSize)
					ZoomValueAxis(1 / 1.1f);
				else if (e.X <= 1 + 3 * mButtonSize)
					ZoomValueAxis(1.1f);
				else if (e.X <= 1 + 4 * mButtonSize)
				{
					// The fit button restores FullRangeMinValue and FullRangeMaxValue, not the
					// data extent that FitMinMaxValue computes.
					mMinValue = mFullRangeMinValue;
					mMaxValue = mFullRangeMaxValue;
					Invalidate();
					OnPositionChanged();
				}
			}
			base.OnMouseClick(e);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			// Losing focus ends any drag in progress.
			mDragging = false;
			base.OnLostFocus(e);
		}

		//===================================================================================
		// public methods (wide range)
		//===================================================================================

		/// <summary>
		/// add grid with evenly spaced lines in view coordinates
		/// </summary>
		/// <param name="axis">axis to add grid lines to; either PositionAxis or ValueAxis</param>
		/// <param name="count">number of grid lines</param>
		public void AddGrid(MarkerAxis axis, int count)
		{
			// Grid lines are view-coordinate markers that split the extent evenly without its
			// ends: count 3 gives 0.25, 0.5 and 0.75.
			Pen pen = new Pen(Color.Gray);
			pen.DashStyle = DashStyle.Dot;
			PlotViewMarker mark = new PlotViewMarker(axis, MarkerCoordinateSystem.View, pen, count);
			for (int i = 0; i < count; i++)
				mark[i] = (float)(i + 1) / (float)(count + 1);
			Markers.Add(mark);
		}

		/// <summary>
		/// zoom the value axis, keep MinValue
		/// </summary>
		/// <param name="factor">zoom</param>
		public void ZoomValueAxis(float factor)
		{
			// MinValue stays fixed and the range is scaled: MinValue 0, MaxValue 1 and factor
			// 1/1.1 give MaxValue about 0.909.
			mMaxValue = (mMaxValue - mMinValue) * factor + mMinValue;
			Invalidate();
			OnPositionChanged();
		}

		/// <summary>
		/// fit value range to signals
		/// </summary>
		public void FitMinMaxValue()
		{
			// min starts above and max below any value, so if every vector is empty min stays
			// greater than max and the range is left unchanged.
			float min = float.MaxValue;
			float max = float.MinValue;
			foreach (BrivonorVector vec in mVectors)
			{
				if (vec.Length == 0)
					continue;
				float curMin, curMax;
				Vec.MinMax(vec, out curMin, out curMax);
				float vecScale = vec.ViewAttributes.Scale;
				curMin *= vecScale;
				curMax *= vecScale;
				// A negative Scale reverses the order after multiplying, so the pair is swapped
				// back.
				if (curMin > curMax)
				{
					float tmp = curMin;
					curMin = curMax;
					curMax = tmp;
				}
				if (curMin < min)
					min = curMin;
				if (curMax > max)
					max = curMax;
			}
			if (min > max)
				return;
			mMinValue = min;
			// Keeps MaxValue above MinValue when all samples share one value.
			mMaxValue = Math.Max(max, NextFloatUp(min));
			Invalidate();
			OnPositionChanged();
		}

		/// <summary>
		/// maps a screen location to vector coordinates
		/// </summary>
		public PointF ScreenToVector(Point location, int index)
		{
			// Returns (0, 0) when there are no vectors or the chosen one is empty; otherwise index
			// must be a valid list index.
			if (mVectors.Count == 0)
				return new PointF();
			BrivonorVector vec = mVectors[index];
			if (vec.Length == 0)
				return new PointF();

			PlotViewAttributes attr = vec.ViewAttributes;

			float scrPos, scrVal;
			float scrWidth, scrHeight;
			if (mVertical)
			{
				scrPos = location.Y;
				scrVal = location.X;
				scrWidth = ClientRectangle.Height;
				scrHeight = ClientRectangle.Width;
			}
			else
			{
				scrPos = location.X;
				scrVal = location.Y;
				scrWidth = ClientRectangle.Width;
				scrHeight = ClientRectangle.Height;
			}

			// Applies the same flip rule as drawing, undone before converting.
			if (mMirrorValue ^ !mVertical)
				scrVal = scrHeight - 1 - scrVal;

			// position in vector coordinates
			float srcPos = (scrPos - 0.5f * (scrWidth - 1)) / mZoom + 0.5f * vec.Length + attr.SrcCenter - 0.5f;
			if (!attr.FixPosition)
				srcPos += mSrcCenter;
			// value in vector coordinates
			float scrFactor = (scrHeight - 1) / (MaxValue - MinValue) * attr.Scale;
			// The result is in the vector's raw data units, with attr.Scale divided out as well as
			// the view range.
			float srcVal = scrVal / scrFactor + MinValue / attr.Scale;

			return new PointF(srcPos, srcVal);
		}

		/// <summary>
		/// store entire view in an image file
		/// </summary>
		public void StoreViewToFile(string filename, ImageFormat format)
		{
			// Renders background, markers and vectors into a client-sized bitmap without buttons,
			// then saves it in the given format.
			using (Bitmap bmp = new Bitmap(ClientRectangle.Width, ClientRectangle.Height))
			{
				Graphics gfx = Graphics.FromImage(bmp);

				DrawBackground(gfx);

				foreach (BrivonorVector vec in mVectors)
				{
					PointF[] pts = ComputeVectorPoints(vec);
					if (pts != null)
					{
						using (Pen pen = new Pen(vec.ViewAttributes.Color))
						{
							gfx.DrawLines(pen, pts);
						}
					}
				}

				bmp.Save(filename, format);
			}
		}

		//===================================================================================
		// The event handler for position changed
		//===================================================================================

		public event EventHandler<EventArgs> PositionChanged;

		/// <summary>
		/// Raised after zoom, center or value-range changes from the mouse, the zoom buttons,
		/// ZoomValueAxis and FitMinMaxValue.
		/// </summary>
		protected virtual void OnPositionChanged()
		{
			if (PositionChanged != null)
				PositionChanged(this, EventArgs.Empty);
		}

		//===================================================================================
		// The event handler for vector list changed
		//===================================================================================

		public event EventHandler<EventArgs> VectorListChanged;

		/// <summary>
		/// Raised after each change through the indexer, Clear, AddVector, InsertVector or
		/// RemoveVector.
		/// </summary>
		public virtual void OnVectorListChanged()
		{
			if (VectorListChanged != null)
				VectorListChanged(this, EventArgs.Empty);
		}
	}
}
