#region Using directives

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BRIVONOR.Lib.Gui
{
   /// <summary>
   /// ECard dialog column.
   /// </summary>
   public class DialogColumn : DialogContainer
   {
      #region Private fields

      /// Horizontal alignment of children.
      private ColumnAlignment mChildAlignment;
      /// Minimum width.
      private int mMinWidth;

      #endregion

      #region Constructors

      /// <summary>
      /// Default Constructor.
      /// </summary>
      public DialogColumn() : 
         this(0, 0)
      {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="minWidth">Preferred minimal width.</param>
      /// <param name="varWidth">Variability.</param>
      public DialogColumn(int minWidth, float varWidth)
      {
         this.mMinWidth = minWidth;
         this.VariableWidth = varWidth;
         this.mChildAlignment = ColumnAlignment.Fill;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets horizontal alignment of children.
      /// </summary>
      public ColumnAlignment ChildAlignment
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
      /// Gets or sets minimum width. When trying to layout smaller size, the larger of
      /// this value and the actual auto size will be used.
      /// </summary>
      public override int MinWidth
      {
         get
         {
            // With a size link, the minimum width is shared through the link instead of the local
            // field.
            if (this.SizeLink != null)
            {
               // Link will be used
               return SizeLink.MinSize;
            }
            else
            {
               // Native use
               return mMinWidth; 
            }
         }
			set
         {
            if (this.SizeLink != null)
            {
               // With a link, layout is invalidated on every assignment, even when the value is
               // unchanged.
               this.SizeLink.MinSize = value;
               this.InvalidateLayout();
            }
            else if (mMinWidth != value)
            {
               mMinWidth = value;

               this.InvalidateLayout();
            }
         }
      }

      /// <summary>
      /// Gets or sets minimum height. Must be set 0 only. Therefore defines that
      /// for this implementation the minimum height will always be calculated as sum
      /// sum minimum heights of all contained blocks.
      /// </summary>
      public override int MinHeight
      {
         get
         { 
            return 0; 
         }
			set
         {
            // Only 0 is accepted. The height is always the sum of the children's heights.
            if (value != 0)
            {
               throw new NotSupportedException("Minimum height of dialog column cannot be set.");
            }
         }

      }

      #endregion
      
      #region Methods

      /// <summary>
      /// Determines actual minimum width. Consider widths of all children, AutoSize and MinWidth. 
      /// This method does not account borders! If calculated for root instance the border
      /// needs to be added manually.
      /// </summary>
      public override int GetActualMinWidth()
      {
         if (CachedMinWidth != -1)
         {
            return CachedMinWidth;
         }

         int r = 0;
         if (this.SizeLink != null)
         {
            // Determine by link.
            r = this.SizeLink.GetActualMinSize();
            // Padding is added only when the link itself auto-sizes.
            if (this.SizeLink.AutoSize)
            {
               // Include padding
               r += this.Scale(Padding.Horizontal);
            }
         }
         else if (AutoSize)
         {
            // Get maximum width of children
            foreach (IDialogBlock block in this)
            {
               // The widest child sets the width, then padding is added, then the scaled MinWidth
               // acts as a floor.
               r = Math.Max(r, block.GetActualMinWidth());
            }

            // Padding
            r += this.Scale(Padding.Horizontal);

            // Enforced minimum width.
            r = Math.Max(r, this.Scale(mMinWidth));
         }
         else
         {
            // Set minimum to defined value
            r = this.Scale(mMinWidth);
         }

         CachedMinWidth = r;

         return r;
      }

      /// <summary>
      /// Determines actual minimum height. Consider heights of all children. This method 
      /// does not account borders! If calculated for root instance the border
      /// needs to be added manually.
      /// </summary>
      public override int GetActualMinHeight()
      {
         if (CachedMinHeight != -1)
         {
            return CachedMinHeight;
         }

         // Initial size given by vertical padding
         int h = this.Scale(Padding.Vertical);

         // Sum up children heights including paddings
         foreach (IDialogBlock block in this)
         {
            // The column height is the vertical padding plus all children's minimum heights.
            h += block.GetActualMinHeight();
         }

         CachedMinHeight = h;

         return h;
      }
   
      /// <summary>
      /// Gets called when the layouting host control invokes layouting. Calculates layout for all 
      /// contained blocks.
      /// </summary>
      /// <param name="bounds">Rectangle that is desired not to be trespassed. The height might be exceeded.</param>
      public override void OnLayouting(Rectangle bounds)
      {
         base.OnLayouting(bounds);

         // Get border and padding
         bounds.X += this.Scale(this.Padding.Left);
         bounds.Y += this.Scale(this.Padding.Top);
         bounds.Width -= this.Scale(this.Padding.Horizontal);
         // With padding larger than the bounds, the inner area is clamped to zero instead of going
         // negative.
         if (bounds.Width < 0)
         {
            bounds.Width = 0;
         }
         bounds.Height -= this.Scale(this.Padding.Vertical);
         if (bounds.Height < 0)
         {
            bounds.Height = 0;
         }

         // Get minimum heights and sum up variabilities
         int[] minHeight = new int[this.Count];
         int sumHeight = 0;
         float sumVar = 0;
         for (int i = 0; i < this.Count; i++)
         {
            IDialogBlock block = this[i];
            minHeight[i] = block.GetActualMinHeight();
            sumHeight += minHeight[i];
            sumVar += block.VariableHeight; 
         }

         // Stepping rectangle
         Rectangle r = bounds;

         // Layout children. Each one will be positioned directly after the previous. 
         for (int i = 0; i < this.Count; i++)
         {
            IDialogBlock block = this[i];

            // How high is the extra space for this block?
            int extraHeight = 0;
            // The remaining space is recomputed per child, and both sums shrink after each child,
            // so the last variable child absorbs rounding. Example: height 300, minimums 50 and
            // 50, variabilities 1 and 3. The first child gets 200*1/4=50 extra, so 100. The second
            // gets (300-100-50)*3/3=150 extra, so 200.
            if (sumVar > 0)
            {
               // How high is the extra space for all?
               int restExtraHeight = (bounds.Bottom - r.Y) - sumHeight;

               extraHeight = System.Convert.ToInt32(restExtraHeight * block.VariableHeight / sumVar);
               if (extraHeight < 0)
               {
                  extraHeight = 0;
               }
            }

            // Determine height based on above values
            r.Height = Math.Max(minHeight[i] + extraHeight, 0); // Should not be negative
            // Children that do not fit are clipped at the bottom edge, and later ones get height
            // 0.
            r.Height = Math.Min(r.Height, bounds.Bottom - r.Y); // May clip preferred height

            // Determine horizontal extension
            r.X = bounds.X;
            // Fill alignment or any horizontal variability stretches the child to the full inner
            // width. Otherwise the child uses its minimum width, capped by the inner width.
            if (mChildAlignment == ColumnAlignment.Fill || block.VariableWidth > 0)
            {               
               r.Width = bounds.Width;
            }
            else
            {
               r.Width = Math.Min(block.GetActualMinWidth(), bounds.Width);
            }
            if (mChildAlignment == ColumnAlignment.Center)
            {               
               // Integer division, so an odd leftover pixel goes to the right side.
               r.X += (bounds.Width - r.Width) / 2;
            }
            else if (mChildAlignment == ColumnAlignment.Right)
            {
               r.X += bounds.Width - r.Width;
            }

            // Layout block
            block.OnLayouting(r);
            
            // Adapt reference rectangle variables
            r.Y = r.Bottom;
            // The processed child is removed from both sums so the next share is taken only from
            // what remains.
            sumHeight -= minHeight[i];
            sumVar -= block.VariableHeight;
         }
      }
      #endregion
   }
}
