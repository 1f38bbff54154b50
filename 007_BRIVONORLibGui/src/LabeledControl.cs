/*
 * Places another control below a caption strip that is drawn in the non-client area. The
 * constructor docks the given control to fill the client area and enables non-client support.
 * GetNonClientArea enlarges the top margin by the measured caption height plus the scaled vertical
 * text padding, and OnNcPaint draws the caption, the border below it and the text into that
 * margin. Each label property setter acts only on a real change, invalidates the non-client area
 * and raises its own event; Text changes also invalidate the non-client area. The wrapped control
 * is kept on this control's back colour.
 */
using BRIVONOR.Lib.Gui.Drawing;
using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Win32;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
    public class LabeledControl : DialogControl
    {
        /// <summary>
        /// The wrapped control; it is parented to this one in the constructor and has its back
        /// colour updated whenever this control's changes.
        /// </summary>
        Control mControl;
        Color mLabelBackColor;
        /// <summary>
        /// Zero or less means OnNcPaint measures the caption width from the text plus the scaled
        /// horizontal padding; a positive value is used as given, without scaling.
        /// </summary>
        int mLabelWidth;
        Padding mLabelTextPadding;
        StringAlignment mHorizontalAlignment;
        StringAlignment mVerticalAlignment;
        /// <summary>
        /// These defaults are applied by the constructor. The border, font and text colour go to
        /// base properties, and the label colour and padding go to the fields above.
        /// </summary>
        readonly Color mDefaultBorderColor = BRIVONORColor.Grey4;
        readonly int mDefaultBorderWidth = 2;
        readonly Color mDefaultLabelBackColor = BRIVONORColor.Grey2;
        readonly Color mDefaultTextColor = BRIVONORColor.White;
        readonly Font mDefaultTextFont = BRIVONORFont.Bold.L;
        readonly Padding mDefaultLabelTextPadding = new Padding(5, 5, 5, 5);            

        public event EventHandler LabelBackColorChanged;
        public event EventHandler LabelWidthChanged;
        public event EventHandler LabelTextPaddingChanged;
        public event EventHandler HorizontalAlignmentChanged;
        public event EventHandler VerticalAlignmentChanged;

        /// <summary>
        /// ctrl is dereferenced without a check, so passing null throws. Docking with Fill makes
        /// the control take the client area that remains inside the non-client margins.
        /// </summary>
        public LabeledControl(Control ctrl)
        {
            AutoSize = false;
            Padding = new Padding(2);
            EnableNonClientAreaSupport(true);
            BorderWidth = mDefaultBorderWidth;
            BorderColor = mDefaultBorderColor;
            Font = mDefaultTextFont;
            ForeColor = mDefaultTextColor;
            mLabelBackColor = mDefaultLabelBackColor;
            mLabelTextPadding = mDefaultLabelTextPadding;
            mHorizontalAlignment = StringAlignment.Center;
            mVerticalAlignment = StringAlignment.Center;
            mControl = ctrl;
            ctrl.Parent = this;
            ctrl.Dock = DockStyle.Fill;
        }

        public Color LabelBackColor
        {
            get
            {
                return mLabelBackColor;
            }
            set
            {
                if (mLabelBackColor != value)
                {
                    mLabelBackColor = value;
                    OnLabelBackColorChanged(EventArgs.Empty);
                }
            }
        }

        public int LabelWidth
        {
            get
            {
                return mLabelWidth;
            }
            set
            {
                if (mLabelWidth != value)
                {
                    mLabelWidth = value;
                    OnLabelWidthChanged(EventArgs.Empty);
                }
            }
        }

        public Padding LabelTextPadding
        {
            get
            {
                return mLabelTextPadding;
            }
            set
            {
                if (mLabelTextPadding.Equals(value) == false)
                {
                    mLabelTextPadding = value;
                    OnLabelTextPaddingChanged(EventArgs.Empty);
                }
            }
        }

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
                    OnHorizontalAlignmentChanged(EventArgs.Empty);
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
                    OnVerticalAlignmentChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Measuring text needs a Graphics, so one is created from the window DC. The finally block
        /// disposes it and releases the DC even if measuring throws. At scale 1, a text height of
        /// 18.3 with padding 5+5 adds 19 + 10 = 29 to the top margin.
        /// </summary>
        protected override Padding GetNonClientArea()
        {
            Padding area = base.GetNonClientArea();
            IntPtr dc = User32.GetWindowDC(this.Handle);
            Graphics grfx = Graphics.FromHdc(dc);
            try
            {
                SizeF size = grfx.MeasureString(this.Text, this.ScaledFont);
                area.Top += (int) Math.Ceiling(size.Height);
            }
            finally
            {
                grfx.Dispose();
                User32.ReleaseDC(this.Handle, dc);
            }
            area.Top += Scale(mLabelTextPadding.Vertical);
            return area;
        }

        protected override void OnNcPaint(Graphics grfx)
        {
            int x, y, width, height;
            // The caller's smoothing mode is saved here and restored at the end. The border and
            // label fill are drawn without antialiasing, and the text is drawn with it.
            SmoothingMode saveSMode = grfx.SmoothingMode;
            grfx.SmoothingMode = SmoothingMode.AntiAlias;
            grfx.Clear(this.BackColor);
            SizeF size = grfx.MeasureString(this.Text, this.ScaledFont);
            int sbw = Scale(this.BorderWidth);
            if (sbw > 0)
            {
                using (Pen borderPen = new Pen(this.BorderColor, sbw))
                {
                    // The border starts at the same height that GetNonClientArea reserved for the
                    // caption, so it surrounds only the part below the caption.
                    y = (int)Math.Ceiling(size.Height) + Scale(mLabelTextPadding.Vertical);
                    // With a 1-pixel inset pen, the rectangle is one pixel smaller so the right
                    // and bottom lines stay inside the window; wider pens use the full size.
                    int totalCorrection = sbw == 1 ? 1 : 0;
                    Rectangle rect = new Rectangle(0, y, this.Width - totalCorrection, 
                                                   this.Height - y - totalCorrection);
                    borderPen.Alignment = PenAlignment.Inset;
                    grfx.SmoothingMode = SmoothingMode.None;
                    grfx.DrawRectangle(borderPen, rect);
                }
            }
            
            // For example, at scale 1 a measured width of 60.2 with padding 5+5 gives a label 61 +
            // 10 = 71 wide, unless LabelWidth is positive.
            width = mLabelWidth <= 0 ? (int) Math.Ceiling(size.Width) + 
                Scale(mLabelTextPadding.Horizontal) : mLabelWidth;
            height = (int)Math.Ceiling(size.Height) + Scale(mLabelTextPadding.Vertical);
            Rectangle lRect = new Rectangle(0, 0, width, height);
            // The caption background is a vertical gradient between two fixed greys that covers
            // the label rectangle.
            using (Brush labelBrush = new LinearGradientBrush(lRect,
                                              BRIVONORColor.Grey2, BRIVONORColor.Grey4,
                                              LinearGradientMode.Vertical))
            {
                grfx.SmoothingMode = SmoothingMode.None;
                grfx.FillRectangle(labelBrush, lRect);
            }
            // Text is drawn only when it is non-empty. It goes into the label rectangle minus its
            // scaled padding and is positioned there by the two alignment properties.
            if (this.Text != null && this.Text.Length > 0)
            {
                Brush textBrush = new SolidBrush(this.ForeColor);
                try
                {
                    x = lRect.X + Scale(mLabelTextPadding.Left);
                    y = lRect.Y + Scale(mLabelTextPadding.Top);
                    width = lRect.Width - Scale(mLabelTextPadding.Horizontal);
                    height = lRect.Height - Scale(mLabelTextPadding.Vertical);
                    Rectangle textRect = new Rectangle(x, y, width, height);
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = mVerticalAlignment;
                    sf.Alignment = mHorizontalAlignment;
                    grfx.SmoothingMode = SmoothingMode.AntiAlias;
                    grfx.DrawString(this.Text, this.ScaledFont, textBrush, textRect, sf);
                }
                finally
                {
                    if (textBrush != null)
                        textBrush.Dispose();
                }
            }
            grfx.SmoothingMode = saveSMode;
        }

        /// <summary>
        /// The wrapped control's back colour is updated before base raises BackColorChanged.
        /// </summary>
        protected override void OnBackColorChanged(EventArgs e)
        {
            mControl.BackColor = this.BackColor;
            base.OnBackColorChanged(e);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            // The caption is painted in the non-client area, so it has to be invalidated there for
            // new text to appear.
            this.InvalidateNonClientArea();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// This handler and the four below redraw the caption first and then raise their event;
        /// overrides must call base to keep both.
        /// </summary>
        protected virtual void OnLabelBackColorChanged(EventArgs e)
        {
            this.InvalidateNonClientArea();
            if (LabelBackColorChanged != null)
                LabelBackColorChanged(this, e);
        }

        protected virtual void OnLabelTextPaddingChanged(EventArgs e)
        {
            this.InvalidateNonClientArea();
            if (this.LabelTextPaddingChanged != null)
                this.LabelTextPaddingChanged(this, e);
        }

        protected virtual void OnLabelWidthChanged(EventArgs e)
        {
            this.InvalidateNonClientArea();
            if (LabelWidthChanged != null)
                LabelWidthChanged(this, e);
        }

        protected virtual void OnHorizontalAlignmentChanged(EventArgs e)
        {
            this.InvalidateNonClientArea();
            if (HorizontalAlignmentChanged != null)
                HorizontalAlignmentChanged(this, e);
        }

        protected virtual void OnVerticalAlignmentChanged(EventArgs e)
        {
            this.InvalidateNonClientArea();
            if (VerticalAlignmentChanged != null)
                VerticalAlignmentChanged(this, e);
        }
    }
}
