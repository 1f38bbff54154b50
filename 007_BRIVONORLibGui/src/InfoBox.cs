/*
 * Draws a panel of name/value rows: an optional title with an underline, then one row per visible
 * item, with the name in a left column and the value starting in a second column. GetBlockSizes
 * measures every visible item to get the name column width and the total row height.
 * GetPreferredSize and DrawItems both use it, so the measured layout and the painted layout agree.
 * OnPaint resets the shared vertical cursor mDrawingY, then calls DrawTitle and then DrawItems,
 * and each advances the cursor past what it drew. The item list's insert, remove and clearing
 * events hook or unhook each item's change events, and every change only repaints the control.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using BRIVONOR.Lib.Collections;
using BRIVONOR.Lib.Gui.Drawing;

namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Displays a nice box with your chosen information on it.
    /// </summary>
    public class InfoBox : DialogControl
    {
        #region Member variables
        /// <summary>
        /// Title string; null or empty means no title, underline or gap is drawn or counted in the
        /// preferred size.
        /// </summary>
        private string mTitleText;
        /// <summary>
        /// Pen width of the underline in pixels; zero hides the line but keeps the title and the
        /// gap below it.
        /// </summary>
        private int mTitleLineWidth;
        private Color mTitleLineColor;

        /// <summary>
        /// Observable list whose notifications keep the per-item event subscriptions in step with
        /// its contents.
        /// </summary>
        private NotificationList<InfoBoxItem> mItems;

        /// <summary>
        /// Vertical pixels added below a shown title (and its line), before the first row.
        /// </summary>
        private int mSpaceBetweenTitleLineAndItems;
        /// <summary>
        /// Horizontal pixels between the widest name column and the start of values in rows that
        /// show both parts.
        /// </summary>
        private int mMinimumSpaceBetweenNamesAndValues;

        /// <summary>
        /// Vertical drawing cursor shared by DrawTitle and DrawItems within one paint; it only has
        /// meaning during OnPaint, which resets it to zero first.
        /// </summary>
        private int mDrawingY;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public InfoBox()
        {
		    Padding = new Padding(4, 4, 4, 4);
		    BackColor = Styles.BRIVONORColor.Grey1;
		    BorderWidth = 0;

            mTitleText             = null;
            // The control Font is used only for the title, through ScaledFont; item texts use each
            // item's own Name and Value fonts.
            Font = Styles.BRIVONORFont.Bold.XXL;
            ForeColor = Styles.BRIVONORColor.Black;
            mTitleLineWidth           = 1;
            mTitleLineColor           = Styles.BRIVONORColor.Black;

            mSpaceBetweenTitleLineAndItems    = 5;
            mMinimumSpaceBetweenNamesAndValues = 10;

            // The handlers are attached in the constructor before any item can be added, so every
            // inserted item receives its change subscriptions.
            mItems = new NotificationList<InfoBoxItem>();
            mItems.ItemInserted += new EventHandler<ItemInsertedArgs<InfoBoxItem>>(EH_ItemInserted);
            mItems.ItemRemoved  += new EventHandler<ItemRemovedArgs<InfoBoxItem>>(EH_ItemRemoved);
            mItems.Clearing     += new EventHandler(EH_ItemsClearing);
        }
        #endregion

        /// <summary>
        /// The text to draw as a title, above the line.
        /// </summary>
        public string TitleText
        {
            get {
                return mTitleText;
            }
            set {
                // The event and the repaint happen only when Helper.SetString reports that the
                // stored text changed.
                if (Helper.SetString(ref mTitleText, value)) {
                    OnTitleTextChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The color of the line below the title.
        /// </summary>
        public Color TitleLineColor
        {
            get {
                return mTitleLineColor;
            }
            set {
                // Assigning an equal color raises no event and causes no repaint.
                if (!mTitleLineColor.Equals(value)) {
                    mTitleLineColor = value;
                    OnTitleLineColorChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The width of the line below the title.
        /// </summary>
        public int TitleLineWidth
        {
            get {
                return mTitleLineWidth;
            }
            set {
                // Negative widths are rejected; zero is allowed and suppresses the underline in
                // both painting and the preferred size.
                if (value < 0) {
                    throw new ArgumentException("Value cannot be less than 0.");
                }
                // An unchanged value raises no event and causes no repaint, as in the other
                // property setters.
                if (mTitleLineWidth != value) {
                    mTitleLineWidth = value;
                    OnTitleLineWidthChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The amount of pixels between the title line and the first item.
        /// </summary>
        public int SpaceBetweenTitleLineAndItems
        {
            get {
                return mSpaceBetweenTitleLineAndItems;
            }
            set {
                // Negative spacing is rejected; zero places the first row directly below the title
                // or its line.
                if (value < 0) {
                    throw new ArgumentException("Value cannot be less than 0.");
                }
                if (mSpaceBetweenTitleLineAndItems != value) {
                    mSpaceBetweenTitleLineAndItems = value;
                    OnSpaceBetweenTitleLineAndItemsChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The minimum amount of space between names and values.
        /// </summary>
        public int MinimumSpaceBetweenNamesAndValues
        {
            get {
                return mMinimumSpaceBetweenNamesAndValues;
            }
            set {
                // Negative spacing is rejected; zero lets values start right at the end of the
                // widest name column.
                if (value < 0) {
                    throw new ArgumentException("Value cannot be less than 0.");
                }
                if (mMinimumSpaceBetweenNamesAndValues != value) {
                    mMinimumSpaceBetweenNamesAndValues = value;
                    OnMinimumSpaceBetweenNamesAndValuesChanged(EventArgs.Empty);
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The collection of items.
        /// </summary>
        public ICollection<InfoBoxItem> Items
        {
            // The list is exposed only as ICollection, so every add, remove or clear still goes
            // through its notifications, which hook item events and repaint.
            get {
                return mItems;
            }
        }

        /// <summary>
        /// Called, when a new InfoBoxItem has been inserted into the InfoBoxItem
        /// collection of this object.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_ItemInserted(object sender, ItemInsertedArgs<InfoBoxItem> e)
        {
            // Subscribing lets later edits of the item's text, font, color, margin, visibility,
            // enabled state or line count repaint the box.
            RegisterInfoBoxItemEvents(e.Item);
            Invalidate();
        }

        /// <summary>
        /// Called, when a new InfoBoxItem has been removed from the collection
        /// of InfoBoxItems of this object.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_ItemRemoved(object sender, ItemRemovedArgs<InfoBoxItem> e)
        {
            // Unhooking stops a removed item from triggering further repaints of this control.
            UnregisterInfoBoxItemEvents(e.Item);
            Invalidate();
        }

        /// <summary>
        /// Called, when the collection of InfoBoxItems of this object will be cleared.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_ItemsClearing(object sender, EventArgs e)
        {
            // This runs before the list is emptied, so the items can still be enumerated and each
            // one unhooked.
            foreach (InfoBoxItem item in mItems) {
                UnregisterInfoBoxItemEvents(item);
            }

            Invalidate();
        }

        /// <summary>
        /// Called, when one of the properties of an InfoBoxItem has been changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_ItemPropertyChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Returns the preferred size of this object.
        /// </summary>
        /// <returns>The preferred size of this object.</returns>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // The height adds up the title text, the title line and the item blocks, and the width
            // is the larger of the title and the name plus gap plus value width.
            // SpaceBetweenTitleLineAndItems is added below a shown title, as painting does.
            Size size = new Size();

            // A temporary Graphics measures text with the same metrics as painting and is disposed
            // right after measuring.
            using (Graphics grfx = CreateGraphics()) {
                if (mTitleText != null && mTitleText.Length > 0) {
                    SizeF titleSize = grfx.MeasureString(mTitleText, ScaledFont);
                    size.Width  = Math.Max(size.Width, (int) Math.Ceiling(titleSize.Width));
                    size.Height += (int) Math.Ceiling(titleSize.Height);
                    if (mTitleLineWidth > 0) {
                        size.Height += mTitleLineWidth;
                    }
                    size.Height += mSpaceBetweenTitleLineAndItems;
                }

                Size nameSize, valueSize;
                GetBlockSizes(out nameSize, out valueSize);
                // For example, a name column of 60, a gap of 10 and a value column of 80 give a
                // width of 150, unless the title is wider.
                size.Width  = Math.Max(size.Width, nameSize.Width + mMinimumSpaceBetweenNamesAndValues + valueSize.Width);
                size.Height += nameSize.Height;
            }

            // Adds the non-client area so that the result covers the whole control, not just the
            // drawn content.
            size += GetNonClientArea().Size;

            return size;
        }

        /// <summary>
        /// Paints the control.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grfx = e.Graphics;

            // The drawing steps switch SmoothingMode back and forth, so the caller's mode is saved
            // here and restored after both steps.
            System.Drawing.Drawing2D.SmoothingMode prevSmoothMode = grfx.SmoothingMode;

            // The order matters: DrawTitle moves mDrawingY below the title, the line and the gap,
            // and DrawItems starts from there.
            mDrawingY = 0;
            DrawTitle(grfx);
            DrawItems(grfx);

            grfx.SmoothingMode = prevSmoothMode;

            base.OnPaint(e);
        }

        /// <summary>
        /// Draws the title.
        /// </summary>
        /// <param name="grfx">The Graphics object to use for drawing.</param>
        private void DrawTitle(Graphics grfx)
        {
            if (mTitleText != null && mTitleText.Length > 0) {
                SizeF titleSize = grfx.MeasureString(mTitleText, ScaledFont);
                using (Brush fgBrush = new SolidBrush(ForeColor)) {
                    grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                    // The title is drawn at the left edge, at the current cursor height.
                    grfx.DrawString(mTitleText, ScaledFont, fgBrush, 0, mDrawingY);
                }

                // The cursor moves by the title height rounded up, which matches the amount
                // GetPreferredSize reserves.
                mDrawingY += (int) Math.Ceiling(titleSize.Height);

                if (mTitleLineWidth > 0) {
                    float x1, x2, y1, y2;

                    x1 = 0;
                    y1 = mDrawingY;
                    // The underline runs from the left edge to 20 pixels short of the right client
                    // edge.
                    x2 = ClientSize.Width - 20;
                    y2 = mDrawingY;

                    using (Pen pen = new Pen(mTitleLineColor, mTitleLineWidth)) {
                        grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.None;
                        grfx.DrawLine(pen, x1, y1, x2, y2);
                    }

                    // The cursor moves by the pen width so the gap is measured from below the
                    // line.
                    mDrawingY += mTitleLineWidth;
                }

                mDrawingY += mSpaceBetweenTitleLineAndItems;
            }
        }

        /// <summary>
        /// Draws the items.
        /// </summary>
        /// <param name="grfx">The Graphics object to use for drawing.</param>
        private void DrawItems(Graphics grfx)
        {
            float x, xw;

            Size widthName, widthValue;
            // Column sizes come from the same measuring pass that GetPreferredSize uses; here only
            // widthName.Width is used, to place the values of rows that show both parts.
            GetBlockSizes(out widthName, out widthValue);

            // Holds the bottom margin of the last drawn row; it starts empty, so the first row
            // uses only its own top margin.
            Padding prevMargin = Padding.Empty;
            foreach (InfoBoxItem item in mItems) {
                // Items that show neither name nor value take no space and leave prevMargin
                // unchanged.
                if (item.ShowName || item.ShowValue) {
                    StringFormat format = new StringFormat();
                    // Both branches align text to the top left; single-line items also get NoWrap,
                    // so long text is cut off at the rectangle instead of wrapping to a second
                    // line.
                    if (item.Lines > 1) {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                    }
                    else {
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        format.FormatFlags = StringFormatFlags.NoWrap;
                    }

                    int lineHeight = 0;
	                SizeF nameSize = SizeF.Empty;
                    if (item.ShowName) {
                        nameSize = grfx.MeasureString(item.Name.Text, item.Name.GetScaledFont(ScaleFactor));
                        nameSize.Width += item.Margin.Left;
                        // The height is at least that of a sample line in the same font, so empty
                        // or short text does not shrink the row.
                        nameSize.Height = Math.Max(nameSize.Height, grfx.MeasureString("Xg", item.Name.GetScaledFont(ScaleFactor)).Height);
                    }
	                SizeF valueSize = SizeF.Empty;
                    if (item.ShowValue) {
                        valueSize = grfx.MeasureString(item.Value.Text, item.Value.GetScaledFont(ScaleFactor));
                        valueSize.Width += item.Margin.Right;
                        valueSize.Height = Math.Max(valueSize.Height, grfx.MeasureString("Xg", item.Value.GetScaledFont(ScaleFactor)).Height);
                    }
                    // The height scales with the line count: a 15.3 px line with Lines set to 3
                    // gives 45.9, rounded up to 46 below.
                    nameSize.Height *= item.Lines;
                    valueSize.Height *= item.Lines;
                    // Rounding up here matches GetBlockSizes, so painted rows add up to the height
                    // that was measured.
                    nameSize.Width = (float) Math.Ceiling(nameSize.Width);
                    nameSize.Height = (float) Math.Ceiling(nameSize.Height);
                    valueSize.Width = (float) Math.Ceiling(valueSize.Width);
                    valueSize.Height = (float) Math.Ceiling(valueSize.Height);
                    lineHeight = Math.Max(lineHeight, (int) nameSize.Height);
                    lineHeight = Math.Max(lineHeight, (int) valueSize.Height);

                    // Adjacent margins collapse: the gap between rows is the larger of the
                    // previous bottom margin and this top margin, so 3 and 5 give 5, not 8.
                    mDrawingY += Math.Max(prevMargin.Bottom, item.Margin.Top);
                    if (item.ShowName) {
                        if (item.ShowValue) {
                            x = item.Margin.Left;
                            // With both parts shown, the name box spans the shared name column,
                            // whose width already includes the left margin.
                            xw = widthName.Width;
                        }
                        else {
                            x = item.Margin.Left;
                            // A name shown alone may use the full client width minus both
                            // horizontal margins.
                            xw = ClientSize.Width - item.Margin.Horizontal;
                        }

                        // Disabled items draw their text in a greyed, dimmed version of its color.
                        Color nameColor = item.Enabled ? item.Name.Color : item.Name.Color.ToGrey().Dim();
                        using (Brush nameBrush = new SolidBrush(nameColor)) {
                            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            RectangleF nameRect = new RectangleF(x, mDrawingY, xw, lineHeight);
                            grfx.DrawString(item.Name.Text, item.Name.GetScaledFont(ScaleFactor), nameBrush, nameRect, format);
                        }
                    }

                    if (item.ShowValue) {
                        if (item.ShowName) {
                            // Values in two-part rows start after the widest name plus the minimum
                            // gap, so they line up: a name column of 60 and a gap of 10 put every
                            // value at x 70.
                            x = widthName.Width + mMinimumSpaceBetweenNamesAndValues;
                            xw = ClientSize.Width - x - item.Margin.Right;
                        }
                        else {
                            x = item.Margin.Left;
                            xw = ClientSize.Width - item.Margin.Horizontal;
                        }

                        Color valueColor = item.Enabled ? item.Value.Color : item.Value.Color.ToGrey().Dim();
                        using (Brush valueBrush = new SolidBrush(valueColor)) {
                            grfx.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                            RectangleF valueRect = new RectangleF(x, mDrawingY, xw, lineHeight);
                            grfx.DrawString(item.Value.Text, item.Value.GetScaledFont(ScaleFactor), valueBrush, valueRect, format);
                        }
                    }

                    // The cursor advances by the row height only; the bottom margin is applied
                    // before the next visible row through prevMargin.
                    mDrawingY += lineHeight;
                    prevMargin = item.Margin;
                }
            }
        }

        /// <summary>
        /// Raises the TitleTextChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTitleTextChanged(EventArgs e)
        {
            // These raisers are virtual so that subclasses can add behaviour; the null check skips
            // raising the event when nothing is subscribed.
            if (TitleTextChanged != null) {
                TitleTextChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the TitleLineColorChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTitleLineColorChanged(EventArgs e)
        {
            if (TitleLineColorChanged != null) {
                TitleLineColorChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the TitleLineWidthChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnTitleLineWidthChanged(EventArgs e)
        {
            if (TitleLineWidthChanged != null) {
                TitleLineWidthChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the SpaceBetweenTitleLineAndItemsChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnSpaceBetweenTitleLineAndItemsChanged(EventArgs e)
        {
            if (SpaceBetweenTitleLineAndItemsChanged != null) {
                SpaceBetweenTitleLineAndItemsChanged(this, e);
            }
        }

        /// <summary>
        /// Raises the MinimumSpaceBetweenNamesAndValuesChanged event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnMinimumSpaceBetweenNamesAndValuesChanged(EventArgs e)
        {
            if (MinimumSpaceBetweenNamesAndValuesChanged != null) {
                MinimumSpaceBetweenNamesAndValuesChanged(this, e);
            }
        }

        /// <summary>
        /// Each event is raised by its property setter, only after the value has actually changed.
        /// </summary>
        public event EventHandler TitleTextChanged;
        public event EventHandler TitleLineColorChanged;
        public event EventHandler TitleLineWidthChanged;
        public event EventHandler SpaceBetweenTitleLineAndItemsChanged;
        public event EventHandler MinimumSpaceBetweenNamesAndValuesChanged;

        /// <summary>
        /// Registers this object for events of the specified InfoBoxItem.
        /// </summary>
        /// <param name="item">The InfoBoxItem for which to register.</param>
        private void RegisterInfoBoxItemEvents(InfoBoxItem item)
        {
            // One handler serves every subscription because any change only needs a repaint; Name
            // and Value are subscribed separately because their text, font and color change
            // independently.
            item.MarginChanged   += new EventHandler(EH_ItemPropertyChanged);
            item.ShowNameChanged += new EventHandler(EH_ItemPropertyChanged);
            item.ShowValueChanged += new EventHandler(EH_ItemPropertyChanged);
            item.EnabledChanged  += new EventHandler(EH_ItemPropertyChanged);
            item.LinesChanged    += new EventHandler(EH_ItemPropertyChanged);

            item.Name.TextChanged += new EventHandler(EH_ItemPropertyChanged);
            item.Name.FontChanged += new EventHandler(EH_ItemPropertyChanged);
            item.Name.ColorChanged += new EventHandler(EH_ItemPropertyChanged);
            item.Value.TextChanged += new EventHandler(EH_ItemPropertyChanged);
            item.Value.FontChanged += new EventHandler(EH_ItemPropertyChanged);
            item.Value.ColorChanged += new EventHandler(EH_ItemPropertyChanged);
        }

        /// <summary>
        /// Unregisters this object from the events of the specified InfoBoxItem.
        /// </summary>
        /// <param name="item">The InfoBoxItem from which to unregister.</param>
        private void UnregisterInfoBoxItemEvents(InfoBoxItem item)
        {
            // Removing with a newly created delegate works because delegates compare equal by
            // target and method, so the matching subscription is removed.
            item.MarginChanged   -= new EventHandler(EH_ItemPropertyChanged);
            item.ShowNameChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.ShowValueChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.EnabledChanged  -= new EventHandler(EH_ItemPropertyChanged);
            item.LinesChanged    -= new EventHandler(EH_ItemPropertyChanged);

            item.Name.TextChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.Name.FontChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.Name.ColorChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.Value.TextChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.Value.FontChanged -= new EventHandler(EH_ItemPropertyChanged);
            item.Value.ColorChanged -= new EventHandler(EH_ItemPropertyChanged);
        }

        /// <summary>
        /// Returns the sizes of the blocks.
        /// </summary>
        /// <param name="name">Size of the name block.</param>
        /// <param name="value">Size of the value block.</param>
        private void GetBlockSizes(out Size name, out Size value)
        {
            // Width holds the widest measured part among rows that show both name and value;
            // Height keeps a running total of row heights plus collapsed margins, so both blocks
            // end with the same Height.
            Size widthName = new Size();
            Size widthValue = new Size();

            Padding prevMargin = Padding.Empty;
            int lDimX, lDimY, lineHeight;
            using (Graphics grfx = CreateGraphics()) {
                foreach (InfoBoxItem item in mItems) {
                    if (item.ShowName || item.ShowValue) {
                        SizeF nameSize = SizeF.Empty;
                        if (item.ShowName) {
                            nameSize = grfx.MeasureString(item.Name.Text, item.Name.GetScaledFont(ScaleFactor));
                            nameSize.Width += item.Margin.Left;
                            nameSize.Height = Math.Max(nameSize.Height, grfx.MeasureString("Xg", item.Name.GetScaledFont(ScaleFactor)).Height);
                        }
                        SizeF valueSize = SizeF.Empty;
                        if (item.ShowValue) {
                            valueSize = grfx.MeasureString(item.Value.Text, item.Value.GetScaledFont(ScaleFactor));
                            valueSize.Width += item.Margin.Right;
                            valueSize.Height = Math.Max(valueSize.Height, grfx.MeasureString("Xg", item.Value.GetScaledFont(ScaleFactor)).Height);
                        }
                        nameSize.Height *= item.Lines;
                        valueSize.Height *= item.Lines;
                        nameSize.Width = (float) ((int) Math.Ceiling(nameSize.Width));
                        nameSize.Height = (float) ((int) Math.Ceiling(nameSize.Height));
                        valueSize.Width = (float) ((int) Math.Ceiling(valueSize.Width));
                        valueSize.Height = (float) ((int) Math.Ceiling(valueSize.Height));

                        lineHeight = (int) Math.Max(nameSize.Height, valueSize.Height);
                        // For example, row heights of 12 and 14, with margins top 2 and bottom 3
                        // on the first row and top 5 and bottom 1 on the second, add up to 14 and
                        // then 19.
                        lineHeight += Math.Max(prevMargin.Bottom, item.Margin.Top);
                        // Only two-part rows widen the columns; a row with a single part spans the
                        // full width in DrawItems and must not push the value column to the right.
                        widthName.Width = item.ShowName && item.ShowValue ? Math.Max(widthName.Width, (int) nameSize.Width) : widthName.Width;
                        widthName.Height += lineHeight;
                        widthValue.Width = item.ShowName && item.ShowValue ? Math.Max(widthValue.Width, (int) valueSize.Width) : widthValue.Width;
                        widthValue.Height += lineHeight;

                        prevMargin = item.Margin;
                    }
                }
            }
            // The last visible row's bottom margin is added once, completing the example above at
            // 34; with no visible items both heights stay 0.
            widthName.Height += prevMargin.Bottom;
            widthValue.Height += prevMargin.Bottom;

            lDimX = widthName.Width;
            lDimY = widthName.Height;
            name = new Size(lDimX, lDimY);
            lDimX = widthValue.Width;
            lDimY = widthValue.Height;
            value = new Size(lDimX, lDimY);
        }
    }
}
