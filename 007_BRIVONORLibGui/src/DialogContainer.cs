using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// Basisklasse für alle Container für Dialogelemente.
  /// </summary>
  public abstract class DialogContainer : DialogBlock, IEnumerable<IDialogBlock>
  {
    #region ------------ Deklarationen ---------------

    /// <summary>
    /// Used only while no SizeLink is set; otherwise the link's setting wins.
    /// </summary>
    private bool mAutoSize = true;
    private float mVariableWidth;
    private float mVariableHeight;
    private Padding mPadding = Padding.Empty;
    private List<IDialogBlock> mChildBlocks = new List<IDialogBlock>();
    private SizeLink mSizeLink;
    private List<SizeLink> mChildSizeLinks;

    #endregion

    #region ------------- Properties -----------------

    /// <summary>
    /// Gibt an, ob sich dieser Dialogblock automatisch an seinen Inhalt anpassen soll. Ist ein
    /// Größenlink gesetzt, so gilt dessen Einstellung.
    /// </summary>
    public override bool AutoSize
    {
      // A linked container reports the link's setting so that every container sharing the link
      // sizes alike.
      get
      {
        if (this.SizeLink != null)
          return this.SizeLink.AutoSize;

        return mAutoSize;
      }
      set
      {
        // With a link, the value goes to the link and the layout is always invalidated, even when
        // unchanged, because this container cannot tell whether the link's value changed.
        if (this.SizeLink != null)
        {
          this.SizeLink.AutoSize = value;
          this.InvalidateLayout();
        }
        else if (mAutoSize != value)
        {
          mAutoSize = value;
          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Gibt die relative Breite des Blocks an. Der Block kann sich jedoch bei
    /// geändertem Abstand der Blöcke zueinander entsprechend verändert.
    /// </summary>
    public override float VariableWidth
    {
      get
      {
        return mVariableWidth;
      }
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
    /// Gibt die relative Höhe des Blocks an. Der Block kann sich jedoch bei
    /// geändertem Abstand der Blöcke zueinander entsprechend verändert.
    /// </summary>
    public override float VariableHeight
    {
      get
      {
        return mVariableHeight;
      }
      set
      {
        if (mVariableHeight != value)
        {
          mVariableHeight = value;
          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Gibt den Freiraum auf den 4 Seiten an. Die Deltas können auch negativ sein.
    /// </summary>
    public Padding Padding
    {
      get 
      {
        return mPadding;
      }
      set
      {
        if(mPadding != value)
        {
          mPadding = value;
          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Gibt die Anzahl der enthaltenen Elemente an.
    /// </summary>
    public int Count
    {
      get { return mChildBlocks.Count; }
    }

    #endregion

    #region ------------ IEnumerable<T> -------------

    public IEnumerator<IDialogBlock> GetEnumerator()
    {
      return mChildBlocks.GetEnumerator();
    }

    #endregion

    #region ------------ Konstruktoren --------------

    protected DialogContainer()
    {
    }

    #endregion

    #region ------------ IEnumerable ----------------

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return mChildBlocks.GetEnumerator();
    }

    #endregion

    #region ------------- Methoden ------------------

    /// <summary>
    /// Sealed so every addition goes through the parent and size-link bookkeeping below.
    /// </summary>
    public sealed override void AddBlock(IDialogBlock block)
    {
      if (block == null)
        throw new ArgumentNullException("block");

      // Adding the block that is already last is a silent no-op rather than a duplicate-parent
      // error.
      if (LastBlock == block)
        return;

      // A block has at most one parent; it must be removed from its old container first.
      if (block.ParentBlock != null)
        throw new InvalidOperationException("Dialog block cannot be added because it is already contained in another block.");

      mChildBlocks.Add(block);

      // The parent is set after the list insert, so the block is already counted when parent
      // handlers run.
      block.ParentBlock = this;

      // A new child container may need a link from ChildSizeLinks, or a new link appended to that
      // list.
      AssignChildSizeLinks();
    }

    /// <summary>
    /// Removing a block that is not contained does nothing.
    /// </summary>
    public sealed override void RemoveBlock(IDialogBlock block)
    {
      if (mChildBlocks.Remove(block))
      {
        block.ParentBlock = null;

        // Only links handed out through ChildSizeLinks are taken back; a link set directly on a
        // child stays when ChildSizeLinks is null.
        if (mChildSizeLinks != null && block is DialogContainer)
          (block as DialogContainer).SizeLink = null;

        // Remaining child containers are re-paired with the links in order, so a later container
        // may move to an earlier link.
        AssignChildSizeLinks();
      }
    }

    /// <summary>
    /// Gibt ein bestimmtes enthaltene Element zurück, bzw. setzt dieses. Wird das Element
    /// ersetzt, so wird der Index des neuen Elementes auch auf den des Alten gesetzt.
    /// Falls index == this.Count, so wird das Element hinzugefügt.
    /// </summary>
    /// <param name="index">Index des Elements, das zurückgegeben/durch ein neues ersetzt
    /// werden soll.</param>
    public IDialogBlock this[int index]
    {
      get
      {
        return mChildBlocks[index];
      }
      set
      {
        if (value == null)
          throw new ArgumentNullException("value");

        // Add
        if (index == this.Count)
        {
          this.AddBlock(value);
          return;
        }

        // Add/Replace
        IDialogBlock curBlock = mChildBlocks[index];

        if (value == curBlock)
          return;

        // Same one-parent rule as AddBlock; replacing an element with itself returned above.
        if (value.ParentBlock != null)
          throw new InvalidOperationException("Dialog block cannot be added because it is already contained in another block.");

        // neue Daten liefern
        value.ParentBlock = this;
        mChildBlocks.Remove(value);
        // The old block's slot receives the new block, so the new block's index is the old one's.
        mChildBlocks[index] = value;

        // alte Daten löschen
        curBlock.ParentBlock = null;

        // The replaced container releases its link before the remaining containers are re-paired.
        if (mChildSizeLinks != null && curBlock is DialogContainer)
          (curBlock as DialogContainer).SizeLink = null;

        this.AssignChildSizeLinks();
        this.InvalidateLayout();
      }
    }

    /// <summary>
    /// Gibt den zuletzt hinzugefügten Block zurück.
    /// </summary>
    public IDialogBlock LastBlock
    {
      get
      {
        // Null for an empty container.
        if (mChildBlocks.Count <= 0)
          return null;

        return mChildBlocks[mChildBlocks.Count - 1];
      }
    }

    /// <summary>
    /// Gibt den vorangehenden Block zurück. 
    /// </summary>
    /// <param name="block">Block, zu dem der Vorangehende gesucht wird.</param>
    /// <returns>der vorangehnede Block oder Null falls es keinen gibt</returns>
    /// <exception cref="InvalidOperationException">muss in der Hierarchie vorhanden sein</exception>
    public IDialogBlock GetPreviousSibling(IDialogBlock block)
    {
      if (block == null)
        throw new ArgumentNullException("block");

      int idx = mChildBlocks.IndexOf(block);
      if (idx == -1)
        throw new InvalidOperationException("Block is not contained in container.");

      // The first child has no previous sibling; null is returned instead of an exception.
      if (idx < 1)
        return null;

      return mChildBlocks[idx - 1];
    }

    /// <summary>
    /// Gibt den nächsten Block zurück. 
    /// </summary>
    /// <param name="block">Block, zu dem der Nächste gesucht wird.</param>
    /// <returns>der nächste Block oder Null falls es keinen gibt</returns>
    /// <exception cref="InvalidOperationException">muss in der Hierarchie vorhanden sein</exception>
    public IDialogBlock GetNextSibling(IDialogBlock block)
    {
      if (block == null)
        throw new ArgumentNullException("block");

      int idx = mChildBlocks.IndexOf(block);
      if (idx == -1)
        throw new InvalidOperationException("Block is not contained in container.");

      // The last child has no next sibling.
      if (idx >= Count - 1)
        return null;

      return mChildBlocks[idx + 1];
    }

    #endregion

    #region ---------- Überschriebene Methoden --------------

    #region ---------- OnParentControlChanged -------------

    /// <summary>
    /// Passes the new host control down to every child so the whole tree uses one control.
    /// </summary>
    public override void OnParentControlChanged(DialogControl parentControl)
    {
      foreach (IDialogBlock block in mChildBlocks)
        block.OnParentControlChanged(parentControl);
    }

    #endregion

    #region ---------- OnScaleChanged -------------

    public override void OnScaleChanged()
    {
      // Own scale handling first, then the children in list order.
      base.OnScaleChanged();
      foreach (IDialogBlock block in mChildBlocks)
        block.OnScaleChanged();
    }

    #endregion

    #endregion

    #region ------------- Öffentliche eingeschränkte Daten ------------------

    /// <summary>
    /// Packt diesen Container in ein DialogControl.
    /// </summary>
    /// <returns>das Container</returns>
    public DialogContainerControl WrapInControl()
    {
      DialogContainerControl c = new DialogContainerControl();
      this.WrapInControl(c);
      return c;
    }

    /// <summary>
    /// Packt diesen Container in ein DialogControl.
    /// </summary>
    /// <param name="topColor">obere Farbe des Wrappers</param>
    /// <param name="bottomColor">untere Farbe des Wrappers</param>
    /// <returns>das Container</returns>
    public DialogContainerControl WrapInControl(Color topColor, Color bottomColor)
    {
      DialogContainerControl c = new DialogContainerControl();
      c.TopColor = topColor;
      c.BottomColor = bottomColor;
      this.WrapInControl(c);
      return c;
    }

    /// <summary>
    /// Packt diesen Container in das übergebene DialogContainerControl.
    /// </summary>
    /// <param name="wrapper">Control, in das der Container gepackt wird</param>
    public void WrapInControl(DialogContainerControl wrapper)
    {
      // The wrapper is inserted between this container and its former parent: parent -> wrapper ->
      // this.
      if (wrapper == null)
        throw new ArgumentNullException("wrapper");

      IDialogBlock parent = this.ParentBlock;
      // Wrapping twice would nest a second control; only one wrapper directly above is allowed.
      if (parent is DialogContainerControl)
        throw new InvalidOperationException("Container is already wrapped in control.");

      // The former parent is read first because setting ParentBlock overwrites it.
      this.ParentBlock = wrapper;
      wrapper.ParentBlock = parent;
    }

    /// <summary>
    /// Gibt den zugehörigen Größenlink wieder (maximal einen) zurück bzw. setzt diesen.
    /// </summary>
    public SizeLink SizeLink
    {
      get { return mSizeLink; }
      set
      {
        // The old link is left before joining the new one, so a container is in at most one link.
        if (mSizeLink != value)
        {
          // existenten zerstören
          if (mSizeLink != null)
            mSizeLink.Remove(this);

          // neu setzen
          if (value != null)
            value.Add(this);

          // Returns early if the link calls back into this setter and has already stored the
          // value.
          if (mSizeLink == value)
            return;

          mSizeLink = value;

          this.InvalidateLayout();
        }
      }
    }

    /// <summary>
    /// Gibt die zugehörigen Größenlinks der Sub-Container wieder bzw. setzt diese.
    /// </summary>
    public List<SizeLink> ChildSizeLinks
    {
      get { return mChildSizeLinks; }
      set
      {
        if (mChildSizeLinks != value)
        {
          // löschen?
          if (value == null)
          {
            foreach (IDialogBlock blk in mChildBlocks)
            {
              DialogContainer container = blk as DialogContainer;
              if (container != null)
                container.SizeLink = null;
            }
          }

          mChildSizeLinks = value;
          AssignChildSizeLinks();
        }
      }
    }

    #endregion

    #region ------------ Interne Methoden --------------

    /// <summary>
    /// Liefert SizeLinks für alle enthaltenen Container Größenlinks.
    /// </summary>
    private void AssignChildSizeLinks()
    {
      if (mChildSizeLinks == null)
        return;

      IEnumerator<SizeLink> linksEnum = mChildSizeLinks.GetEnumerator();
      bool canUseNewLink = true;

      foreach (IDialogBlock blk in mChildBlocks)
      {
        DialogContainer container = blk as DialogContainer;

        if (container != null)
        {
          SizeLink link;

          // Once the enumerator is exhausted it is not advanced again; every further container
          // gets a fresh link.
          if (canUseNewLink)
            canUseNewLink = linksEnum.MoveNext();

          if (canUseNewLink)
            link = linksEnum.Current;
          else
          {
            link = new SizeLink();
            // The list is changed only after enumeration has ended, so the enumerator is not
            // invalidated.
            mChildSizeLinks.Add(link);
          }
          container.SizeLink = link;
        }
      }
    }

    #endregion

    #region ----------- InvalidateLayout -------------

    public override void InvalidateLayout()
    {
      base.InvalidateLayout();

      // Linked containers are invalidated too, because their sizes depend on this one.
      if (mSizeLink != null)
        mSizeLink.InvalidateLayout();
    }

    #endregion

    #region ------------- DebugPaint ---------------

    public override void OnDebugPaint(Graphics graphics)
    {
      Rectangle bounds = this.Bounds;

      // wir müssen das  für diesen Block jeweils selber überprüfen, da Size == (0, 0)
      if (bounds.Width == 0 || bounds.Height == 0)
        return;

      // DrawRectangle covers Width + 1 by Height + 1 pixels; shrinking by one keeps the frame
      // inside the bounds.
      bounds.Width -= 1;
      bounds.Height -= 1;

      using (Pen pen = new Pen(Color.Black))
      {
        pen.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
        graphics.DrawRectangle(pen, bounds);
      }

      // Kind-Blöcke zeichnen
      foreach (IDialogBlock block in mChildBlocks)
        block.OnDebugPaint(graphics);
    }

    #endregion

    #region ------------- ToString ############

    public override string ToString()
    {
      // Appends the child count, e.g. "...[3]".
      return base.ToString() + string.Format("[{0}]", this.Count);
    }

    #endregion
  }
  
}
