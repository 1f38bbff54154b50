#region Using

using System;
using System.Drawing;
using System.Windows.Forms;

#endregion

namespace BRIVONOR.Lib.Gui
{
   #region Vertical
   
   /// <summary>
   /// A vertical movable splitter.
   /// </summary>
   public class VerticalSplitter : DialogControl
   {
      #region Private fields

      /// Whether the width of the right block shall be kept constant when the splitter moves. 
      /// Otherwise the left side next to the splitter is affected.
      private bool mRightSizeFixed;
      /// Moved block on left side.
      private IDialogBlock mLeftBlock;
      /// Moved block on right side.
      private IDialogBlock mRightBlock;
      /// Reference minimum width of left block.
      private int mLeftMinWidthRef;
      /// Reference minimum width of right block.
      private int mRightMinWidthRef;
      /// Initial width of left block.
      private int mLeftInitialWidthRef;
      /// Initial width of right block.
      private int mRightInitialWidthRef;
      /// <summary>
      /// Screen X coordinate at mouse down. Drag offsets are measured in screen coordinates, so the
      /// splitter moving during relayout does not shift the reference.
      /// </summary>
      private int mScreenRefX;
      
      #endregion

      #region Constructors

      /// <summary>
      /// Default constructor.
      /// </summary>
      public VerticalSplitter() :
         this(4, Color.Empty, false)
      {
      }

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="rightSizeFixed"></param>
      public VerticalSplitter(bool rightSizeFixed) : 
         this(4, Color.Empty, rightSizeFixed)
      {
      }
   
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="width"></param>
      public VerticalSplitter(int width) : 
         this(width, Color.Empty, false)
      { 
      }
   
      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="width"></param>
      /// <param name="color"></param>
      public VerticalSplitter(int width, Color color) :
         this(width, color, false)
      { 
      }

      // Maximal repaint frequency
      private bool mForceContinuousRepaint = true;

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="width"></param>
      /// <param name="color"></param>
      /// <param name="rightSizeFixed"></param>
      public VerticalSplitter(int width, Color color, bool rightSizeFixed)
      {
         // The splitter thickness is its minimum width. A variable height of 1 stretches it over
         // the full height.
         this.MinWidth = width;
         this.VariableHeight = 1.0f;
         if (!color.Equals(Color.Empty))
         {
            this.BackColor = color;
         }
         this.mRightSizeFixed = rightSizeFixed;
         this.ResizeRedraw = true;

         this.BorderWidth = 0;         // Take entire width
         this.AutoSize = false;        // Will be sized by sizing neighbor blocks

         this.Cursor = System.Windows.Forms.Cursors.VSplit;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets that the right side ementary dialog block's size shall stay constant
      /// instead of the left. By default the left one's wiidth is adpated when the splitter
      /// is moves.
      /// </summary>
      public bool RightSizeFixed
      {
         get
         {
            return mRightSizeFixed;
         }
         set
         {
            mRightSizeFixed = value;
         }
      }

      /// <summary>
      /// If true each time a mouse move event is received the entire container gets repainted.
      /// </summary>
      public bool ForceContinuousRepaint
      {
         get
         {
            return mForceContinuousRepaint;
         }
         set
         {
            mForceContinuousRepaint = value;
         }
      }

      #endregion

      #region Event overrides

      /// <summary>
      /// Gets the mouse down event.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         DialogContainer parentContainer = this.ParentBlock as DialogContainer;
         if (parentContainer != null) 
         {  
            this.ScaleFactor = 0.0f;

            // Set reference point
            mScreenRefX = this.PointToScreen(e.Location).X;

            // Left and right block
            mLeftBlock = parentContainer.GetPreviousSibling(this);
            // With RightSizeFixed only the left block is resized and the right one keeps its
            // width.
            mRightBlock = this.RightSizeFixed ? null : parentContainer.GetNextSibling(this);
            
            if (mLeftBlock != null)
            {
               // Minimum width on reference point
               mLeftMinWidthRef = mLeftBlock.GetActualMinWidth();
               // The rendered width at mouse down bounds how far the drag may shrink this block.
               mLeftInitialWidthRef = mLeftBlock.Bounds.Width;

               // If block auto ajusts its size based on size at the moment of mouse down
               if (mLeftBlock.AutoSize)
               {
                  // AutoSize is turned off so that the block's MinWidth alone drives its width
                  // while dragging.
                  mLeftBlock.AutoSize = false;
                  mLeftBlock.MinWidth = System.Convert.ToInt32(mLeftMinWidthRef / this.ScaleFactor);
               }
            }
            
            if (mRightBlock != null)
            { 
               mRightMinWidthRef = mRightBlock.GetActualMinWidth();
               mRightInitialWidthRef = mRightBlock.Bounds.Width;
               
               // If block auto ajusts its size based on size at the moment of mouse down
               if (mRightBlock.AutoSize)
               {
                  mRightBlock.AutoSize = false;
                  mRightBlock.MinWidth = System.Convert.ToInt32(mRightMinWidthRef / this.ScaleFactor);
               }
            }
         }

         base.OnMouseDown(e);
      }
   
      /// <summary>
      /// Gets the mouse move event.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         if (e.Button == MouseButtons.Left)
         {
            // A positive dx means the mouse moved right of the mouse-down point.
            int dx = this.PointToScreen(e.Location).X - mScreenRefX;

            // Check limitations
            if (mLeftBlock != null)
            {
               // dx is clamped to the range from minus the left width to plus the right width.
               // Example: left 100 and right 80 give a range of -100 to 80.
               dx = Math.Max(dx, -mLeftInitialWidthRef);
            }
            if (mRightBlock != null)
            {
               dx = Math.Min(dx, mRightInitialWidthRef);
            }
               
            // Set new minimum width
            if (mLeftBlock != null)
            {
               // The left minimum grows by dx while the right one shrinks by the same amount, so
               // their sum stays constant.
               mLeftBlock.MinWidth = System.Convert.ToInt32((mLeftMinWidthRef + dx) / this.ScaleFactor);
            }
            if (mRightBlock != null)
            {
               mRightBlock.MinWidth = System.Convert.ToInt32((mRightMinWidthRef - dx) / this.ScaleFactor);
            }
         
            // Layout
            this.InvalidateLayout();

            if (this.ForceContinuousRepaint)
            {
               this.ParentControl.Refresh();
            }
         }

         base.OnMouseMove(e);
      }
      
      #endregion
   }
   #endregion

   #region Horizontal
   
   /// <summary>
   /// A horizontal movable splitter.
   /// </summary>
   public class HorizontalSplitter : DialogControl
   {
      #region Private fields

      /// Whether the height of the bottom block shall be kept constant when the splitter moves. 
      /// Otherwise the top side next to the splitter is affected.
      private bool mBottomSizeFixed;
      /// Moved block on top side.
      private IDialogBlock mTopBlock;
      /// Moved block on bottom side.
      private IDialogBlock mBottomBlock;
      /// Reference minimum height of top block.
      private int mTopMinHeightRef;
      /// Reference minimum height of bottom block.
      private int mBottomMinHeightRef;
      /// Initial height of top block.
      private int mTopInitialHeightRef;
      /// Initial height of bottom block.
      private int mBottomInitialHeightRef;
      /// <summary>
      /// Screen Y coordinate at mouse down, kept in screen coordinates for the same reason as the
      /// vertical splitter.
      /// </summary>
      private int mScreenRefY;

      #endregion

      #region Constructors

      /// <summary>
      /// Default constructor
      /// </summary>
      public HorizontalSplitter() :
         this(4, Color.Empty, false)
      {
      }

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="bottomSizeFixed"></param>
      public HorizontalSplitter(bool bottomSizeFixed) : 
         this(4, Color.Empty, bottomSizeFixed)
      {
      }
   
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="height"></param>
      public HorizontalSplitter(int height) : 
         this(height, Color.Empty, false)
      { 
      }
   
      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="height"></param>
      /// <param name="color"></param>
      public HorizontalSplitter(int height, Color color) :
         this(height, color, false)
      { 
      }

      // Maximal repaint frequency
      private bool mForceContinuousRepaint = true;

      /// <summary>
      /// Constructor
      /// </summary>
      /// <param name="height"></param>
      /// <param name="color"></param>
      /// <param name="bottomSizeFixed"></param>
      public HorizontalSplitter(int height, Color color, bool bottomSizeFixed)
      {
         // The splitter thickness is its minimum height. A variable width of 1 stretches it over
         // the full width.
         this.MinHeight = height;
         this.VariableWidth = 1.0f;
         if (!color.Equals(Color.Empty))
         {
            this.BackColor = color;
         }
         this.mBottomSizeFixed = bottomSizeFixed;
         this.ResizeRedraw = true;

         this.BorderWidth = 0;         // Take entire height
         this.AutoSize = false;        // Will be sized by sizing neighbor blocks

         this.Cursor = System.Windows.Forms.Cursors.HSplit;
      }

      #endregion

      #region Properties

      /// <summary>
      /// Gets or sets that the bottom side ementary dialog block's size shall stay constant
      /// instead of the top. By default the top's height is adpated when the splitter
      /// is moves.
      /// </summary>
      public bool BottomSizeFixed
      {
         get
         {
            return mBottomSizeFixed;
         }
         set
         {
            mBottomSizeFixed = value;
         }
      }
      
      /// <summary>
      /// If true each time a mouse move event is received the entire container gets repainted.
      /// </summary>
      public bool ForceContinuousRepaint
      {
         get
         {
            return mForceContinuousRepaint;
         }
         set
         {
            mForceContinuousRepaint = value;
         }
      }

      #endregion

      #region Event overrides

      /// <summary>
      /// Gets the mouse down event.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         DialogContainer parentContainer = this.ParentBlock as DialogContainer;
         if (parentContainer != null) 
         {
            this.ScaleFactor = 0.0f;

            // Set reference point
            mScreenRefY = this.PointToScreen(e.Location).Y;

            // Top and bottom block
            mTopBlock = parentContainer.GetPreviousSibling(this);
            // With BottomSizeFixed only the top block is resized.
            mBottomBlock = this.BottomSizeFixed ? null : parentContainer.GetNextSibling(this);
            
            if (mTopBlock != null)
            {
               // Minimum height on reference point
               mTopMinHeightRef = mTopBlock.GetActualMinHeight();
               mTopInitialHeightRef = mTopBlock.Bounds.Height;

               // If block auto ajusts its size based on size at the moment of mouse down
               if (mTopBlock.AutoSize)
               {
                  // AutoSize is turned off so that MinHeight alone drives the block's height while
                  // dragging.
                  mTopBlock.AutoSize = false;
                  mTopBlock.MinHeight = System.Convert.ToInt32(mTopMinHeightRef / this.ScaleFactor);
               }
            }
            
            if (mBottomBlock != null)
            { 
               mBottomMinHeightRef = mBottomBlock.GetActualMinHeight();
               mBottomInitialHeightRef = mBottomBlock.Bounds.Height;

               // If block auto ajusts its size based on size at the moment of mouse down
               if (mBottomBlock.AutoSize)
               {
                  mBottomBlock.AutoSize = false;
                  mBottomBlock.MinHeight = System.Convert.ToInt32(mBottomMinHeightRef / this.ScaleFactor);
               }
            }
         }

         base.OnMouseDown(e);
      }
   
      /// <summary>
      /// Gets the mouse move event.
      /// </summary>
      /// <param name="e"></param>
      protected override void OnMouseMove(MouseEventArgs e)
      {
         if (e.Button == MouseButtons.Left)
         {
            int dy = this.PointToScreen(e.Location).Y - mScreenRefY;
            
            // Check limitations
            if (mTopBlock != null)
            {
               // dy is clamped between minus the top height and plus the bottom height, measured
               // at mouse down.
               dy = Math.Max(dy, -mTopInitialHeightRef);
            }
            if (mBottomBlock != null)
            {
               dy = Math.Min(dy, mBottomInitialHeightRef);
            }
               
            // Set new minimum height
            if (mTopBlock != null)
            {
               // The top block grows by dy while the bottom block shrinks by the same amount.
               mTopBlock.MinHeight = System.Convert.ToInt32((mTopMinHeightRef + dy) / this.ScaleFactor);
            }
            if (mBottomBlock != null)
            {
               mBottomBlock.MinHeight = System.Convert.ToInt32((mBottomMinHeightRef - dy) / this.ScaleFactor);
            }
         
            // Layout
            this.InvalidateLayout();

            if (this.ForceContinuousRepaint)
            {
               this.ParentControl.Refresh();
            }
         }

         base.OnMouseMove(e);
      }
      
      #endregion
   }
   #endregion
}
