/*
 * Implements IScrollBarRenderer with the WinForms ScrollBarRenderer, which draws scroll-bar parts
 * using the current visual style. Each method turns the project's arrow or track identifier plus a
 * ScrollBarState into the matching ScrollBarRenderer call. A caller such as VScrollBar therefore
 * only keeps one generic state per part. Sizes are fixed at 20x20 arrows and a 10-pixel minimum
 * thumb, and no background is painted.
 */
using System;
using System.Windows.Forms.VisualStyles;
using System.Windows.Forms;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
    public class WindowsXpScrollBarRenderer : IScrollBarRenderer
    {

        public Size ArrowSize
        {
            // Fixed at 20x20 whatever the system metrics; VScrollBar uses the height for its arrow
            // rectangles and the width for its minimum width.
            get { return new Size(20, 20); }
        }

        public int ThumbSliderMinSize
        {
            // Lower bound in pixels for the thumb length; VScrollBar uses it when sizing the thumb
            // and when setting its minimum height.
            get { return 10; }
        }

        /// <summary>
        /// Empty, so this renderer draws nothing behind the arrows, tracks and thumb.
        /// </summary>
        public void DrawBackground(Graphics grfx, Rectangle rect)
        {
        }

        /// <summary>
        /// The arrow direction and state together select one of sixteen ScrollBarArrowButtonState
        /// values; for example, Up with Hot gives UpHot. A state other than the four handled ones
        /// throws NotSupportedException. An arrow value other than Up, Down, Left or Right matches
        /// no case and draws nothing.
        /// </summary>
        public void DrawArrow(Graphics grfx, Rectangle rect, ScrollBarArrow arrow, ScrollBarState state)
        {
            switch (arrow)
            {
                case ScrollBarArrow.Up:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.UpNormal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.UpHot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.UpPressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.UpDisabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarElementState");
                    }
                    break;
                case ScrollBarArrow.Down:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.DownNormal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.DownHot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.DownPressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.DownDisabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarElementState");
                    }
                    break;
                case ScrollBarArrow.Left:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.LeftNormal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.LeftHot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.LeftPressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.LeftDisabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarElementState");
                    }
                    break;
                case ScrollBarArrow.Right:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.RightNormal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.RightHot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.RightPressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawArrowButton(grfx, rect, ScrollBarArrowButtonState.RightDisabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarElementState");
                    }
                    break;
            }

        }

        public void DrawVerticalThumbSlider(Graphics grfx, Rectangle rect, ScrollBarState state)
        {
            // The state is passed on unchanged; the switch lets only the four named states through
            // and throws NotSupportedException for any other value, such as an out-of-range cast.
            switch (state)
            {
                case ScrollBarState.Normal: ScrollBarRenderer.DrawVerticalThumb(grfx, rect, ScrollBarState.Normal); break;
                case ScrollBarState.Hot: ScrollBarRenderer.DrawVerticalThumb(grfx, rect, ScrollBarState.Hot); break;
                case ScrollBarState.Pressed: ScrollBarRenderer.DrawVerticalThumb(grfx, rect, ScrollBarState.Pressed); break;
                case ScrollBarState.Disabled: ScrollBarRenderer.DrawVerticalThumb(grfx, rect, ScrollBarState.Disabled); break;
                default: throw new NotSupportedException("Unhandled ScrollBarElementState");

            }
        }

        public void DrawTrackingArea(Graphics grfx, Rectangle rect, ScrollBarTrackingArea area, ScrollBarState state)
        {
            // Each of the four areas maps to its own ScrollBarRenderer track method, with the
            // state passed on unchanged. Unlike DrawArrow, an unknown area throws
            // NotSupportedException instead of drawing nothing. Example: VScrollBar passes
            // UpperVertical for its page-up rectangle, which is drawn with DrawUpperVerticalTrack.
            switch (area)
            {
                case ScrollBarTrackingArea.UpperVertical:
                    // Within each area the same state check as in DrawVerticalThumbSlider applies:
                    // Normal, Hot, Pressed and Disabled are drawn, and anything else throws.
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawUpperVerticalTrack(grfx, rect, ScrollBarState.Normal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawUpperVerticalTrack(grfx, rect, ScrollBarState.Hot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawUpperVerticalTrack(grfx, rect, ScrollBarState.Pressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawUpperVerticalTrack(grfx, rect, ScrollBarState.Disabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarState");

                    }
                    break;
                case ScrollBarTrackingArea.LowerVertical:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawLowerVerticalTrack(grfx, rect, ScrollBarState.Normal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawLowerVerticalTrack(grfx, rect, ScrollBarState.Hot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawLowerVerticalTrack(grfx, rect, ScrollBarState.Pressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawLowerVerticalTrack(grfx, rect, ScrollBarState.Disabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarState");

                    }
                    break;
                case ScrollBarTrackingArea.LeftHorizontal:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawLeftHorizontalTrack(grfx, rect, ScrollBarState.Normal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawLeftHorizontalTrack(grfx, rect, ScrollBarState.Hot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawLeftHorizontalTrack(grfx, rect, ScrollBarState.Pressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawLeftHorizontalTrack(grfx, rect, ScrollBarState.Disabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarState");

                    }
                    break;
                case ScrollBarTrackingArea.RightHorizontal:
                    switch (state)
                    {
                        case ScrollBarState.Normal: ScrollBarRenderer.DrawRightHorizontalTrack(grfx, rect, ScrollBarState.Normal); break;
                        case ScrollBarState.Hot: ScrollBarRenderer.DrawRightHorizontalTrack(grfx, rect, ScrollBarState.Hot); break;
                        case ScrollBarState.Pressed: ScrollBarRenderer.DrawRightHorizontalTrack(grfx, rect, ScrollBarState.Pressed); break;
                        case ScrollBarState.Disabled: ScrollBarRenderer.DrawRightHorizontalTrack(grfx, rect, ScrollBarState.Disabled); break;
                        default: throw new NotSupportedException("Unhandled ScrollBarState");

                    }
                    break;
                default:
                    throw new NotSupportedException("Unhandled ScrollBarTrackingArea");

            }
        }
    }
}
