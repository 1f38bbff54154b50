/*
 * Contract for nested dialog layout blocks: each block holds child blocks through AddBlock and
 * RemoveBlock, links to a parent block, and is placed in a rectangle passed to OnLayouting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
    public interface IDialogBlock
    {
        bool AutoSize { get; set; }
        int MinWidth { get; set; }
        int MinHeight { get; set; }

        /// <summary>
        /// Actual minimums are methods, apart from the settable MinWidth and MinHeight properties.
        /// </summary>
        int GetActualMinWidth();
        int GetActualMinHeight();

        float VariableWidth { get; set; }
        float VariableHeight { get; set; }

        void AddBlock(IDialogBlock block);
        void RemoveBlock(IDialogBlock block);

        IDialogBlock ParentBlock { get; set; }
        DialogControl ParentControl { get; }
        Form ParentForm { get; }

        void OnParentControlChanged(DialogControl parentControl);
        void OnScaleChanged();

        Rectangle Bounds { get; }
        void InvalidateLayout();

        event EventHandler<LayoutingEventArgs> Layouting;
        void OnLayouting(Rectangle bounds);
        void OnDebugPaint(Graphics graphics);
    }
}
