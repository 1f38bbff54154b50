/*
 * Lays out dialog blocks by computing minimum sizes, sharing them across linked rows or columns,
 * and handing out bounds from a root container control down to its child blocks. Blocks report
 * minimum sizes that are cached until InvalidateLayout clears them, and each invalidation climbs
 * the ParentBlock chain to the root. The root DialogContainerControl turns an invalidation into
 * one posted window message, so that many changes lead to a single OnLayouting pass. That pass may
 * resize the control, its parent, or the parent form's minimum size, then passes the padded client
 * area to the one child block. A SizeLink gives every linked container the largest minimum width
 * or height among all their blocks.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// Groups containers of one concrete type so they share one minimum size: the width for
  /// DialogColumn containers, the height for any other type. The result is cached in
  /// mCachedMinSize, where -1 means not yet computed.
  /// </summary>
  public class SizeLink : IEnumerable<DialogContainer>
  {
    bool mAutoSize = true;
    /// <summary>
    /// -1 marks the cache as empty; any computed size is zero or more, since it starts at 0 and
    /// only grows through Math.Max.
    /// </summary>
    int mCachedMinSize = -1;

    int mMinSize;
    List<DialogContainer> mLinkedContainers = new List<DialogContainer>();
    Type mContainerType;

    public bool AutoSize
    {
      get { return mAutoSize; }
      set
      {
        if (mAutoSize != value)
        {
          mAutoSize = value;
          InvalidateLayout();
        }
      }
    }

    public int MinSize
    {
      get { return mMinSize; }
      set
      {
        if (mMinSize != value)
        {
          mMinSize = value;
          InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Returns the cached value while it is valid. Otherwise, with AutoSize off, it scales MinSize
    /// through the first linked container, giving 0 when none are linked. With AutoSize on, it
    /// takes the largest actual minimum over every block in every container: for example, column
    /// blocks of 80, 120 and 95 pixels give 120.
    /// </summary>
    public int GetActualMinSize()
    {
      if (mCachedMinSize != -1) { return mCachedMinSize; }

      int min = 0;
      if (!mAutoSize)          // Constant preferred MinWidth
      {
        // The scale factor is taken from the first container only, so the linked containers are
        // assumed to share one scale.
        if (this.Count > 0) { min = mLinkedContainers[0].Scale(mMinSize); }
      }
      else                     // Automatic auto size
      {
        foreach (var container in mLinkedContainers)
        {
          foreach (IDialogBlock block in container)
          {
            // Only the stored container type decides the axis; any type other than DialogColumn is
            // measured by height.
            if (mContainerType == typeof(DialogColumn))
            {
              min = Math.Max(min, block.GetActualMinWidth());
            }
            else
            {
              min = Math.Max(min, block.GetActualMinHeight());
            }
          }
        }
      }
      mCachedMinSize = min;
      return min;
    }

    public Type ContainerType
    {
      get { return mContainerType; }
    }

    /// <summary>
    /// A container already in this link is ignored. The first container fixes the link's type, and
    /// later ones must have exactly the same runtime type. A container that belongs to another link
    /// is rejected.
    /// </summary>
    public void Add(DialogContainer container)
    {
      if (container == null)
      {
        throw new ArgumentNullException("container");
      }

      if (mLinkedContainers.Contains(container)) { return; }

      // Once every container has been removed, Count is 0 again, so the next Add may set a
      // different type.
      if (this.Count == 0)
      {
        mContainerType = container.GetType();
      }
      else if (container.GetType() != mContainerType)
      {
        throw new InvalidOperationException(
          "Mixing rows and columns in one SizeLink is not allowed.");
      }

      if (container.SizeLink != null)
      {
        throw new InvalidOperationException(
          "Container cannot be added to SizeLink " +
          "because it is already contained in another SizeLink.");
      }

      mLinkedContainers.Add(container);
      // Sets the back reference before invalidating so that the container is already linked when
      // it is told to lay out again.
      container.SizeLink = this;
      InvalidateLayout();
    }

    public void Remove(DialogContainer container)
    {
      if (mLinkedContainers.Remove(container))
      {
        container.SizeLink = null;
        this.InvalidateLayout();
      }
    }

    /// <summary>
    /// Drops containers that are no longer in any form, meaning ParentForm is null. FindAll copies
    /// them into a separate list first, because Remove changes mLinkedContainers and that list
    /// cannot be changed while it is being enumerated.
    /// </summary>
    public void RemoveAllInactiveContainers()
    {
      List<DialogContainer> inactive =
        mLinkedContainers.FindAll((container) => container.ParentForm == null);
      foreach (DialogContainer container in inactive)
      {
        this.Remove(container);
      }
    }

    public int Count
    {
      get { return mLinkedContainers.Count; }
    }

    public IEnumerator<DialogContainer> GetEnumerator()
    {
      return mLinkedContainers.GetEnumerator();
    }

    System.Collections.IEnumerator
      System.Collections.IEnumerable.GetEnumerator()
    {
      return mLinkedContainers.GetEnumerator();
    }

    /// <summary>
    /// Does nothing while the cache is already empty. Because the cache is reset before the loop, a
    /// nested call made while the containers are invalidated returns at once instead of looping.
    /// </summary>
    public void InvalidateLayout()
    {
      if (mCachedMinSize != -1)
      {
        mCachedMinSize = -1;
        foreach (DialogContainer container in mLinkedContainers)
        {
          container.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Gives, for example, "SizeLink[3] of Columns", or "SizeLink[0]" when the link is empty.
    /// </summary>
    public override string ToString()
    {
      string str = String.Format("SizeLink[{0}]", this.Count);
      if (this.Count > 0)
      {
        str += mContainerType == typeof(DialogColumn) ?
          " of Columns" : " of Rows";
      }
      return str;
    }
  }

  /// <summary>
  /// Carries the bounds that a block is given in OnLayouting to the handlers of its Layouting
  /// event.
  /// </summary>
  public class LayoutingEventArgs : EventArgs
  {
    Rectangle mBounds;
    public LayoutingEventArgs(Rectangle bounds)
    {
      mBounds = bounds;
    }

    public Rectangle Bounds { get { return mBounds; } }
  }

  /// <summary>
  /// Base for layout blocks: keeps the parent link, the last bounds assigned, and min-size caches
  /// where -1 means not computed. Minimum sizes are given in dialog units and turned into pixels by
  /// Scale.
  /// </summary>
  public abstract class DialogBlock : IDialogBlock
  {
    int mCachedMinWidth = -1;
    int mCachedMinHeight = -1;

    Rectangle mBounds = new Rectangle();
    IDialogBlock mParentBlock;

    DebugBreakCondition mDebugBreakOnLayouting;

    public abstract bool AutoSize { get; set; }
    public abstract int MinWidth { get; set; }
    public abstract int MinHeight { get; set; }

    public abstract int GetActualMinWidth();
    public abstract int GetActualMinHeight();

    public abstract float VariableWidth { get; set; }
    public abstract float VariableHeight { get; set; }

    protected int CachedMinWidth { get { return mCachedMinWidth; } set { mCachedMinWidth = value; } }

    protected int CachedMinHeight { get { return mCachedMinHeight; } set { mCachedMinHeight = value; } }

    public abstract void OnParentControlChanged(DialogControl parentControl);

    public virtual void AddBlock(IDialogBlock block)
    {
      throw new NotSupportedException("Only dialog containers support" +
        " adding of child blocks.");
    }

    public virtual void RemoveBlock(IDialogBlock block)
    {
      throw new NotSupportedException("Only dialog containers support" +
        " removing of child blocks.");
    }

    /// <summary>
    /// Detaches from the old parent and attaches to the new one through RemoveBlock and AddBlock,
    /// which in turn set this property again. The check after AddBlock notices that the nested call
    /// has already stored the parent, sent OnParentControlChanged and invalidated, so the outer
    /// call returns and these steps are not done twice.
    /// </summary>
    public IDialogBlock ParentBlock
    {
      get { return mParentBlock; }
      set
      {
        if (mParentBlock != value)
        {
          if (mParentBlock != null)
          {
            mParentBlock.RemoveBlock(this);
          }

          if (value != null)
          {
            value.AddBlock(this);
          }

          if (mParentBlock == value) return;

          mParentBlock = value;
          this.OnParentControlChanged(ParentControl);

          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Walks up through the parent blocks to the nearest one that is a DialogControl, and returns
    /// null if the chain ends first.
    /// </summary>
    public DialogControl ParentControl
    {
      get
      {
        if (mParentBlock == null) return null;
        if (mParentBlock is DialogControl)
        {
          return mParentBlock as DialogControl;
        }
        else
        {
          return mParentBlock.ParentControl;
        }
      }
    }

    /// <summary>
    /// Follows the WinForms Parent chain from the nearest DialogControl up to the first Form, and
    /// returns null when the block is not inside any form.
    /// </summary>
    public Form ParentForm
    {
      get
      {
        Control parentControl = ParentControl;
        while (parentControl != null)
        {
          if (parentControl is Form) { return parentControl as Form; }
          parentControl = parentControl.Parent;
        }
        return null;
      }
    }

    public virtual void OnScaleChanged()
    {
      this.InvalidateLayout();
    }

    /// <summary>
    /// Turns dialog units into pixels with the parent control's ScaleFactor, or factor 1 when there
    /// is no parent control, and rounds to the nearest whole number. A positive distance never
    /// becomes 0: 0.3 at factor 1 rounds to 0 and is raised to 1. For example, 10 at factor 1.5
    /// gives 15.
    /// </summary>
    public virtual int Scale(float distance)
    {
      int result = Convert.ToInt32(ParentControl == null ?
        distance : distance * ParentControl.ScaleFactor);
      if ((distance > 0) && (result == 0))
      {
        result = 1;
      }
      return result;
    }

    public Rectangle Bounds { get { return mBounds; } }

    /// <summary>
    /// The parent is invalidated before the local caches are cleared, so every ancestor whose size
    /// depends on this block recomputes as well.
    /// </summary>
    public virtual void InvalidateLayout()
    {
      if (mParentBlock != null) { mParentBlock.InvalidateLayout(); }
      mCachedMinWidth = -1;
      mCachedMinHeight = -1;
    }

    public event EventHandler<LayoutingEventArgs> Layouting;

    /// <summary>
    /// Stores the bounds that later debug painting uses, then raises Layouting. Overrides lay out
    /// their children after calling this.
    /// </summary>
    public virtual void OnLayouting(Rectangle bounds)
    {
      mBounds = bounds;
      if (Layouting != null) { Layouting(this, new LayoutingEventArgs(bounds)); }
    }

    public DebugBreakCondition DebugBreakOnLayouting
    {
      get { return mDebugBreakOnLayouting; }
      set { mDebugBreakOnLayouting = value; }
    }

    /// <summary>
    /// Draws a 10-pixel grid and an outline inside the last layout bounds. Width and height are
    /// reduced by 1 because DrawRectangle covers one pixel more than the given size. Empty bounds
    /// are skipped.
    /// </summary>
    public virtual void OnDebugPaint(Graphics graphics)
    {
      Rectangle outerBox = mBounds;
      if ((outerBox.Width == 0) || (outerBox.Height == 0)) return;
      outerBox.Width -= 1;
      outerBox.Height -= 1;

      Pen pen = System.Drawing.Pens.DarkGray;
      int y;
      for (y = outerBox.Top; y < outerBox.Bottom; y += (10))
      {
        graphics.DrawLine(pen, outerBox.Left, y, outerBox.Right, y);
      }

      for (int x = outerBox.Left; x < outerBox.Right; x += (10))
      {
        graphics.DrawLine(pen, x, outerBox.Top, x, outerBox.Bottom);
      }

      graphics.DrawRectangle(pen, outerBox);
    }

    /// <summary>
    /// Builds a path from the root down to the block by putting each ancestor's type name in front.
    /// When a StandardControlWrapper is passed, the wrapped control's type is added in brackets at
    /// the end of the path, giving for example
    /// "/DialogContainerControl/StandardControlWrapper[TextBox]:  Min[...] Var[...]".
    /// </summary>
    public static string GetDebugString(IDialogBlock block)
    {
      string str = "";
      IDialogBlock currentBlock = block;
      do
      {
        str = "/" + currentBlock.GetType().Name + str;
        StandardControlWrapper wrapper = currentBlock as StandardControlWrapper;
        if (wrapper != null)
        {
          str += ('[' + wrapper.Control.GetType().Name + ']');
        }
        currentBlock = currentBlock.ParentBlock;
      } while (currentBlock != null);
      str += String.Format(":  Min[{0}, {1}] Var[{2}f, {3}f]",
        block.MinWidth, block.MinHeight,
        block.VariableWidth, block.VariableHeight);
      return str;
    }

    public override string ToString()
    {
      return DialogBlock.GetDebugString(this);
    }
  }

  /// <summary>
  /// A fixed or stretchable horizontal gap: its scaled MinWidth is its minimum width, VariableWidth
  /// is its share of extra width, and it has no height of its own.
  /// </summary>
  public class HorizontalSpace : DialogBlock
  {
    int mMinWidth;
    float mVariableWidth;

    public HorizontalSpace()
      : this(0, 0f)
    {
    }

    public HorizontalSpace(int minWidth, float varWidth)
    {
      mMinWidth = minWidth;
      mVariableWidth = varWidth;
    }

    /// <summary>
    /// Always reports false, and the setter ignores any value.
    /// </summary>
    public override bool AutoSize
    {
      get { return false; }
      set { }
    }

    public override int MinWidth
    {
      get { return mMinWidth; }
      set
      {
        if (mMinWidth != value)
        {
          mMinWidth = value;
          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Reports 0 height, and setting a height throws.
    /// </summary>
    public override int MinHeight
    {
      get { return 0; }
      set
      {
        throw new NotSupportedException(
          "Horizontal dialog space has no height.");
      }
    }

    public override int GetActualMinWidth()
    {
      return Scale(mMinWidth);
    }

    public override int GetActualMinHeight() { return 0; }

    public override float VariableWidth
    {
      get { return mVariableWidth; }
      set
      {
        if (mVariableWidth != value)
        {
          mVariableWidth = value;
          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// The getter always returns 1, while setting a value throws.
    /// </summary>
    public override float VariableHeight
    {
      get { return 1f; }
      set
      {
        throw new NotSupportedException(
          "Horizontal dialog space has no height.");
      }
    }

    public override void OnParentControlChanged(DialogControl parentControl)
    {
    }
  }

  /// <summary>
  /// Root or nested control that hosts exactly one child block, adds padding and border space to
  /// that block's sizes, and turns layout invalidation into a deferred, posted layout pass when it
  /// is the root.
  /// </summary>
  public class DialogContainerControl : DialogControl
  {
    /// <summary>
    /// Sets how a root container passes its minimum size on to itself, its parent or the parent
    /// form, one mode per axis. VariableFraction enlarges the minimum by that fraction; when it is
    /// not given it is SizeF.Empty, which means no enlargement.
    /// </summary>
    public struct SizeMode
    {
      private ContainerSizeMode mHorizontal;
      private ContainerSizeMode mVertical;
      private SizeF mVariableFraction;

      public SizeMode(ContainerSizeMode mode)
        : this(mode, mode, SizeF.Empty)
      {
      }

      public SizeMode(ContainerSizeMode mode, SizeF variableFraction)
        : this(mode, mode, variableFraction)
      {
      }
      
      public SizeMode(ContainerSizeMode horizontal, ContainerSizeMode vertical)
        : this(horizontal, vertical, SizeF.Empty)
      {
      }

      public SizeMode(ContainerSizeMode horizontal, ContainerSizeMode vertical,
        SizeF variableFraction)
      {
        mHorizontal = horizontal;
        mVertical = vertical;
        mVariableFraction = variableFraction;
      }

      public ContainerSizeMode Horizontal { get { return mHorizontal; } }

      public ContainerSizeMode Vertical { get { return mVertical; } }

      public SizeF VariableFraction { get { return mVariableFraction; } }

      public bool Equals(SizeMode mode)
      {
        return (mHorizontal == mode.mHorizontal) &&
               (mVertical == mode.mVertical) &&
               (mVariableFraction == mode.mVariableFraction);
      }
    }

    /// <summary>
    /// Added to WM_USER (0x0400) in WndProc and InvalidateLayout to form a private message.
    /// </summary>
    const int LayoutMessage = 0x0100;              // Offset from WM_USER
    Color mTopColor;
    Color mBottomColor;
    SizeMode mRootContainerSizeMode;

    IDialogBlock mChildBlock;

    /// <summary>
    /// Set when a layout message is posted and cleared when that message is handled, so at most one
    /// message is waiting at any time.
    /// </summary>
    private bool mLayoutNeeded = false;

    public DialogContainerControl()
    {
      base.BorderWidth = 0;
      mTopColor = System.Drawing.Color.Empty;
      mBottomColor = System.Drawing.Color.Empty;
      // By default both axes write the minimum size into the parent form's MinimumSize.
      mRootContainerSizeMode = new SizeMode(ContainerSizeMode.SetParentFormMinimumSize);
    }

    /// <summary>
    /// Moves this control into an auto-scrolling ScrollableControl that is wrapped by a new outer
    /// container. The outer container takes over this control's Dock and stretches in both
    /// directions, while this control now sets its own size to its minimum, so the scroll area can
    /// scroll over it. The caller has to place the returned container where this one used to be.
    /// </summary>
    public DialogContainerControl CreateScrollableContainer()
    {
      ScrollableControl scrollCtrl = new ScrollableControl();
      scrollCtrl.AutoScroll = true;

      DialogContainerControl container = new DialogContainerControl();
      container.AddBlock(new StandardControlWrapper(scrollCtrl));
      container.RootContainerSizeMode = new SizeMode(ContainerSizeMode.None);
      container.BackColor = this.BackColor;
      container.Dock = this.Dock;
      container.AutoSize = false;
      container.VariableWidth = 1;
      container.VariableHeight = 1;

      this.Dock = DockStyle.None;
      this.RootContainerSizeMode = new SizeMode(ContainerSizeMode.SetThisSize);
      // Detaches from any parent block before this control is moved into the scroll control.
      this.ParentBlock = null;
      this.Parent = scrollCtrl;
      
      return container;
    }

    /// <summary>
    /// Specifies whether the minimum height of this dialog block is being
    /// calculated automatically (using dialog layout rules) or whether the 
    /// height value assigned by *MinHeight* is being used.
    /// </summary>
    public override bool AutoSize
    {
      get
      {
        return (mChildBlock == null) ? false : mChildBlock.AutoSize;
      }
      set
      {
        if (mChildBlock != null) { mChildBlock.AutoSize = value; }
      }
    }

    /// <summary>
    /// Minimum width of the control in dialog units.
    /// </summary>
    public override int MinWidth
    {
      get
      {
        // The non-client pixels, for example 4 at ScaleFactor 1.5, are turned back into dialog
        // units: 4/1.5 + 0.5 = 3.17, truncated to 3.
        return (mChildBlock == null) ? 0 :
          mChildBlock.MinWidth + this.Padding.Horizontal + 
          (int)(this.GetNonClientArea().Horizontal / ScaleFactor + 0.5);
      }
      set
      {
        if (mChildBlock != null)
        {
          // The inverse of the getter: padding and border units are taken off before the value is
          // stored on the child.
          mChildBlock.MinWidth = value - Padding.Horizontal - 
            (int)(GetNonClientArea().Horizontal / ScaleFactor + 0.5);
        }
      }
    }

    /// <summary>
    /// Minimum height of the control in dialog units.
    /// </summary>
    public override int MinHeight
    {
      get
      {
        return (mChildBlock == null) ? 0 :
          mChildBlock.MinHeight + this.Padding.Vertical +
          (int)(GetNonClientArea().Vertical / ScaleFactor + 0.5);
      }
      set
      {
        if (mChildBlock != null)
        {
          mChildBlock.MinHeight = value - Padding.Vertical - 
            (int)(GetNonClientArea().Vertical / ScaleFactor + 0.5);
        }
      }
    }

    /// <summary>
    /// Gets the actual minimum width including padding, borders and the
    /// actual sizes of all child blocks.
    /// </summary>
    public override int GetActualMinWidth()
    {
      // Scaled padding plus the border in pixels plus the child's actual width, capped by the
      // scaled MaxAutoMinWidth when it is positive. For example, padding 10 at factor 1.5 gives
      // 15, the border adds 4 and the child 200, so 219; a MaxAutoMinWidth of 100 caps this at
      // 150. A hidden control with ZeroSizeIfNotVisible reports 0 and skips the cache.
      if (!this.Visible && ZeroSizeIfNotVisible) { return 0; }
      if (ChachedMinWidth != -1) { return ChachedMinWidth; }

      int result = this.Scale(this.Padding.Horizontal) +
                   this.GetNonClientArea().Horizontal;
      if (mChildBlock != null)
      {
        result += mChildBlock.GetActualMinWidth();
      }
      if (MaxAutoMinWidth > 0)
      {
        result = Math.Min(result, this.Scale(MaxAutoMinWidth));
      }

      ChachedMinWidth = result;
      return result;
    }

    /// <summary>
    /// Gets the actual minimum height including padding, borders and the
    /// actual sizes of all child blocks.
    /// </summary>
    public override int GetActualMinHeight()
    {
      // Same as the width version on the vertical axis: scaled padding plus the border plus the
      // child's height, capped by the scaled MaxAutoMinHeight.
      if (!this.Visible && ZeroSizeIfNotVisible) { return 0; }
      if (ChachedMinHeight != -1) { return ChachedMinHeight; }

      int result = this.Scale(this.Padding.Vertical) +
                   this.GetNonClientArea().Vertical;
      if (mChildBlock != null)
      {
        result += mChildBlock.GetActualMinHeight();
      }
      if (MaxAutoMinHeight > 0)
      {
        result = Math.Min(result, this.Scale(MaxAutoMinHeight));
      }

      ChachedMinHeight = result;
      return result;
    }

    public override System.Drawing.Size GetPreferredSize(
      System.Drawing.Size proposedSize)
    {
      // Ignores proposedSize and always reports the actual minimum size.
      return new Size(GetActualMinWidth(), GetActualMinHeight());
    }

    /// <summary>
    /// Specifies the relative amount of space this dialog block would like
    /// to occupy during layout.
    /// </summary>
    public override float VariableWidth
    {
      get
      {
        // A hidden control with ZeroSizeIfNotVisible takes no extra space.
        if (!this.Visible && ZeroSizeIfNotVisible) { return 0f; }
        return mChildBlock == null ? 0f : mChildBlock.VariableWidth;
      }
      set
      {
        if (mChildBlock != null) { mChildBlock.VariableWidth = value; }
      }
    }
    public override float VariableHeight
    {
      get 
      {
        if (!this.Visible && ZeroSizeIfNotVisible) { return 0f; }
        return mChildBlock == null ? 0f : mChildBlock.VariableHeight;
      }
      set
      {
        if (mChildBlock != null) { mChildBlock.VariableHeight = value; }
      }
    }

    public SizeMode RootContainerSizeMode
    {
      get { return mRootContainerSizeMode; }
      // Applies the same border rule as OnParentChanged, because the mode can change while the
      // control already sits in a form.
      set
      {
        if (!mRootContainerSizeMode.Equals(value))
        {
          mRootContainerSizeMode = value;
          Form parentForm = this.Parent as Form;
          if (parentForm != null)
          {
            if ((value.Horizontal == ContainerSizeMode.SetParentSize) ||
              (value.Vertical == ContainerSizeMode.SetParentSize))
            {
              if (parentForm.FormBorderStyle ==
                FormBorderStyle.Sizable)
              {
                parentForm.FormBorderStyle = FormBorderStyle.FixedDialog;
              }
            }
          }
          this.InvalidateLayout();
        }
      }
    }

    public Color TopColor
    {
      get { return mTopColor; }
      set
      {
        if (!mTopColor.Equals(value))
        {
          mTopColor = value;
          this.Invalidate();
        }
      }
    }

    public Color BottomColor
    {
      get { return mBottomColor; }
      set
      {
        if (!mBottomColor.Equals(value))
        {
          mBottomColor = value;
          this.Invalidate();
        }
      }
    }

    public IDialogBlock ChildBlock { get { return mChildBlock; } }

    /// <summary>
    /// Replaces any current child: the old child is detached and the control collection is cleared
    /// before the new block is linked. Setting block.ParentBlock calls back into this method, and
    /// the mChildBlock check at the top ends that nested call. A block that already has another
    /// parent is rejected.
    /// </summary>
    public override void AddBlock(IDialogBlock block)
    {
      if (block == null) { throw new ArgumentNullException("block");}

      if (mChildBlock == block)
      {
        return;
      }

      if (block.ParentBlock != null)
      {
        throw new InvalidOperationException(
          "Dialog block cannot be added " +
          "because it is already contained in another block.");
      }

      if (mChildBlock != null) { mChildBlock.ParentBlock = null; }
      // The collection is cleared while mChildBlock still holds the old child; only controls that
      // belong to the new block may be added afterwards.
      this.Controls.Clear();
      mChildBlock = block;
      block.ParentBlock = this;
    }

    /// <summary>
    /// A block that is not the current child is ignored.
    /// </summary>
    public override void RemoveBlock(IDialogBlock block)
    {
      if (mChildBlock == block)
      {
        mChildBlock = null;
        this.Controls.Clear();
        block.ParentBlock = null;
      }
    }

    /// <summary>
    /// Accepts a control only when it, or its Tag, is a dialog block whose ParentControl is already
    /// this container. Anything else throws, so that controls come in only through AddBlock or
    /// ParentBlock.
    /// </summary>
    protected override void OnControlAdded(ControlEventArgs e)
    {
      IDialogBlock newChildBlock = e.Control as IDialogBlock;
      if (newChildBlock == null)
      {
        newChildBlock = e.Control.Tag as IDialogBlock;
      }
      if ((newChildBlock == null) || (newChildBlock.ParentControl != this))
      {
        const string message =
          "No controls may be added directly to the controls collection " +
          "of a dialog container control. Use the AddBlock() method or" +
          " ParentBlock property instead.";
        throw new InvalidOperationException(message);
      }
      base.OnControlAdded(e);
    }

    protected override void OnParentChanged(EventArgs e)
    {
      Form parentForm = this.Parent as Form;
      if (parentForm != null)
      {
        // When the layout sets the form's size, a sizable form gets a fixed dialog border instead.
        if ((mRootContainerSizeMode.Horizontal == ContainerSizeMode.SetParentSize) ||
          (mRootContainerSizeMode.Vertical == ContainerSizeMode.SetParentSize))
        {
          if (parentForm.FormBorderStyle ==
            FormBorderStyle.Sizable)
          {
            parentForm.FormBorderStyle = FormBorderStyle.FixedDialog;
          }
        }
      }
      base.OnParentChanged(e);
    }

    public override void OnScaleChanged()
    {
      base.OnScaleChanged();
      if (mChildBlock != null) { mChildBlock.OnScaleChanged(); }
    }

    /// <summary>
    /// Only a root container starts its own layout when resized; nested containers are given their
    /// bounds by their parent's layout pass.
    /// </summary>
    protected override void OnResize(EventArgs e)
    {
      if (ParentBlock == null)
      {
        this.InvalidateLayout();
      }
      base.OnResize(e);
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
      if (ParentBlock == null && this.Visible)
      {
        this.InvalidateLayout();
      }
      base.OnVisibleChanged(e);
    }

    protected override void WndProc(ref Message msg)
    {
      Win32.WM message = (Win32.WM)msg.Msg;
      // Handles the posted layout request. It lays out only when a request is still pending, the
      // control is the root and it is visible. The flag is cleared in every case, so the next
      // invalidation can post again.
      if (message == (Win32.WM)(0x0400 + LayoutMessage))       // Layouting requested by us
      {
        if (mLayoutNeeded && (ParentBlock == null) && Visible)
        {
          OnLayouting(this.ClientRectangle);
          this.Invalidate();
        }
        mLayoutNeeded = false;
        return;
      }
      base.WndProc(ref msg);
    }

    /// <summary>
    /// A root that has a parent posts one layout message unless one is already pending; a nested
    /// container only repaints and relies on the base call to invalidate upward.
    /// SupressInvalidateLayout skips everything, including clearing the caches.
    /// </summary>
    public override void InvalidateLayout()
    {
      if (SupressInvalidateLayout) return;
      if (!mLayoutNeeded && Parent!=null)
      {
        if (ParentBlock == null)
        {
          mLayoutNeeded = true;
          PostMessage(Handle, (Win32.WM)(0x0400 + LayoutMessage), IntPtr.Zero, IntPtr.Zero);
        }
        else
        {
          this.Invalidate();
        }
      }
      base.InvalidateLayout();
    }

    /// <summary>
    /// The root first applies its size modes, then the base stores the bounds, and then the child
    /// gets the client area minus the scaled padding. For example, an actual width of 200 with
    /// VariableFraction.Width 0.25 gives a minimum of 250.
    /// </summary>
    public override void OnLayouting(Rectangle bounds)
    {
      ContainerSizeMode modeH = mRootContainerSizeMode.Horizontal;
      ContainerSizeMode modeV = mRootContainerSizeMode.Vertical;

      if (ParentBlock == null)
      {
        if ((modeH != ContainerSizeMode.None) || (modeV != ContainerSizeMode.None))
        {
          int minWidth = Convert.ToInt32(GetActualMinWidth() *
            (1 + mRootContainerSizeMode.VariableFraction.Width));
          int minHeight = Convert.ToInt32(GetActualMinHeight() *
            (1 + mRootContainerSizeMode.VariableFraction.Height));

          if (modeH == ContainerSizeMode.SetThisSize)
          {
            // SetThisSize uses the minimum before the parent's frame is added.
            Width = minWidth;
          }
          if (modeV == ContainerSizeMode.SetThisSize)
          {
            Height = minHeight;
          }

          if (Parent != null)
          {
            // The parent's frame (its outer size minus its client size) is added, so the parent's
            // outer size fits this minimum.
            System.Drawing.Size frameSize = Parent.Size - Parent.ClientSize;
            minWidth += frameSize.Width;
            minHeight += frameSize.Height;
            
            Form parentForm = Parent as Form;
            if (parentForm != null)
            {
              Size newMinimumSize = parentForm.MinimumSize;

              if (modeH == ContainerSizeMode.SetParentFormMinimumSize)
              {
                newMinimumSize.Width = minWidth;
              }
              if (modeV == ContainerSizeMode.SetParentFormMinimumSize)
              {
                newMinimumSize.Height = minHeight;
              }

              // SetParentSize sets the form's minimum to 0 on that axis, so the form's MinimumSize
              // does not limit the Parent.Width or Parent.Height set below.
              if (modeH == ContainerSizeMode.SetParentSize)
              {
                newMinimumSize.Width = 0;
              }
              if (modeV == ContainerSizeMode.SetParentSize)
              {
                newMinimumSize.Height = 0;
              }

              parentForm.MinimumSize = newMinimumSize;
            }

            if (modeH == ContainerSizeMode.SetParentSize)
            {
              Parent.Width = minWidth;
            }
            if (modeV == ContainerSizeMode.SetParentSize)
            {
              Parent.Height = minHeight;
            }
          }
        }
      }
      base.OnLayouting(bounds);

      if (mChildBlock != null)
      {
        // The child is laid out inside the current ClientRectangle, which may have just changed
        // above, and not inside the bounds passed in. Width and height are kept at zero or more.
        bounds = this.ClientRectangle;
        bounds.X += this.Scale(this.Padding.Left);
        bounds.Y += this.Scale(this.Padding.Top);
        bounds.Width -= this.Scale(this.Padding.Horizontal);
        if (bounds.Width < 0) { bounds.Width = 0; }
        bounds.Height -= this.Scale(this.Padding.Vertical);
        if (bounds.Height < 0) { bounds.Height = 0; }
        mChildBlock.OnLayouting(bounds);
      }
    }

    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // A vertical gradient is painted only when both colors are set and debug painting is off;
      // otherwise the standard background is painted.
      if (DebugPaint || mTopColor.Equals(Color.Empty) ||
        mBottomColor.Equals(Color.Empty))
      {
        base.OnPaintBackground(e);
        return;
      }

      Graphics g = e.Graphics;
      using (Brush brush = new System.Drawing.Drawing2D.LinearGradientBrush(
        ClientRectangle, mTopColor, mBottomColor,
        System.Drawing.Drawing2D.LinearGradientMode.Vertical))
      {
        g.FillRectangle(brush, ClientRectangle);
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // In debug mode the background is forced to light gray and the child draws its layout grid.
      if (DebugPaint)
      {
        BackColor = Color.LightGray;
        if (mChildBlock != null)
        {
          mChildBlock.OnDebugPaint(e.Graphics);
        }
      }
    }

    /// <summary>
    /// user32 PostMessage queues the message and returns without waiting, so layout runs later on
    /// the UI thread.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll")]
    static extern bool PostMessage(IntPtr hWnd, Win32.WM msg, 
      IntPtr wParam, IntPtr lParam);
  }
}
