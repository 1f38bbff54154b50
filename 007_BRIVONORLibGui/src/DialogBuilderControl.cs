using System;
#region Using directives

using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

#endregion

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// Base class for controls that want to use a simple system for dialog arrangement.
	/// </summary>
	public class DialogBuilderControl : DialogContainerControl
	{
		/// <summary>
		/// Innermost open container; null until the first NewRow or NewColumn, and reset to null
		/// when the outermost container is closed again.
		/// </summary>
		DialogContainer mCurrentContainer;

		/// <summary>
		/// Initializes a new instance of the <see cref="DialogBuilderControl" /> class.
		/// </summary>
		public DialogBuilderControl()
		{
			Dock = DockStyle.Fill;
		}
		
		/// <summary>
		/// Gets the container control of the current container.
		/// </summary>
		protected DialogContainerControl ContainerControl
		{
			get {
				// Before any container exists, blocks go straight into this control, so it serves
				// as its own container control.
				if (mCurrentContainer == null) {
					// no container defined yet, so we return 'this', the container control itself
					return this;
				} else if (!(mCurrentContainer.ParentBlock is DialogContainerControl)) {
					// Reached when the current container was never passed to WrapInControl, so
					// there is no control to take styling such as BackColor.
					throw new InvalidOperationException("Current container has no wrapping control. Use WrapInControl() first.");
				} else {
					// return the wrapping control of the current container
					return mCurrentContainer.ParentBlock as DialogContainerControl;
				}
			}
		}


		/// <summary>
		/// Gets the <see cref="DialogRow" /> that was defined last.
		/// </summary>
		/// <exception cref="InvalidOperationException">The currently defined container is not a <c>DialogRow</c>.</exception>
		protected DialogRow Row
		{
			get {
				// Only the innermost open container is checked; an enclosing row does not count
				// while a column is open inside it.
				if (!(mCurrentContainer is DialogRow))
					throw new InvalidOperationException("No dialog row defined. Use NewRow() first.");
				return mCurrentContainer as DialogRow;
			}
		}


		/// <summary>
		/// Gets the <see cref="DialogColumn" /> that was defined last.
		/// </summary>
		/// <exception cref="InvalidOperationException">The currently defined container is not a <c>DialogColumn</c>.</exception>
		protected DialogColumn Column
		{
			get {
				if (!(mCurrentContainer is DialogColumn))
					throw new InvalidOperationException("No dialog column defined. Use NewColumn() first.");
				return mCurrentContainer as DialogColumn;
			}
		}


		/// <summary>
		/// Gets the <see cref="DialogContainer" /> that was defined last.
		/// </summary>
		/// <exception cref="InvalidOperationException">The container is not defined.</exception>
		private DialogContainer CurrentContainer
		{
			get {
				if (mCurrentContainer == null)
					throw new InvalidOperationException("No dialog container defined. Use NewRow() or NewColumn() first.");
				return mCurrentContainer;
			}
		}


		/// <summary>
		/// Gets a marker for the current position in the dialog structure.
		/// </summary>
		protected DialogPosition CurrentPosition
		{
			get {
				// The index equals the current block count, so the position marks the slot the
				// next added block will take.
				return new DialogPosition(CurrentContainer, CurrentContainer.Count);
			}
		}

		/// <summary>
		/// Returns the last block in the current container,
		/// if the object is of type <c>T</c>, a null pointer otherwise.
		/// </summary>
		/// <returns>An <c>IDialogBlock</c>.</returns>
		protected T Current<T>() where T : class
		{
			// Returns null both when the container is empty and when the last block is of another
			// type.
			return CurrentContainer.LastBlock as T;
		}


		/// <summary>
		/// Creates a new <see cref="DialogRow" />.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <returns>A new <b>DialogRow</b>.</returns>
		protected DisposeMarker NewRow()
		{
			return NewRow(0, 0f);
		}

		
		/// <summary>
		/// Creates a new <see cref="DialogRow" /> that defines the specified minimal height.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <param name="minHeight">The minimal height.</param>
		/// <returns>A new <b>DialogRow</b>.</returns>
		protected DisposeMarker NewRow(int minHeight)
		{
			return NewRow(minHeight, 0f);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogRow" /> that defines the specified minimal height and the specified variable height factor.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <returns>A new <b>DialogRow</b>.</returns>
		/// <param name="minHeight">The minimal height.</param>
		/// <param name="varHeight">The variable height factor.</param>
		protected DisposeMarker NewRow(int minHeight, float varHeight)
		{
			// The first container goes to the base control itself; later ones nest inside the open
			// container, which becomes the new current one until its marker is disposed.
			DialogRow row = new DialogRow(minHeight, varHeight);
			if (mCurrentContainer == null) {
				base.AddBlock(row);
			} else {
				mCurrentContainer.AddBlock(row);
			}
			mCurrentContainer = row;
			// Callers should wrap this in a using block; the container only closes when the marker
			// is disposed, so skipping it leaves later blocks nested too deep.
			return new DisposeMarker(this);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogRow" /> and adds it to the SizeLink.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <param name="sizeLink">The <see cref="SizeLink" />.</param>
		/// <returns>A new <b>DialogRow</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sizeLink" /> is <c>null</c>.</exception>
		protected DisposeMarker NewRow(SizeLink sizeLink)
		{
			if (sizeLink == null)
				throw new ArgumentNullException("sizeLink");
			// The row must be created first so that mCurrentContainer refers to it when it joins
			// the size link.
			NewRow(0, 0f);
			sizeLink.Add(mCurrentContainer);
			return new DisposeMarker(this);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogRow" /> and defines the associations between height links of contained container rows.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <param name="childSizeLinks">List of associations between height links of contained container rows.</param>
		/// <returns>A new <b>DialogRow</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="childSizeLinks" /> is <c>null</c>.</exception>
		protected DisposeMarker NewRow(List<SizeLink> childSizeLinks)
		{
			return NewRow(0, 0f, childSizeLinks);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogRow" />, defines the specified minimal height and the specified variable height factor, and defines the associations between height links.
		/// The row is automatically added to the active container.
		/// </summary>
		/// <param name="minHeight">The minimal height.</param>
		/// <param name="varHeight">The variable height factor.</param>
		/// <param name="childSizeLinks">List of associations between height links of contained container rows.</param>
		/// <returns>A new <b>DialogRow</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="childSizeLinks" /> is <c>null</c>.</exception>
		protected DisposeMarker NewRow(int minHeight, float varHeight, List<SizeLink> childSizeLinks)
		{
			if (childSizeLinks == null)
				throw new ArgumentNullException("childSizeLinks");
			// The list is assigned by reference, so later changes by the caller affect this row.
			NewRow(minHeight, varHeight);
			mCurrentContainer.ChildSizeLinks = childSizeLinks;
			return new DisposeMarker(this);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogColumn" />.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		protected DisposeMarker NewColumn()
		{
			return NewColumn(0, 0f);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogColumn" /> that defines the specified minimal width.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <param name="minWidth">The minimal width.</param>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		protected DisposeMarker NewColumn(int minWidth)
		{
			return NewColumn(minWidth, 0f);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogColumn" /> that defines the specified minimal width and the specified variable width factor.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="varWidth">The variable width factor.</param>
		protected DisposeMarker NewColumn(int minWidth, float varWidth)
		{
			// Mirrors the NewRow placement rule: the first column goes to the base control, later
			// ones into the open container.
			DialogColumn column = new DialogColumn(minWidth, varWidth);
			if (mCurrentContainer == null) {
				base.AddBlock(column);
			} else {
				mCurrentContainer.AddBlock(column);
			}
			mCurrentContainer = column;
			return new DisposeMarker(this);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogColumn" /> and adds it to the SizeLink.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <param name="sizeLink">The <see cref="SizeLink" />.</param>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="sizeLink" /> is <c>null</c>.</exception>
		protected DisposeMarker NewColumn(SizeLink sizeLink)
		{
			if (sizeLink == null)
				throw new ArgumentNullException("sizeLink");
			NewColumn(0, 0f);
			sizeLink.Add(mCurrentContainer);
			return new DisposeMarker(this);
		}

		/// <summary>
		/// Creates a new <see cref="DialogColumn" /> and defines the associations between width links of contained columns.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <param name="childSizeLinks">List of associations between width links of contained columns.</param>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="childSizeLinks" /> is <c>null</c>.</exception>
		protected DisposeMarker NewColumn(List<SizeLink> childSizeLinks)
		{
			return NewColumn(0, 0f, childSizeLinks);
		}
		
		
		/// <summary>
		/// Creates a new <see cref="DialogColumn" />, defines the specified minimal width and the specified variable width factor, and defines the associations between width links.
		/// The column is automatically added to the active container.
		/// </summary>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="varWidth">The variable width factor.</param>
		/// <param name="childSizeLinks">List of associations between width links of contained columns.</param>
		/// <returns>A new <b>DialogColumn</b>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="childSizeLinks" /> is <c>null</c>.</exception>
		protected DisposeMarker NewColumn(int minWidth, float varWidth, List<SizeLink> childSizeLinks)
		{
			if (childSizeLinks == null)
				throw new ArgumentNullException("childSizeLinks");
			NewColumn(minWidth, varWidth);
			mCurrentContainer.ChildSizeLinks = childSizeLinks;
			return new DisposeMarker(this);
		}
		
		
		private void CloseContainer()
		{
			// Throws if no container is open, so disposing a marker twice or out of order can fail
			// here.
			IDialogBlock parent = CurrentContainer.ParentBlock;
			// a new container block...
			if (parent == this) {
				// ... in a DialogBuilderControl
				parent = null;
			}
			// A wrapping control created by WrapInControl sits between a container and its logical
			// parent, so it is skipped to reach the enclosing DialogContainer.
			if (parent is DialogContainerControl) {
				// ... in some DialogContainerControl, let's pass it
				parent = parent.ParentBlock;
			}
			// Becomes null when the parent is this control, which returns the builder to its
			// initial state with no open container.
			mCurrentContainer = parent as DialogContainer;
		}
		
		
		/// <summary>
		/// Disposes of <see cref="Control" />s that have been added using <see cref="AddBlock" />.
		/// </summary>
		protected void DisposeChildControls()
		{
			// Disposes every child control, including ones not added through AddBlock.
			for (int i = Controls.Count - 1; i >= 0; i--) {
				Controls[i].Dispose();
			}
			if (ChildBlock != null) {
				// Detaches the root block so it no longer points to this control as its parent.
				ChildBlock.ParentBlock = null;
			}
		}


		/// <summary>
		/// Adds a block to the current container.
		/// </summary>
		/// <param name="block">The block that shall be added.</param>
		public override void AddBlock(IDialogBlock block)
		{
			// Ignores the root block that is already attached, so a base class re-adding it does
			// not nest it inside its own current container.
			if (ChildBlock == block) {
				return;
			}
			CurrentContainer.AddBlock(block);
		}
		
		
		/// <summary>
		/// Removes a block from the current container.
		/// </summary>
		/// <param name="block">The block that shall be removed.</param>
		public override void RemoveBlock(IDialogBlock block)
		{
			// Removing with no open container does nothing instead of throwing the way
			// CurrentContainer would.
			if (mCurrentContainer == null) {
				return;
			}
			CurrentContainer.RemoveBlock(block);
		}


		/// <summary>
		/// Adds a block to the current container.
		/// </summary>
		/// <param name="block">The block that shall be added.</param>
		protected void Add(IDialogBlock block)
		{
			CurrentContainer.AddBlock(block);
		}

		/// <summary>
		/// Adds a block to the current container and defines the specified minimal width and height.
		/// </summary>
		/// <param name="block">The block that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		protected void Add(IDialogBlock block, int minWidth, int minHeight)
		{
			Add(block, minWidth, minHeight, 0f, 0f);
		}

		/// <summary>
		/// Adds a block to the current container and defines the specified minimal width and height and
		/// the specified variable width and height factor.
		/// </summary>
		/// <param name="block">The block that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		/// <param name="varWidth">The variable width factor.</param>
		/// <param name="varHeight">The variable height factor.</param>
		protected void Add(IDialogBlock block, int minWidth, int minHeight, float varWidth, float varHeight)
		{
			if (block == null)
				throw new ArgumentNullException("block");
			block.MinWidth = minWidth;
			block.MinHeight = minHeight;
			block.VariableWidth = varWidth;
			block.VariableHeight = varHeight;
			CurrentContainer.AddBlock(block);
		}

		/// <summary>
		/// Adds a block to the current container and adds the block to a size link.
		/// </summary>
		/// <param name="block">The block that shall be added.</param>
		/// <param name="sizeLink">The size link the block shall be added to.</param>
		private void Add(IDialogBlock block, SizeLink sizeLink)
		{
			if (sizeLink == null)
				throw new ArgumentNullException("sizeLink");
			DialogContainer wrap;
			// The wrapper runs across the current container: inside a row it is a column that
			// stretches the block to full width, inside a column a row that stretches it to full
			// height. The wrapper, not the block, joins the size link.
			if (CurrentContainer is DialogRow) {
				wrap = new DialogColumn();
				sizeLink.Add(wrap);
				wrap.AddBlock(block);
				block.VariableWidth = 1f;
			} else {
				wrap = new DialogRow();
				sizeLink.Add(wrap);
				wrap.AddBlock(block);
				block.VariableHeight = 1f;
			}
			CurrentContainer.AddBlock(wrap);
		}
		
		
		/// <summary>
		/// Adds a control to the current container.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		protected void Add(DialogControl control)
		{
			Add((IDialogBlock)control);
		}

		/// <summary>
		/// Adds a control to the current container and defines the specified minimal width and height.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		protected void Add(DialogControl control, int minWidth, int minHeight)
		{
			Add((IDialogBlock)control, minWidth, minHeight);
		}

		/// <summary>
		/// Adds a control to the current container and defines the specified minimal width and height and
		/// the specified variable width and height factor.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		/// <param name="varWidth">The variable width factor.</param>
		/// <param name="varHeight">The variable height factor.</param>
		protected void Add(DialogControl control, int minWidth, int minHeight, float varWidth, float varHeight)
		{
			Add((IDialogBlock)control, minWidth, minHeight, varWidth, varHeight);
		}

		/// <summary>
		/// Adds a control to the current container and to a size link.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="sizeLink">The size link the control shall be added to.</param>
		protected void Add(DialogControl control, SizeLink sizeLink)
		{
			Add((IDialogBlock)control, sizeLink);
		}


		/// <summary>
		/// Wraps a standard control into a <see cref="StandardControlWrapper"/>
		/// and adds it to the current container.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <returns>The <see cref="StandardControlWrapper" />.</returns>
		protected StandardControlWrapper Add(System.Windows.Forms.Control control)
		{
			StandardControlWrapper dwrap = new StandardControlWrapper(control);
			CurrentContainer.AddBlock(dwrap);
			return dwrap;
		}

		/// <summary>
		/// Wraps a standard control into a <see cref="StandardControlWrapper" />
		/// and adds it to the current container and defines the specified minimal width and height.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		/// <returns>The <see cref="StandardControlWrapper" />.</returns>
		protected StandardControlWrapper Add(System.Windows.Forms.Control control, int minWidth, int minHeight)
		{
			StandardControlWrapper dwrap = new StandardControlWrapper(control, minWidth, minHeight);
			CurrentContainer.AddBlock(dwrap);
			return dwrap;
		}

		/// <summary>
		/// Wraps a standard control into a <see cref="StandardControlWrapper" />
		/// and adds it to the current container and defines the specified minimal width and height and
		/// the specified variable width and height factor.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="minWidth">The minimal width.</param>
		/// <param name="minHeight">The minimal height.</param>
		/// <param name="varWidth">The variable width factor.</param>
		/// <param name="varHeight">The variable height factor.</param>
		/// <returns>The <see cref="StandardControlWrapper" />.</returns>
		protected StandardControlWrapper Add(System.Windows.Forms.Control control, int minWidth, int minHeight, float varWidth, float varHeight)
		{
			StandardControlWrapper dwrap = new StandardControlWrapper(control, minWidth, minHeight, varWidth, varHeight);
			CurrentContainer.AddBlock(dwrap);
			return dwrap;
		}
		
		/// <summary>
		/// Wraps a standard control into a <see cref="StandardControlWrapper" />
		/// and adds it to the current container and to a size link.
		/// </summary>
		/// <param name="control">The control that shall be added.</param>
		/// <param name="sizeLink">The size link the control shall be added to.</param>
		/// <returns>The <see cref="StandardControlWrapper" />.</returns>
		protected StandardControlWrapper Add(System.Windows.Forms.Control control, SizeLink sizeLink)
		{
			StandardControlWrapper dwrap = new StandardControlWrapper(control);
			Add((IDialogBlock)dwrap, sizeLink);
			return dwrap;
		}
		
		
		/// <summary>
		/// Adds a hollow dialog block with no min height and automatically
		/// adjusts the min width or height depending on the current orientation.
		/// </summary>
		/// <param name="minSize">The minimal width or height.</param>
		/// <returns>The identity of the added space.</returns>
		protected IDialogBlock Space(int minSize)
		{
			return Space(minSize, 0f);
		}
		
		/// <summary>
		/// Adds a hollow dialog block with no min height and with a variable height factor and
		/// automatically adjusts the min width or height depending on the current orientation.
		/// </summary>
		/// <param name="minSize">The minimal width or height.</param>
		/// <param name="varSize">The variable width or height factor.</param>
		/// <returns>The identity of the added space.</returns>
		protected IDialogBlock Space(int minSize, float varSize)
		{
			IDialogBlock block;
			// A space in a row takes up width, a space in a column takes up height; minSize
			// applies to that axis only.
			if (CurrentContainer is DialogRow) {
				block = new HorizontalSpace(minSize, varSize);
			} else  {
				block = new VerticalSpace(minSize, varSize);
			}
			Add(block);
			return block;
		}

		
		/// <summary>
		/// Adds a thin line block with no min width and 1 as variable height factor.
		/// </summary>
		/// <returns>The identity of the added line.</returns>
		protected DialogControl AddLine()
		{
			return AddLine(1);
		}
		
		
		/// <summary>
		/// Adds a line block with the specified minimal width and with 1 as variable height factor.
		/// </summary>
		/// <param name="lineWidth">The minimal line width.</param>
		/// <returns>The identity of the added line.</returns>
		protected DialogControl AddLine(int lineWidth)
		{
			DialogControl wrap = new DialogControl();
			wrap.AutoSize = false;
			wrap.BorderWidth = 0;
			// The line is a filled control with no border, painted in its foreground colour.
			wrap.BackColor = wrap.ForeColor;
			// In a row the line is vertical: lineWidth pixels wide and stretched to full height.
			// In a column it is horizontal.
			if (CurrentContainer is DialogRow) {
				wrap.MinWidth = lineWidth;
				wrap.VariableHeight = 1;
			} else {
				wrap.MinHeight = lineWidth;
				wrap.VariableWidth = 1;
			}
			Add(wrap);
			return wrap;
		}
		
		
		/// <summary>
		/// Adds a colored line block with the specified minimal width and with 1 as variable height factor.
		/// </summary>
		/// <param name="lineWidth">The minimal line width.</param>
		/// <returns>The identity of the added line.</returns>
		protected DialogControl AddLine(int lineWidth, Color color)
		{
			DialogControl wrap = AddLine(lineWidth);
			wrap.BackColor = color;
			return wrap;
		}
		
		
		/// <summary>
		/// Adds a text block with the specified text. The text is not translated and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed by the new standard control wrapper.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text)
		{
			return AddText(text, false);
		}
		
		/// <summary>
		/// Adds a text block with the specified text. The text is translated iff translate is true and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed by the new standard control wrapper.</param>
		/// <param name="translate">Whether to translate the text.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, bool translate)
		{
			TextBlock ctrl = CreateText(text, translate);
			Add((DialogControl)ctrl);
			return ctrl;
		}
		
		
		/// <summary>
		/// Adds a text block with the specified text and font. The text is not translated and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed by the new standard control wrapper.</param>
		/// <param name="font">The text font.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, Font font)
		{
			return AddText(text, font, false);
		}
		
		/// <summary>
		/// Adds a text block with the specified text and font. The text is translated iff translate is true and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed by the new standard control wrapper.</param>
		/// <param name="font">The text font.</param>
		/// <param name="translate">Whether to translate the text.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, Font font, bool translate)
		{
			TextBlock ctrl = CreateText(text, translate);
			ctrl.Font = font;
			Add((DialogControl)ctrl);
			return ctrl;
		}
		
		
		/// <summary>
		/// Adds a text block with the specified text and adds the block to a size link.
		/// The text is not translated and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed.</param>
		/// <param name="sizeLink">The size link the block shall be added to.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, SizeLink sizeLink)
		{
			return AddText(text, false, sizeLink);
		}
		
		/// <summary>
		/// Adds a text block with the specified text and adds the block to a size link.
		/// The text is translated iff translate is true and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed.</param>
		/// <param name="translate">Whether to translate the text.</param>
		/// <param name="sizeLink">The size link the block shall be added to.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, bool translate, SizeLink sizeLink)
		{
			TextBlock ctrl = CreateText(text, translate);
			Add((DialogControl)ctrl, sizeLink);
			return ctrl;
		}
		
		
		/// <summary>
		/// Adds a text block with the specified text and font and adds the block to a size link.
		/// The text is not translated and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed.</param>
		/// <param name="font">The text font.</param>
		/// <param name="sizeLink">The size link the block shall be added to.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, Font font, SizeLink sizeLink)
		{
			return AddText(text, font, false, sizeLink);
		}
		
		/// <summary>
		/// Adds a text block with the specified text and font and adds the block to a size link.
		/// The text is translated iff translate is true and automatically resized.
		/// </summary>
		/// <param name="text">The text to be displayed.</param>
		/// <param name="font">The text font.</param>
		/// <param name="translate">Whether to translate the text.</param>
		/// <param name="sizeLink">The size link the block shall be added to.</param>
		/// <returns>The identity of the added text block.</returns>
		protected TextBlock AddText(string text, Font font, bool translate, SizeLink sizeLink)
		{
			TextBlock ctrl = CreateText(text, translate);
			ctrl.Font = font;
			Add((DialogControl)ctrl, sizeLink);
			return ctrl;
		}
		
		/// <summary>
		/// Sets KeyText when translate is true and Text otherwise, so the text is either looked up
		/// as a key or shown as given.
		/// </summary>
		private TextBlock CreateText(string text, bool translate)
		{
			TextBlock ctrl = new TextBlock();
			ctrl.AutoSize = true;
			ctrl.HorizontalAlignment = StringAlignment.Near;
			ctrl.VerticalAlignment = StringAlignment.Near;
			if (translate) {
				ctrl.KeyText = text;
			} else {
				ctrl.Text = text;
			}
			return ctrl;
		}


		/// <summary>
		/// Marker for a container.
		/// Used as return value for methods like <see cref="DialogBuilderControl.NewRow()" />.
		/// Closes the current container when disposed.
		/// </summary>
		protected struct DisposeMarker : IDisposable
		{
			/// <summary>
			/// Left null by the default struct constructor, so disposing a default(DisposeMarker)
			/// throws.
			/// </summary>
			DialogBuilderControl mBuilder;
			
			/// <summary>
			/// Initializes a new instance of the <see cref="DisposeMarker" /> struct.
			/// </summary>
			/// <param name="builder">The <see cref="DialogBuilderControl" />.</param>
			/// <exception cref="ArgumentNullException"><paramref name="builder" /> is <c>null</c>.</exception>
			public DisposeMarker(DialogBuilderControl builder)
			{
				if (builder == null)
					throw new ArgumentNullException("builder");
				mBuilder = builder;
			}
			
			/// <summary>
			/// Closes the current container.
			/// </summary>
			public void Dispose()
			{
				// Closes whichever container is innermost at that moment, not the one this marker
				// was made for, so nested using blocks must close in order.
				mBuilder.CloseContainer();
			}
		}
	}
}
