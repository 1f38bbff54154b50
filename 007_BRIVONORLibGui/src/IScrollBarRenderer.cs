/*
 * Scroll bar drawing contract: each call gets a Graphics and a target rectangle, plus arrow, area
 * or ScrollBarState values from Windows Forms visual styles.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BRIVONOR.Lib.Gui
{
    public interface IScrollBarRenderer
    {
        int ThumbSliderMinSize { get; }
        Size ArrowSize { get; }

        void DrawBackground(Graphics grfx, Rectangle rect);
        void DrawArrow(Graphics grfx, Rectangle rect, ScrollBarArrow arrow, ScrollBarState state);
        /// <summary>
        /// Only a vertical thumb slider is declared.
        /// </summary>
        void DrawVerticalThumbSlider(Graphics grfx, Rectangle rect, ScrollBarState state);
        void DrawTrackingArea(Graphics grfx, Rectangle rect, ScrollBarTrackingArea area, ScrollBarState state);
    }
}
