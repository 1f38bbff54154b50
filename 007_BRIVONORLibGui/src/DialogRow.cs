/*
 * Lays out child dialog blocks side by side in one horizontal row. Minimum width and height are
 * computed from the children and padding, then kept in CachedMinWidth and CachedMinHeight and
 * reused while those are not -1. OnLayouting removes the scaled padding from the given bounds and
 * gives each child its minimum width plus a share of the spare width, in proportion to its
 * VariableWidth. It then places the child vertically according to ChildAlignment. When a SizeLink
 * is set, the row's minimum height is read from and written to it instead of the stored value.
 */
using System;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
    public class DialogRow : DialogContainer
    {
        //
        // Member fields
        //
        RowAlignment mChildAlignment;
        int mMinHeight;

        //
        // Constructors
        //
        public DialogRow() : this(0, 0.0f)
        {
        }

        public DialogRow(int minHeight, float varHeight)
        {
            mMinHeight = minHeight;
            this.VariableHeight = varHeight;
            mChildAlignment = RowAlignment.Fill;
        }

        //
        // Properties
        //

        public RowAlignment ChildAlignment
        {
            get
            {
                return mChildAlignment;
            }
            set
            {
                if (mChildAlignment != value)
                {
                    mChildAlignment = value;
                    this.InvalidateLayout();
                }
            }
        }

        /// <summary>
        /// A row's own minimum width is fixed at zero, because its real minimum comes from its
        /// children in GetActualMinWidth; setting any other value throws.
        /// </summary>
        public override int MinWidth
        {
            get
            {
                return 0;
            }
            set
            {
                if (value != 0)
                    throw new NotSupportedException("Minimum width of dialog row cannot be set.");
            }
        }

        /// <summary>
        /// With a SizeLink present, the stored mMinHeight is bypassed in both directions, and the
        /// setter invalidates layout even when the value is unchanged.
        /// </summary>
        public override int MinHeight
        {
            get
            {
                if (this.SizeLink != null)
                    return this.SizeLink.MinSize;
                else
                    return mMinHeight;
            }
            set
            {
                if (this.SizeLink != null)
                {
                    this.SizeLink.MinSize = value;
                    this.InvalidateLayout();
                }
                else
                {
                    if (mMinHeight != value)
                    {
                        mMinHeight = value;
                        this.InvalidateLayout();
                    }
                }
            }
        }

        //
        // Layout
        //
        public override int GetActualMinWidth()
        {
            // -1 marks the cache as empty; any other value is returned without visiting the
            // children.
            if (this.CachedMinWidth != -1)
                return this.CachedMinWidth;

            // The children sit side by side, so their minimum widths add up on top of the scaled
            // horizontal padding; at scale 1, padding 4 with children of 30 and 50 gives 84.
            int minWidth = this.Scale(this.Padding.Horizontal);
            foreach (IDialogBlock block in this)
            {
                minWidth += block.GetActualMinWidth();
            }
            this.CachedMinWidth = minWidth;
            return minWidth;
        }

        public override int GetActualMinHeight()
        {
            if (this.CachedMinHeight != -1)
                return this.CachedMinHeight;

            // There are three cases. A SizeLink supplies the height and adds padding only if the
            // link is AutoSize. An auto-sized row takes its tallest child plus padding, but never
            // less than the scaled stored minimum. Otherwise the scaled stored minimum is used
            // alone, ignoring children and padding.
            int minHeight = 0;
            
            if (this.SizeLink != null)
            {
                minHeight = this.SizeLink.GetActualMinSize();
                if (this.SizeLink.AutoSize)
                    minHeight += this.Scale(this.Padding.Vertical);
            }
            else if (this.AutoSize)
            {
                foreach (IDialogBlock block in this)
                {
                    minHeight = Math.Max(minHeight, block.GetActualMinHeight());
                }
                minHeight += this.Scale(this.Padding.Vertical);

                // Minimum height fro row layout is overwritten by actual minimum height
                // of container if container's size is automatic. We want always to
                // have at least the base size.
                minHeight = Math.Max(minHeight, this.Scale(mMinHeight));
            }
            else
                minHeight = this.Scale(mMinHeight);

            this.CachedMinHeight = minHeight;
            return minHeight;
        }

        public override void OnLayouting(Rectangle bounds)
        {
            base.OnLayouting(bounds);
            // The bounds shrink by the scaled padding, and width and height are clamped at zero so
            // an area that is too small never hands negative sizes to the children.
            bounds.X += this.Scale(this.Padding.Left);
            bounds.Y += this.Scale(this.Padding.Top);
            bounds.Width -= this.Scale(this.Padding.Horizontal);
            if (bounds.Width < 0)
                bounds.Width = 0;
            bounds.Height -= this.Scale(this.Padding.Vertical);
            if (bounds.Height < 0)
                bounds.Height = 0;

            // The first pass gathers every child's minimum width and the sum of all VariableWidth
            // weights, which the second pass needs to share out the spare width.
            int[] minWidth = new int[this.Count];
            int totalMinWidth = 0;
            float totalVarWidth = 0.0f;
            for (int i = 0; i < this.Count; i++)
            {
                IDialogBlock block = this[i];
                minWidth[i] = block.GetActualMinWidth();
                totalMinWidth += minWidth[i];
                totalVarWidth += block.VariableWidth;
            }

            Rectangle dest = bounds;
            for (int i = 0; i < this.Count; i++)
            {
                IDialogBlock block = this[i];
                int var = 0;
                if (totalVarWidth > 0.0f)
                {
                    // Spare width is recomputed from the current X and shared among the weights
                    // still remaining, which absorbs rounding. For example, with bounds 0..200,
                    // minimums 40 and 60 and weights 1 and 1, the first child gets 40 + 100*1/2 =
                    // 90. The rest is then 200-90-60 = 50, so the second child gets 60+50 = 110
                    // and ends exactly at 200.
                    int restWidth = bounds.Right - dest.X - totalMinWidth;
                    var = Convert.ToInt32(restWidth * block.VariableWidth / totalVarWidth);
                    // When the bounds are narrower than the summed minimums, the spare width is
                    // negative and no child gets extra width.
                    if (var < 0)
                        var = 0;
                }
                dest.Width = Math.Max(minWidth[i] + var, 0);
                // A child never extends past the row's right edge, so later children can end up
                // below their minimum, or at zero width, when space runs out.
                dest.Width = Math.Min(dest.Width, bounds.Right - dest.X);
                dest.Y = bounds.Y;
                // Fill, or a child that stretches vertically, takes the full height. Otherwise the
                // child gets its minimum height capped at the row height and is offset for Center
                // or Bottom; any other alignment leaves it at the top.
                if (this.mChildAlignment == RowAlignment.Fill || block.VariableHeight > 0.0f)
                    dest.Height = bounds.Height;
                else
                    dest.Height = Math.Min(block.GetActualMinHeight(), bounds.Height);
                if (this.mChildAlignment == RowAlignment.Center)
                    dest.Y += (bounds.Height - dest.Height) / 2;
                else if (this.mChildAlignment == RowAlignment.Bottom)
                    dest.Y += bounds.Height - dest.Height;
                block.OnLayouting(dest);
                dest.X = dest.Right;
                // This child is removed from the remaining totals so the next iteration shares
                // only what is left among the later children.
                totalMinWidth -= minWidth[i];
                totalVarWidth -= block.VariableWidth;
            }
        }
    }
}
