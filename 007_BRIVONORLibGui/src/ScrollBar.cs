using System;
using System.Windows.Forms;
using System.Drawing;

using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// Value is kept within Minimum and Maximum by clamping; derived classes lay out arrows, thumb
	/// and paging areas through the three abstract update methods.
	/// </summary>
	public abstract class ScrollBar : DialogControl
	{
		protected long mMinimum;
		protected long mMaximum;
		protected long mValue;
		protected long mSmallChange;
		protected long mLargeChange;
		
		protected IScrollBarRenderer mRenderer;
		
		protected Timer mScrollTimer;
		/// <summary>
		/// The first auto-repeat tick comes after 500 ms, the following ones every 100 ms, like a
		/// held key.
		/// </summary>
		private readonly int mScrollTimerFirstInterval = 500;
		private readonly int mScrollTimerInterval = 100;

		protected System.Windows.Forms.VisualStyles.ScrollBarState mThumbState;		
		protected Rectangle mThumbRectangle;
		protected bool mThumbDragging;
		
		public event EventHandler RendererChanged;
		public event EventHandler MinimumChanged;
		public event EventHandler MaximumChanged;
		public event EventHandler ValueChanged;
		public event EventHandler SmallChangeChanged;
		public event EventHandler LargeChangeChanged;

		protected abstract void UpdateArrowRectangles();
		protected abstract void UpdateThumbRectangle();
		protected abstract void UpdatePagingRectangles();

		public ScrollBar() : base()
		{
			AutoSize = false;
			BorderWidth = 0;
			BackColor = BRIVONORColor.Grey2;
			
			mRenderer = new StandardScrollBarRenderer();
			
			mScrollTimer = new Timer();
			mScrollTimer.Interval = mScrollTimerInterval;
			mScrollTimer.Tick += new EventHandler(EH_ScrollTimer_Tick);
			
			mMinimum = 0;
			mMaximum = 100;
			mValue = 0;
			mSmallChange = 1;
			mLargeChange = 10;
			mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
			mThumbDragging = false;
			mThumbRectangle = Rectangle.Empty;
		}
		
		protected override void Dispose(bool disposing)
		{
			mScrollTimer.Dispose();
			base.Dispose(disposing);
		}

		public IScrollBarRenderer Renderer
		{
			get { return mRenderer; }
			set
			{
				if (mRenderer != value) {
					mRenderer = value;
					
					// Arrow rectangles are rebuilt first because thumb and paging areas depend on
					// the renderer's layout.
					UpdateArrowRectangles();
					UpdateThumbRectangle();
					UpdatePagingRectangles();
					
					OnRendererChanged(EventArgs.Empty);
					Invalidate();
				}
			}
		}
		
		public long Minimum
		{
			get { return mMinimum; }
			set
			{
				if (mMinimum != value) {
					// Raising Minimum above Value pulls Value up too, but no ValueChanged is
					// raised for that change; Minimum is not checked against Maximum.
					SetMinimum(value);

					UpdateThumbRectangle();
					UpdatePagingRectangles();
					
					OnMinimumChanged(EventArgs.Empty);
					Invalidate();
				}
			}
		}
		
		public long Maximum
		{
			get { return mMaximum; }
			set
			{
				if (mMaximum != value) {
					// Lowering Maximum below Value pulls Value down without raising ValueChanged.
					SetMaximum(value);

					UpdateThumbRectangle();
					UpdatePagingRectangles();
					
					OnMaximumChanged(EventArgs.Empty);
					Invalidate();
				}
			}
		}
		
		public long Value
		{
			get { return mValue; }
			set
			{
				if (mValue != value) {
					// Out-of-range values are clamped, so after setting, Value may differ from
					// what was assigned; e.g. 150 with Maximum 100 gives 100.
					SetValue(value);

					UpdateThumbRectangle();
					UpdatePagingRectangles();
					
					OnValueChanged(EventArgs.Empty);
					Invalidate();
				}
			}
		}
		
		public long SmallChange
		{
			get { return mSmallChange; }
			set
			{
				if (mSmallChange != value) {
					// SmallChange does not affect layout, so nothing is recomputed or repainted.
					mSmallChange = value;
					
					OnSmallChangeChanged(EventArgs.Empty);
				}
			}
		}
		
		public long LargeChange
		{
			get { return mLargeChange; }
			set
			{
				if (mLargeChange != value) {
					mLargeChange = value;

					UpdateThumbRectangle();
					UpdatePagingRectangles();
					
					OnLargeChangeChanged(EventArgs.Empty);
					Invalidate();
				}
			}
		}
		
		protected void StartScrollTimer()
		{
			mScrollTimer.Stop();
			// Restarting resets the countdown so each press waits the full first interval before
			// repeating.
			mScrollTimer.Interval = mScrollTimerFirstInterval;
			mScrollTimer.Start();
		}
		
		protected void StopScrollTimer()
		{
			mScrollTimer.Stop();
		}
		
		private void EH_ScrollTimer_Tick (object sender, EventArgs e)
		{
			// After the first tick the timer switches to the shorter repeat interval.
			mScrollTimer.Stop();
			mScrollTimer.Interval = mScrollTimerInterval;
			mScrollTimer.Start();
		
			OnScrollTimerTick();
		}
		
		/* derived classes may override */
		protected virtual void OnScrollTimerTick()
		{
		}
		
		protected override void OnLoad(EventArgs e)
		{
			// Layout is computed before the base raises Load, so handlers already see valid
			// rectangles.
			UpdateArrowRectangles();
			UpdateThumbRectangle();
			UpdatePagingRectangles();
			
			base.OnLoad(e);
		}
		
		protected override void OnResize(EventArgs e)
		{
			UpdateArrowRectangles();
			UpdateThumbRectangle();
			UpdatePagingRectangles();
			
			base.OnResize(e);
		}
		
		protected virtual void OnRendererChanged(EventArgs e)
		{
			if (RendererChanged != null) {
				RendererChanged(this, e);
			}
		}
		
		protected virtual void OnMinimumChanged(EventArgs e)
		{
			if (MinimumChanged != null) {
				MinimumChanged(this, e);
			}
		}
		
		protected virtual void OnMaximumChanged(EventArgs e)
		{
			if (MaximumChanged != null) {
				MaximumChanged(this, e);
			}			
		}
		
		protected virtual void OnValueChanged(EventArgs e)
		{
			if (ValueChanged != null) {
				ValueChanged(this, e);
			}
		}
		
		protected virtual void OnSmallChangeChanged(EventArgs e)
		{
			if (SmallChangeChanged != null) {
				SmallChangeChanged(this, e);
			}
		}
		
		protected virtual void OnLargeChangeChanged(EventArgs e)
		{
			if (LargeChangeChanged != null) {
				LargeChangeChanged(this, e);
			}
		}
		
		private void SetMinimum(long value)
		{
			mMinimum = value;
			if (mValue < mMinimum) {
				mValue = mMinimum;
			}
		}
		
		private void SetMaximum(long value)
		{
			mMaximum = value;
			if (mValue > mMaximum) {
				mValue = mMaximum;
			}
		}
		
		private void SetValue(long value)
		{
			if (value < mMinimum) {
				mValue = mMinimum;
			} else if (value > mMaximum) { 
				mValue = mMaximum;
			} else {
				mValue = value;
			}
		}
	}
}
