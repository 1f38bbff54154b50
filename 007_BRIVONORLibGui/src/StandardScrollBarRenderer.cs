/*
 * Draws scroll bar parts in flat greys for IScrollBarRenderer: fixed 20x20 arrow buttons, a
 * 20-pixel minimum thumb, arrow buttons and thumb as rounded boxes with a border, and paging areas
 * that are filled only while pressed. Each public draw method insets the given rectangle by one
 * pixel, chooses colours by state and hands off to DrawRectangle, GetArrowPath and DrawGripper.
 * Disabled colours are computed at each draw by greying and then dimming the normal ones through
 * ColorHelper. An unknown state, arrow or area throws NotSupportedException, and the helpers leave
 * their SmoothingMode set on the caller's Graphics.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using BRIVONOR.Lib.Gui.Drawing;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
    public class StandardScrollBarRenderer : IScrollBarRenderer
    {
        #region Screen design constants

        /// <summary>
        /// Fill for the whole bar; the parts are drawn on top of it, and the paging areas show it
        /// when not pressed.
        /// </summary>
        protected readonly Color mBackColor = BRIVONORColor.Grey1;

        /// <summary>
        /// Border of the arrow buttons and the thumb, and the base colour for their disabled
        /// borders.
        /// </summary>
        protected readonly Color mElementBorderColor = BRIVONORColor.Grey6;

        protected readonly Color mArrowButtonBackColor = BRIVONORColor.Grey2;

        /// <summary>
        /// Also the base for the disabled arrow-button fill, so a disabled button is a greyed,
        /// dimmed pressed button.
        /// </summary>
        protected readonly Color mArrowButtonPressedBackColor = BRIVONORColor.Grey3;

        protected readonly Color mArrowColor = BRIVONORColor.Grey6;

        /// <summary>
        /// Thumb fill, also used as the hatch background of the gripper so its lines sit on the
        /// thumb colour.
        /// </summary>
        protected readonly Color mSliderColor = BRIVONORColor.Grey2;

        protected readonly Color mSliderPressedColor = BRIVONORColor.Grey3;

        protected readonly Color mGripperColor = BRIVONORColor.Grey3;

        protected readonly Color mGripperPressedColor = BRIVONORColor.Grey4;

        /// <summary>
        /// The only fill a paging area ever gets, used in the Pressed state.
        /// </summary>
        protected readonly Color mPagingAreaPressedColor = BRIVONORColor.Grey3;

        #endregion

        #region IScrollBarRenderer Members

        /// <summary>
        /// Constant, independent of the bar's actual width or height.
        /// </summary>
        public Size ArrowSize
        {
            get { return new Size(20, 20); }
        }

        /// <summary>
        /// Smallest thumb length in pixels reported to the scroll bar.
        /// </summary>
        public int ThumbSliderMinSize
        {
            get { return 20; }
        }

        /// <summary>
        /// A plain rectangle fill without rounding, beneath all other parts.
        /// </summary>
        public void DrawBackground(Graphics grfx, Rectangle rect)
        {
            using (Brush backgroundBrush = new SolidBrush(mBackColor))
            {
                grfx.FillRectangle(backgroundBrush, rect);
            }
        }

        /// <summary>
        /// Every state draws the button box, shrinks the rectangle to the arrow area, then strokes
        /// the chevron; the states differ only in colours.
        /// </summary>
        public void DrawArrow(Graphics grfx, Rectangle rect, ScrollBarArrow arrow, ScrollBarState state)
        {
            // The one-pixel inset lets the background show as a gap between neighbouring parts.
            rect.Inflate(-1, -1);
            switch (state)
            {
                // Hot draws the same as Normal; only Pressed and Disabled change colours.
                case ScrollBarState.Normal:
                case ScrollBarState.Hot:
                    DrawRectangle(grfx, rect, mArrowButtonBackColor, mElementBorderColor);
                    if ((arrow == ScrollBarArrow.Up) || (arrow == ScrollBarArrow.Down))
                    {
                        // Vertical arrows shrink more in height than in width. A 20x20 button,
                        // 18x18 after the first inset, leaves a 10x2 box for the chevron;
                        // horizontal arrows get the transposed 2x10.
                        rect.Inflate(-4, -8);
                    }
                    else
                    {
                        rect.Inflate(-8, -4);
                    }

                    using (Pen arrowPen = new Pen(mArrowColor, 2))
                    {
                        // Stroked rather than filled, with a 2-pixel pen and antialiasing, so the
                        // arrow appears as an open chevron.
                        GraphicsPath arrowPath = GetArrowPath(arrow, rect);
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.DrawPath(arrowPen, arrowPath);
                    }
                    break;

                case ScrollBarState.Pressed:
                    DrawRectangle(grfx, rect, mArrowButtonPressedBackColor, mElementBorderColor);
                    if ((arrow == ScrollBarArrow.Up) || (arrow == ScrollBarArrow.Down))
                    {
                        rect.Inflate(-4, -8);
                    }
                    else
                    {
                        rect.Inflate(-8, -4);
                    }

                    using (Pen arrowPen = new Pen(mArrowColor, 2))
                    {
                        GraphicsPath arrowPath = GetArrowPath(arrow, rect);
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.DrawPath(arrowPen, arrowPath);
                    }
                    break;

                case ScrollBarState.Disabled:
                    // Computed on each call from the normal colours rather than kept as fields.
                    Color disabledArrowBackColor = ColorHelper.Dim(ColorHelper.ToGrey(mArrowButtonPressedBackColor));
                    Color disabledArrowBorderColor = ColorHelper.Dim(ColorHelper.ToGrey(mElementBorderColor));
                    DrawRectangle(grfx, rect, disabledArrowBackColor, disabledArrowBorderColor);
                    if ((arrow == ScrollBarArrow.Up) || (arrow == ScrollBarArrow.Down))
                    {
                        rect.Inflate(-4, -8);
                    }
                    else
                    {
                        rect.Inflate(-8, -4);
                    }

                    Color disabledArrowColor = ColorHelper.Dim(ColorHelper.ToGrey(mArrowColor));
                    using (Pen arrowPen = new Pen(disabledArrowColor, 2))
                    {
                        GraphicsPath arrowPath = GetArrowPath(arrow, rect);
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.DrawPath(arrowPen, arrowPath);
                    }
                    break;

                default:
                    // Reached only for a state outside the four handled values.
                    throw new NotSupportedException("Unhandled ScrollBarElementState");
            }
        }

        public void DrawVerticalThumbSlider(Graphics grfx, Rectangle rect, ScrollBarState state)
        {
            rect.Inflate(-1, -1);
            switch (state)
            {
                case ScrollBarState.Normal:
                case ScrollBarState.Hot:
                    DrawRectangle(grfx, rect, mSliderColor, mElementBorderColor);
                    // Insets the gripper 2 pixels from the sides and 4 from the ends of the
                    // vertical thumb, so an 18x40 thumb body gives a 14x32 gripper.
                    rect.Inflate(-2,-4);
                    DrawGripper(grfx, rect, mGripperColor, mSliderColor);
                    break;

                case ScrollBarState.Pressed:
                    DrawRectangle(grfx, rect, mSliderPressedColor, mElementBorderColor);
                    rect.Inflate(-2, -4);
                    // The hatch background is the pressed thumb colour, so the gripper blends into
                    // the pressed thumb around its lines.
                    DrawGripper(grfx, rect, mGripperPressedColor, mSliderPressedColor);
                    break;

                case ScrollBarState.Disabled:
                    Color disabledSliderColor = ColorHelper.Dim(ColorHelper.ToGrey(mSliderColor));
                    Color disabledSliderBorderColor = ColorHelper.Dim(ColorHelper.ToGrey(mElementBorderColor));
                    DrawRectangle(grfx, rect, disabledSliderColor, disabledSliderBorderColor);
                    rect.Inflate(-2, -4);
                    Color disabledGripperColor = ColorHelper.Dim(ColorHelper.ToGrey(mGripperColor));
                    // The disabled gripper uses the disabled thumb colour as its background,
                    // matching the normal case.
                    DrawGripper(grfx, rect, disabledGripperColor, disabledSliderColor);
                    break;

                default:
                    throw new NotSupportedException("Unhandled ScrollBarElementState");
            }
        }

        /// <summary>
        /// Paging areas get no drawing of their own except while pressed; otherwise the background
        /// from DrawBackground stays visible.
        /// </summary>
        public void DrawTrackingArea(Graphics grfx, Rectangle rect, ScrollBarTrackingArea area, ScrollBarState state)
        {
            rect.Inflate(-1, -1);
            switch (area)
            {
                case ScrollBarTrackingArea.UpperVertical:
                case ScrollBarTrackingArea.LowerVertical:
                    switch (state)
                    {
                        case ScrollBarState.Normal:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Hot:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Disabled:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Pressed:
                            using (SolidBrush brush = new SolidBrush(mPagingAreaPressedColor))
                            {
                                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                                grfx.FillRectangle(brush, rect);
                            }
                            break;
                        default:
                            throw new NotSupportedException("Unhandled ScrollBarState");
                    }
                    break;

                // Horizontal areas follow exactly the same rules as vertical ones.
                case ScrollBarTrackingArea.LeftHorizontal:
                case ScrollBarTrackingArea.RightHorizontal:
                    switch (state)
                    {
                        case ScrollBarState.Normal:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Hot:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Disabled:
                            // Standard draws nothing.
                            break;

                        case ScrollBarState.Pressed:
                            using (SolidBrush brush = new SolidBrush(mPagingAreaPressedColor))
                            {
                                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                                grfx.FillRectangle(brush, rect);
                            }
                            break;
                        default:
                            throw new NotSupportedException("Unhandled ScrollBarState");
                    }
                    break;

                default:
                    throw new NotSupportedException("Unhandled ScrollBarTrackingArea");
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Fills and then outlines the same rounded shape; both calls use RoundedRectangle.Create
        /// with the value 3.
        /// </summary>
        private void DrawRectangle(Graphics grfx, Rectangle rect, Color backColor, Color borderColor)
        {
            // Background
            using (Brush backgroundBrush = new SolidBrush(backColor))
            {
                GraphicsPath backgroundPath = RoundedRectangle.Create(rect, 3);
                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                grfx.FillPath(backgroundBrush, backgroundPath);
            }

            // Border
            using (Pen borderPen = new Pen(borderColor, 1))
            {
                // A 1-pixel pen outline extends one pixel right of and below its path. Shrinking
                // width and height by 1 keeps the border on the fill's last row and column: for x
                // = 1 and width 18, the fill ends at x = 18 and so does the outline.
                rect.Width -= 1;
                rect.Height -= 1;
                GraphicsPath borderPath = RoundedRectangle.Create(rect, 3);
                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                grfx.DrawPath(borderPen, borderPath);
            }
        }

        /// <summary>
        /// Builds an open two-segment path from one base corner through the tip to the other, with
        /// the tip at the middle of the side the arrow points toward. For Up and rect (5, 9, 10, 2)
        /// the path runs (5, 11) to (10, 9) to (15, 11).
        /// </summary>
        private GraphicsPath GetArrowPath(ScrollBarArrow arrow, Rectangle rect)
        {
            GraphicsPath arrowPath = new GraphicsPath();
            PointF start;
            PointF middle;
            PointF end;
            switch (arrow)
            {
                case ScrollBarArrow.Up:
                    start = new PointF(rect.X, rect.Y + rect.Height);
                    middle = new PointF(rect.X + rect.Width / 2f, rect.Y);
                    end = new PointF(rect.X + rect.Width, rect.Y + rect.Height);
                    break;

                case ScrollBarArrow.Down:
                    start = new PointF(rect.X, rect.Y);
                    middle = new PointF(rect.X + rect.Width / 2f, rect.Y + rect.Height);
                    end = new PointF(rect.X + rect.Width, rect.Y);
                    break;

                case ScrollBarArrow.Left:
                    start = new PointF(rect.X + rect.Width, rect.Y);
                    middle = new PointF(rect.X, rect.Y + rect.Height / 2f);
                    end = new PointF(rect.X + rect.Width, rect.Y + rect.Height);
                    break;

                case ScrollBarArrow.Right:
                    start = new PointF(rect.X, rect.Y);
                    middle = new PointF(rect.X + rect.Width, rect.Y + rect.Height / 2f);
                    end = new PointF(rect.X, rect.Y + rect.Height);
                    break;

                default:
                    throw new NotSupportedException("Unhandled ScrollBarArrow value.");
            }

            arrowPath.AddLine(start, middle);
            arrowPath.AddLine(middle, end);
            return arrowPath;
        }

        /// <summary>
        /// The LightHorizontal hatch draws thin horizontal lines in foreColor over backColor;
        /// antialiasing is switched off for this fill.
        /// </summary>
        private void DrawGripper(Graphics grfx, Rectangle rect, Color foreColor, Color backColor)
        {
            using (Brush gripperBrush = new HatchBrush(HatchStyle.LightHorizontal, foreColor, backColor))
            {
                GraphicsPath gripperPath = RoundedRectangle.Create(rect, 3);

                // SmoothingMode.None stays set on grfx after this method returns.
                grfx.SmoothingMode = SmoothingMode.None;
                grfx.FillPath(gripperBrush, gripperPath);
            }
        }

        #endregion
    }
}
