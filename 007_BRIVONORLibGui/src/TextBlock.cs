/*
 * Shows text in a DialogControl, centred by default, without a border and without wrapping.
 * GetStringFormat turns the alignment and wrap settings into a StringFormat. That format is used
 * both to measure text in GetPreferredSize and to draw it in OnPaint. Alignment changes only
 * repaint, while WordWrap changes invalidate layout because wrapping alters the measured size.
 * Disabled text is drawn greyed and dimmed.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Serialization;
using BRIVONOR.Lib.Gui.Drawing;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
    public class TextBlock : DialogControl
    {
        StringAlignment mHorizontalAlignment;
        StringAlignment mVerticalAlignment;
        /// <summary>
        /// Passed to Dim to build the colour for disabled text; it is 0.3 by default and is never
        /// changed in this class.
        /// </summary>
        float mDisabledStateTransparencyFactor;
        bool mWordWrap;

        //
        // Constructors
        //
        public TextBlock()
        {
            this.BorderWidth = 0;
            mHorizontalAlignment = StringAlignment.Center;
            mVerticalAlignment = StringAlignment.Center;
            mDisabledStateTransparencyFactor = 0.3f;
            mWordWrap = false;
        }

        //
        // Properties
        //
        public StringAlignment HorizontalAlignment
        {
            get
            {
                return mHorizontalAlignment;
            }
            set
            {
                if (mHorizontalAlignment != value)
                {
                    mHorizontalAlignment = value;
                    this.Invalidate();
                }
            }
        }

        public StringAlignment VerticalAlignment
        {
            get
            {
                return mVerticalAlignment;
            }
            set
            {
                if (mVerticalAlignment != value)
                {
                    mVerticalAlignment = value;
                    this.Invalidate();
                }
            }
        }

        public bool WordWrap
        {
            get
            {
                return mWordWrap;
            }
            set
            {
                if (mWordWrap != value)
                {
                    mWordWrap = value;
                    this.InvalidateLayout();
                }
            }
        }

        private StringFormat GetStringFormat()
        {
            StringFormat fmt = new StringFormat();
            fmt.Alignment = mHorizontalAlignment;
            fmt.LineAlignment = mVerticalAlignment;
            // 0 clears all flags so text may wrap at the layout width; NoWrap keeps each line on
            // one line.
            fmt.FormatFlags = mWordWrap ? 0 : StringFormatFlags.NoWrap;
            return fmt;
        }

        /// <summary>
        /// proposedSize is not used. The text is measured against the largest area that
        /// MaxAutoMinWidth and MaxAutoMinHeight allow, less scaled padding and the non-client
        /// margins, and then both are added back. For example, at scale 1 with MaxAutoMinWidth 200,
        /// horizontal padding 10 and margins 4, the text is measured within 186 pixels. A result
        /// 120.4 wide then becomes 121 + 10 + 4 = 135.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            Size prefSize = Size.Empty;
            StringFormat sf = GetStringFormat();
            Padding nonclientArea = this.GetNonClientArea();
            // The Graphics is created only for measuring, and the using block disposes it.
            using (Graphics grfx = CreateGraphics())
            {
                int pW = this.Scale(MaxAutoMinWidth - this.Padding.Horizontal) - 
                         nonclientArea.Horizontal;
                int pH = this.Scale(MaxAutoMinHeight - this.Padding.Vertical) - 
                         nonclientArea.Vertical;
                prefSize = new Size(pW, pH);
                SizeF size = grfx.MeasureString(this.Text, this.ScaledFont, prefSize, sf);
                prefSize.Width = (int) Math.Ceiling(size.Width) +  this.Scale(this.Padding.Horizontal);
                prefSize.Height = (int) Math.Ceiling(size.Height) + this.Scale(this.Padding.Vertical);
            }
            prefSize += this.GetNonClientArea().Size;
            return prefSize;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grfx = e.Graphics;
            SmoothingMode sModeSave = grfx.SmoothingMode;
            
            using (Brush brush = new SolidBrush(this.BackColor))
            {
                grfx.SmoothingMode = SmoothingMode.None;
                // The whole control is first filled with BackColor, with smoothing off, so the
                // text is drawn over a fresh background.
                grfx.FillRectangle(brush, 0, 0, this.Size.Width, this.Size.Height);
            }
            if (this.Text != null)
            {
                StringFormat sf = GetStringFormat();
                // Disabled text uses a grey version of ForeColor, dimmed by the stored factor.
                Color usedColor = this.Enabled ? this.ForeColor : 
                          this.ForeColor.ToGrey().Dim(mDisabledStateTransparencyFactor);
                using (Brush brush = new SolidBrush(usedColor))
                {
                    grfx.SmoothingMode = SmoothingMode.AntiAlias;
                    // The text is drawn into DisplayRectangle with the same format used for
                    // measuring.
                    grfx.DrawString(this.Text, this.ScaledFont, brush, 
                                    this.DisplayRectangle, sf);
                }
            }
            grfx.SmoothingMode = sModeSave;
            // Base painting runs last, after the background and text are done.
            base.OnPaint(e);
        }
    }
}
