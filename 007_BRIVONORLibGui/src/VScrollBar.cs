/*
 * Vertical scroll bar split into five hit areas: up arrow, page-up track, thumb, page-down track
 * and down arrow. Each area is painted through mRenderer with its own visual state. The
 * Update*Rectangle overrides build the geometry from ClientSize, the arrow size, Minimum, Maximum,
 * LargeChange and Value. The mouse handlers hit-test against those rectangles, change Value, set
 * pressed flags and start a scroll timer whose ticks repeat the step while the pointer stays on
 * the pressed part. Value is kept between Minimum and Maximum - LargeChange + 1, the top of the
 * last full page, and the thumb is placed linearly along the track.
 */
using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Win32.Controls;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
    public class VScrollBar : ScrollBar
    {
        /// <summary>
        /// Hit rectangles in client coordinates, rebuilt by the Update*Rectangle overrides; the two
        /// page areas fill the gaps between the arrows and the thumb.
        /// </summary>
        private Rectangle mUpArrowRect = new Rectangle();
        private Rectangle mDownArrowRect = new Rectangle();
        private Rectangle mPageUpAreaRect = new Rectangle();
        private Rectangle mPageDownAreaRect = new Rectangle();

        /// <summary>
        /// Visual state of each part, passed to the renderer on every paint; the mouse handlers set
        /// Normal, Hot or Pressed, and OnEnabledChanged sets Disabled.
        /// </summary>
        private System.Windows.Forms.VisualStyles.ScrollBarState mUpArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
        private System.Windows.Forms.VisualStyles.ScrollBarState mDownArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
        private System.Windows.Forms.VisualStyles.ScrollBarState mPageUpAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
        private System.Windows.Forms.VisualStyles.ScrollBarState mPageDownAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;

        /// <summary>
        /// Set by a left press on that part and cleared only by a left-button release; while one of
        /// them is set, the other parts cannot turn Hot.
        /// </summary>
        private bool mUpArrowPressed = false;
        private bool mDownArrowPressed = false;
        private bool mPageUpAreaPressed = false;
        private bool mPageDownAreaPressed = false;

        /// <summary>
        /// Distance in pixels from the thumb's top edge to the point where the pointer grabbed it,
        /// so a drag keeps that grab point under the pointer.
        /// </summary>
        private int mClickPoint = 0;

        public VScrollBar()
        {
            // Smallest size that still fits both arrows and a minimum thumb; with 20x20 arrows and
            // a 10-pixel minimum thumb this is 20 by 50.
            this.MinimumSize = new Size(mRenderer.ArrowSize.Width, 2 * mRenderer.ArrowSize.Height + mRenderer.ThumbSliderMinSize);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Order matters: background first, then arrows and tracks, and the thumb last so it is
            // drawn on top of the tracks.
            Graphics grfx = e.Graphics;

            //clear background
           mRenderer.DrawBackground(grfx, this.ClientRectangle);

            //Draw arrows
           mRenderer.DrawArrow(grfx, mUpArrowRect, ScrollBarArrow.Up, mUpArrowState);
           mRenderer.DrawArrow(grfx, mDownArrowRect, ScrollBarArrow.Down, mDownArrowState);

            //draw tracking areas
           mRenderer.DrawTrackingArea(grfx, mPageUpAreaRect, ScrollBarTrackingArea.UpperVertical, mPageUpAreaState);
           mRenderer.DrawTrackingArea(grfx, mPageDownAreaRect, ScrollBarTrackingArea.LowerVertical, mPageDownAreaState);

            //Draw thumb
           mRenderer.DrawVerticalThumbSlider(grfx, mThumbRectangle, mThumbState);

            base.OnPaint(e);
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only the left button acts. The part is chosen in the order up arrow, down arrow,
            // thumb, page-up, page-down, and the first rectangle that contains the point wins.
            if ((e.Button & MouseButtons.Left) != 0)
            {
                // Capture keeps move and release messages coming while the button is held outside
                // the control, so a press or drag still ends in OnMouseUp.
                this.Capture = true; //Later released in OnMouseUp()

                //Hit test components
                if (mUpArrowRect.Contains(e.Location))
                {
                    mUpArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                    mUpArrowPressed = true;
                    // One step happens at once on press; StartScrollTimer then repeats it through
                    // OnScrollTimerTick while the button is held.
                    ProcessUpArrowDown();
                    StartScrollTimer();
                }
                else if (mDownArrowRect.Contains(e.Location))
                {
                    mDownArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                    mDownArrowPressed = true;
                    ProcessDownArrowDown();
                    StartScrollTimer();
                }
                else if (mThumbRectangle.Contains(e.Location))
                {
                    mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                    mThumbDragging = true;
                    // Example: with the thumb top at 109, a press at y=114 stores 5.
                    mClickPoint = e.Location.Y - mThumbRectangle.Y;
                    this.Invalidate();
                }
                else if (mPageUpAreaRect.Contains(e.Location))
                {
                    mPageUpAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                    mPageUpAreaPressed = true;
                    ProcessPageUp();
                    StartScrollTimer();
                }
                else if (mPageDownAreaRect.Contains(e.Location))
                {
                    mPageDownAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                    mPageDownAreaPressed = true;
                    ProcessPageDown();
                    StartScrollTimer();
                }
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// A part shows Hot under the pointer only when no other part is pressed. A pressed part
        /// shows Pressed while the pointer is over it and Normal once the pointer leaves, even
        /// though its pressed flag stays set.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            //Hit test for normal/hot/pressed state


            //Process arrows
            if ((!(mDownArrowPressed || mThumbDragging || mPageUpAreaPressed || mPageDownAreaPressed)) && mUpArrowRect.Contains(e.Location))
            {
                mUpArrowState = mUpArrowPressed ? System.Windows.Forms.VisualStyles.ScrollBarState.Pressed : System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
            }
            else
            {
                mUpArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            }


            if ((!(mUpArrowPressed || mThumbDragging || mPageUpAreaPressed || mPageDownAreaPressed)) && mDownArrowRect.Contains(e.Location))
            {
                mDownArrowState = mDownArrowPressed ? System.Windows.Forms.VisualStyles.ScrollBarState.Pressed : System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
            }
            else
            {
                mDownArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            }

            if ((!(mDownArrowPressed || mUpArrowPressed || mThumbDragging || mPageDownAreaPressed)) && mPageUpAreaRect.Contains(e.Location))
            {
                mPageUpAreaState = mPageUpAreaPressed ? System.Windows.Forms.VisualStyles.ScrollBarState.Pressed : System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
            }
            else
            {
                mPageUpAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            }

            if ((!(mDownArrowPressed || mUpArrowPressed || mThumbDragging || mPageUpAreaPressed)) && mPageDownAreaRect.Contains(e.Location))
            {
                mPageDownAreaState = mPageDownAreaPressed ? System.Windows.Forms.VisualStyles.ScrollBarState.Pressed : System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
            }
            else
            {
                mPageDownAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            }

            //Process thumb
            if (mThumbDragging)
            {
                mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Pressed;
                // Pointer travel measured from where the grab point now sits. Example: thumb at
                // 109, mClickPoint 5 and pointer at 124 give a delta of 10.
                int delta = e.Location.Y - mThumbRectangle.Y - mClickPoint;
                int scrollableArea = ClientSize.Height - mUpArrowRect.Height - mDownArrowRect.Height;
                // The value range is spread over the free track, which is the track minus the
                // thumb. Example: height 240, 20-pixel arrows and a 20-pixel thumb give 180
                // pixels. Minimum 0, Maximum 100 and LargeChange 10 give maxValue 90, which is 0.5
                // per pixel, so a delta of 10 moves Value from 45 to 50.
                int scrollHandleArea = scrollableArea - mThumbRectangle.Height;
                long maxValue = Maximum - Minimum - mLargeChange;
                double delta2Value = (double)maxValue / (double)scrollHandleArea;
                long newValue = mValue + (long)System.Math.Round(delta * delta2Value);
                // Clamped to the same range as the arrow and page steps; the upper limit Maximum -
                // LargeChange + 1 is 91 for the example numbers.
                if (newValue > mMaximum - mLargeChange + 1)
                {
                    newValue = mMaximum - mLargeChange + 1;
                }
                if (newValue < mMinimum)
                {
                    newValue = mMinimum;
                }
                Value = newValue;
                // Update repaints the invalidated area at once instead of waiting for a later
                // paint, so the thumb follows the pointer during a drag.
                this.Update();
            }
            else //hover scrolling test
            {
                // Without a drag, the thumb is Hot only while it is under the pointer and nothing
                // else is pressed; every move invalidates the control so that state changes show.
                if ((!(mUpArrowPressed || mDownArrowPressed || mPageUpAreaPressed || mPageDownAreaPressed)) && mThumbRectangle.Contains(e.Location))
                {
                    mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Hot;
                }
                else
                {
                    mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                }
                this.Invalidate();
            }

            base.OnMouseMove(e);
        }


        /// <summary>
        /// Resets only the visual states. The pressed flags and the timer stay until OnMouseUp, so
        /// a held arrow starts stepping again when the pointer returns over it.
        /// </summary>
        protected override void OnMouseLeave(System.EventArgs e)
        {
            mUpArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            mDownArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            mPageUpAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
            mPageDownAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;

            this.Invalidate();

            base.OnMouseLeave(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if ((e.Button & MouseButtons.Left) != 0)
            {
                // Any left-button release, wherever the pointer is, ends capture, clears every
                // state and pressed flag, and stops the timer.
                this.Capture = false;
                mUpArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                mDownArrowState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                mThumbState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                mPageUpAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                mPageDownAreaState = System.Windows.Forms.VisualStyles.ScrollBarState.Normal;
                mUpArrowPressed = false;
                mDownArrowPressed = false;
                mThumbDragging = false;
                mPageUpAreaPressed = false;
                mPageDownAreaPressed = false;

                StopScrollTimer();

                this.Invalidate();
            }

            base.OnMouseUp(e);
        }

        protected override void OnScrollTimerTick()
        {
            //Fire corresponding timers
            System.Drawing.Point mousePos = this.PointToClient(Control.MousePosition);

            if (mUpArrowPressed && mUpArrowRect.Contains(mousePos))
            {
                this.ProcessUpArrowDown();
            }
            if (mDownArrowPressed && mDownArrowRect.Contains(mousePos))
            {
                this.ProcessDownArrowDown();
            }

            if (mPageUpAreaPressed && mPageUpAreaRect.Contains(mousePos))
            {
                this.ProcessPageUp();
            }
            if (mPageDownAreaPressed && mPageDownAreaRect.Contains(mousePos))
            {
                this.ProcessPageDown();
            }
        }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            // Sets all five parts at once, so a disabled bar paints every part Disabled and
            // re-enabling returns them all to Normal.
            mUpArrowState = mDownArrowState = mThumbState = mPageUpAreaState = mPageDownAreaState = Enabled ? System.Windows.Forms.VisualStyles.ScrollBarState.Normal : System.Windows.Forms.VisualStyles.ScrollBarState.Disabled;
            this.Invalidate();

            base.OnEnabledChanged(e);
        }

        protected override void UpdateArrowRectangles()
        {
            // Arrows take the full width and the renderer's arrow height, pinned to the top and
            // bottom. Example: client height 240 with 20-pixel arrows puts the down arrow at Y
            // 220.
            Size arrowSize = mRenderer.ArrowSize;
            mUpArrowRect = new Rectangle(0, 0, ClientSize.Width, arrowSize.Height);
            mDownArrowRect = new Rectangle(0, this.ClientRectangle.Height - arrowSize.Height, ClientSize.Width, arrowSize.Height);
        }

        protected override void UpdatePagingRectangles()
        {
            // Reads the arrow and thumb rectangles, so the areas are right only after those are
            // current. Example: up arrow 0..20, thumb at 109 with height 20 and down arrow at 220
            // give page-up 20..109 (89 high) and page-down 129..220 (91 high).
            Size arrowSize = mRenderer.ArrowSize;
            mPageUpAreaRect = new Rectangle();
            mPageUpAreaRect.X = 0;
            mPageUpAreaRect.Y = mUpArrowRect.Y + mUpArrowRect.Height;
            mPageUpAreaRect.Width = ClientSize.Width;
            mPageUpAreaRect.Height = mThumbRectangle.Y - mPageUpAreaRect.Y;

            mPageDownAreaRect = new Rectangle();
            mPageDownAreaRect.X = 0;
            mPageDownAreaRect.Y = mThumbRectangle.Y + mThumbRectangle.Height;
            mPageDownAreaRect.Width = ClientSize.Width;
            mPageDownAreaRect.Height = mDownArrowRect.Y - mPageDownAreaRect.Y;
        }

        protected override void UpdateThumbRectangle()
        {
            Size arrowSize = mRenderer.ArrowSize;
            // Thumb length is LargeChange / (Maximum - Minimum) of the track between the arrows.
            // Example: Minimum 0, Maximum 100, LargeChange 10, client height 240 and 20-pixel
            // arrows give a ratio of 0.1, a track of 200 and a thumb of 20.
            double newThumbSliderSizeFP = (double)mLargeChange / (mMaximum - mMinimum);
            int scrollableArea = ClientSize.Height - arrowSize.Height - arrowSize.Height;
            int newThumbSliderSize = (int)System.Math.Round(newThumbSliderSizeFP * scrollableArea);

            //Process some special cases
            if (mMaximum == mMinimum) //0/0 => 1
            {
                // When Maximum equals Minimum, the ratio above divides by zero, so the thumb is
                // set to fill the whole track instead.
                newThumbSliderSize = scrollableArea;
            }
            if (newThumbSliderSize < mRenderer.ThumbSliderMinSize) //Clip against minimum size
            {
                // The minimum-size clip runs before the track-size clip, so on a track shorter
                // than ThumbSliderMinSize the thumb is cut down to the track.
                newThumbSliderSize = mRenderer.ThumbSliderMinSize;
            }
            if (newThumbSliderSize > scrollableArea)//Clip if too big (bad LargeChange)
            {
                newThumbSliderSize = scrollableArea;
            }

            int scrollHandleArea = scrollableArea - newThumbSliderSize;

            // Span from Minimum to the upper limit Maximum - LargeChange + 1, which is 91 in the
            // example, so a Value at that limit maps to 1.0 and puts the thumb at the bottom of
            // the track.
            long maxValue = mMaximum - mMinimum - mLargeChange + 1;

            double value2delta = 0;

            // A Value above that limit is treated as the limit, which keeps the thumb inside the
            // track.
            long localValue = mValue > mMaximum - mLargeChange + 1 ? mMaximum - mLargeChange + 1 : mValue;

            // A zero span leaves the fraction at 0, so the thumb sits at the top.
            if (maxValue != 0)
            {
                value2delta = (double)(localValue - mMinimum) / maxValue;
            }

            // Example: Value 45 gives 45/91 ≈ 0.495, and 0.495 times 180 free pixels ≈ 89, so the
            // thumb top is 20 + 89 = 109.
            int newScrollHandleY = arrowSize.Height + (int)System.Math.Round(value2delta * (scrollHandleArea));
            mThumbRectangle = new Rectangle(0, newScrollHandleY, ClientSize.Width, newThumbSliderSize);

        }

        /// <summary>
        /// Each step method moves Value by SmallChange or LargeChange, clamps it to Minimum ..
        /// Maximum - LargeChange + 1 and invalidates. Example: Value 88 with SmallChange 5 gives 93
        /// on a down step, which is clamped to 91.
        /// </summary>
        private void ProcessUpArrowDown()
        {
            long newValue = mValue - mSmallChange;
            if (newValue < mMinimum)
            {
                newValue = mMinimum;
            }
            Value = newValue;
            Invalidate();
        }

        private void ProcessDownArrowDown()
        {
            long newValue = mValue + mSmallChange;
            if (newValue > mMaximum - mLargeChange + 1)
            {
                newValue = mMaximum - mLargeChange + 1;
            }
            Value = newValue;
            Invalidate();
        }

        private void ProcessPageUp()
        {
            long newValue = mValue - mLargeChange;
            if (newValue < mMinimum)
            {
                newValue = mMinimum;
            }
            Value = newValue;
            Invalidate();
        }

        private void ProcessPageDown()
        {
            long newValue = mValue + mLargeChange;
            if (newValue > mMaximum - mLargeChange + 1)
            {
                newValue = mMaximum - mLargeChange + 1;
            }
            Value = newValue;
            Invalidate();
        }
    }
}
