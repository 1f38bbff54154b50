/*
 * Holds the rectangle, colour and border width of a marker. A setter raises that property's own
 * change event only when it stores a value different from the current one. The class draws nothing
 * itself; listeners use the three events to react to changes.
 */
using System;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
    public class RepeatOverviewMarker
    {
        private Rectangle mRect;
        private Color mColor;
        private int mBorderWidth;

        public event EventHandler RectChanged;
        public event EventHandler ColorChanged;
        public event EventHandler BorderWidthChanged;

        public RepeatOverviewMarker()
        {
            mRect = Rectangle.Empty;
            mColor = System.Drawing.Color.Red;
            mBorderWidth = 2;
        }

        public RepeatOverviewMarker(Rectangle rect, Color color, int borderWidth)
        {
            // Assigns the fields directly, so construction raises no change events.
            this.mRect = rect;
            this.mColor = color;
            this.mBorderWidth = borderWidth;
        }

        public Rectangle Rect
        {
            get { return mRect; }
            set
            {
                // The comparison is by value, so assigning an equal rectangle raises no
                // RectChanged.
                if (mRect != value)
                {
                    mRect = value;
                    this.OnRectChanged(EventArgs.Empty);
                }
            }
        }

        public Color Color
        {
            get { return mColor; }
            set
            {
                if (mColor != value)
                {
                    mColor = value;
                    this.OnColorChanged(EventArgs.Empty);
                }
            }
        }

        public int BorderWidth
        {
            get { return mBorderWidth; }
            set
            {
                // Any int is stored, including zero or negative widths; only inequality is
                // checked.
                if (mBorderWidth != value)
                {
                    mBorderWidth = value;
                    this.OnBorderWidthChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Protected virtual so a subclass can react to changes by overriding; the null check skips
        /// raising when nobody is subscribed.
        /// </summary>
        protected virtual void OnRectChanged(EventArgs e)
        {
            if (RectChanged != null)
            {
                RectChanged(this, e);
            }
        }

        protected virtual void OnColorChanged(EventArgs e)
        {
            if (ColorChanged != null)
            {
                ColorChanged(this, e);
            }
        }

        protected virtual void OnBorderWidthChanged(EventArgs e)
        {
            if (BorderWidthChanged != null)
            {
                BorderWidthChanged(this, e);
            }
        }
    }
}
