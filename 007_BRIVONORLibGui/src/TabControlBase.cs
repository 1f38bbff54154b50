/*
 * Draws and manages a tab strip in the non-client area of a dialog control, while the tab pages
 * themselves are child controls in the client area. TabControlBase holds the pages in a
 * notification list and tracks the active page. It docks each inserted page and keeps only the
 * active one visible. It hands both sizing (GetPreferredTabRegionSize, GetNcArea) and painting
 * (NcPaint) to a pluggable Style. Each style measures every tab, lays the headers out left to
 * right, and stores each header rectangle in TabPage.TabRect while painting, and OnNcLButtonDown
 * hit-tests clicks against those rectangles. Styles reach the control's private list and active
 * page through mTabControl, which must be assigned before any sizing or painting call.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BRIVONOR.Lib.Collections;
using BRIVONOR.Lib.Gui.Styles;
using System.Drawing.Drawing2D;

namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Dialog control whose tab headers are drawn by a Style in the non-client band above the
    /// pages; the page controls fill the remaining client area.
    /// </summary>
    public class TabControlBase : DialogControl
    {
        #region Styles

        /// <summary>
        /// Base for tab strip renderers. A derived style reports the size of its header strip and
        /// paints it, and the default non-client padding reserves that strip's height on top only.
        /// </summary>
        public abstract class Style:
            IDisposable
        {
            #region Abstract Methods

            /// <summary>
            /// Returns the combined size of all headers placed side by side, including offsets. The
            /// overrides below ignore scale and measure text with the control's ScaledFont instead.
            /// </summary>
            public abstract Size GetPreferredTabRegionSize(float scale);

            /// <summary>
            /// Paints every header into the non-client graphics; it is called from
            /// TabControlBase.OnNcPaint after the base non-client painting.
            /// </summary>
            public abstract void NcPaint(Graphics grfx);

            #endregion

            #region Constructor

            public Style()
            {
            }

            #endregion

            #region IDisposable Member

            /// <summary>
            /// Empty, so derived styles can release their own resources; the styles below add none.
            /// </summary>
            public virtual void Dispose()
            {
            }

            #endregion

            #region Properties

            /// <summary>
            /// The control whose tabs are measured and painted. Sizing and painting dereference it
            /// without a null check, so it must be assigned first; the property setters check for
            /// null before invalidating.
            /// </summary>
            public TabControlBase AssociatedTabControl
            {
                get { return mTabControl; }
                set { mTabControl = value; }
            }

            #endregion

            #region Methods

            /// <summary>
            /// Only a top band as tall as the preferred tab region is reserved; the left, right and
            /// bottom padding stay zero.
            /// </summary>
            public virtual Padding GetNcArea(float scale)
            {
                Size nc = GetPreferredTabRegionSize(scale);
                return new Padding(0, nc.Height, 0, 0);
            }

            #endregion

            #region Protected Data

            /// <summary>
            /// Gives the nested styles direct access to the control's private tab list and active
            /// page.
            /// </summary>
            protected TabControlBase mTabControl;

            #endregion
        }

        /// <summary>
        /// Classic folder tabs: rectangular headers with a border, an optional shadow, a solid or
        /// gradient fill for inactive tabs, and an outline that joins the active tab to a frame
        /// around the page area. Each appearance property repaints the non-client area and raises
        /// its own change event.
        /// </summary>
        public class NormalStyle:
            Style
        {
            #region Events
            
            /// <summary>
            /// Each event in this group is raised by the matching property setter, and only when
            /// the value actually changes, after the owning control's non-client area has been
            /// invalidated.
            /// </summary>
            public event EventHandler TabOffsetChanged;

            public event EventHandler TabAlignmentChanged;

            public event EventHandler InactiveTabColorStyleChanged;

            public event EventHandler TabDistanceChanged;

            public event EventHandler DummyTabSizeChanged;

            public event EventHandler DistanceBetweenIconAndTextChanged;

            public event EventHandler TabBorderMarginChanged;

            public event EventHandler TabBorderColorChanged;

            public event EventHandler TabBorderWidthChanged;

            public event EventHandler TabShadowColorChanged;

            public event EventHandler TabShadowWidthChanged;

            public event EventHandler InactiveTabTopColorChanged;

            public event EventHandler InactiveTabBottomColorChanged;

            #endregion

            #region Constructor

            /// <summary>
            /// Copies the readonly defaults into the mutable fields. TabDistance starts at 0
            /// because mDefaultTabDistance has no initializer.
            /// </summary>
            public NormalStyle()
            {
                mTabOffset = mDefaultTabOffset;
                mTabAlignment = mDefaultTabAlignment;
                mInactiveTabColorStyle = mDefaultInactiveTabColorStyle;
                mTabDistance = mDefaultTabDistance;
                mDummyTabSize = mDefaultDummyTabSize;
                mDistanceBetweenIconAndText = mDefaultDistanceBetweenIconAndText;
                mTabBorderMargin = mDefaultTabBorderMargin;
                mTabBorderColor = mDefaultTabBorderColor;
                mTabBorderWidth = mDefaultTabBorderWidth;
                mTabShadowColor = mDefaultTabShadowColor;
                mTabShadowWidth = mDefaultTabShadowWidth;
                mInactiveTabTopColor = mDefaultInactiveTabTopColor;
                mInactiveTabBottomColor = mDefaultInactiveTabBottomColor;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Shifts the whole strip. X and Y are added to the preferred region size and to the
            /// paint origin, except that Right alignment subtracts X instead.
            /// </summary>
            public Point TabOffset
            {
                get { return mTabOffset; }
                set
                {
                    if (mTabOffset != value)
                    {
                        mTabOffset = value;
                        OnTabOffsetChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Selects the starting x in NcPaint. Left and Fill start at the left edge, Center adds
            /// half the leftover width, and Right adds all of it. Fill also spreads the leftover
            /// width over the tabs.
            /// </summary>
            public TabAlignment TabAlignment
            {
                get { return mTabAlignment; }
                set
                {
                    if (mTabAlignment != value)
                    {
                        mTabAlignment = value;
                        OnTabAlignmentChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Fill used for tabs that are not active. The active tab always uses its page's
            /// BackColor, whatever this is set to.
            /// </summary>
            public TabColorStyle InactiveTabColorStyle
            {
                get { return mInactiveTabColorStyle; }
                set
                {
                    if (mInactiveTabColorStyle != value)
                    {
                        mInactiveTabColorStyle = value;
                        OnInactiveTabColorStyleChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Gap in pixels between neighbouring headers. The shadow strips in DrawTabBorder are
            /// drawn only when this is 0, that is, when the headers touch.
            /// </summary>
            public int TabDistance
            {
                get { return mTabDistance; }
                set
                {
                    if (mTabDistance != value)
                    {
                        mTabDistance = value;
                        OnTabDistanceChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Content size used when a tab measures to no width, so a tab with no icon and no
            /// measurable text still gets a visible, clickable header.
            /// </summary>
            public Size DummyTabSize
            {
                get { return mDummyTabSize; }
                set
                {
                    if (mDummyTabSize != value)
                    {
                        mDummyTabSize = value;
                        OnDummyTabSizeChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Space between the content and the border inside each header. Its Horizontal and
            /// Vertical sums are added to every header's width and height.
            /// </summary>
            public Padding TabBorderMargin
            {
                get { return mTabBorderMargin; }
                set
                {
                    if (mTabBorderMargin != value)
                    {
                        mTabBorderMargin = value;
                        OnTabBorderMarginChanged(EventArgs.Empty);
                    }
                }
            }

            public Color TabBorderColor
            {
                get { return mTabBorderColor; }
                set
                {
                    if (mTabBorderColor != value)
                    {
                        mTabBorderColor = value;
                        OnTabBorderColorChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Pen width for the header outlines, and the left, right and bottom padding in
            /// GetNcArea. At 0 no border of any kind is drawn; at 1, rectangles are shrunk by a
            /// pixel to keep the outline inside.
            /// </summary>
            public int TabBorderWidth
            {
                get { return mTabBorderWidth; }
                set
                {
                    if (mTabBorderWidth != value)
                    {
                        mTabBorderWidth = value;
                        OnTabBorderWidthChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Gap added to the measured width between the icon and the text. It is added only when
            /// the measured text has a positive width and height.
            /// </summary>
            public int DistanceBetweenIconAndText
            {
                get { return mDistanceBetweenIconAndText; }
                set
                {
                    if (mDistanceBetweenIconAndText != value)
                    {
                        mDistanceBetweenIconAndText = value;
                        OnDistanceBetweenIconAndTextChanged(EventArgs.Empty);
                    }
                }
            }

            public Color TabShadowColor
            {
                get { return mTabShadowColor; }
                set
                {
                    if (mTabShadowColor != value)
                    {
                        mTabShadowColor = value;
                        OnTabShadowColorChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Thickness of the shadow strips. It is also added once to every header's width and
            /// height, whether or not shadows are drawn.
            /// </summary>
            public int TabShadowWidth
            {
                get { return mTabShadowWidth; }
                set
                {
                    if (mTabShadowWidth != value)
                    {
                        mTabShadowWidth = value;
                        OnTabShadowWidthChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// Start color of the Gradient fill, and the only color used by the Solid fill.
            /// </summary>
            public Color InactiveTabTopColor
            {
                get { return mInactiveTabTopColor; }
                set
                {
                    if (mInactiveTabTopColor != value)
                    {
                        mInactiveTabTopColor = value;
                        OnInactiveTabTopColorChanged(EventArgs.Empty);
                    }
                }
            }

            /// <summary>
            /// End color of the Gradient fill; the Solid and TabPageBackColor fills ignore it.
            /// </summary>
            public Color InactiveTabBottomColor
            {
                get { return mInactiveTabBottomColor; }
                set
                {
                    if (mInactiveTabBottomColor != value)
                    {
                        mInactiveTabBottomColor = value;
                        OnInactiveTabBottomColorChanged(EventArgs.Empty);
                    }
                }
            }

            #endregion

            #region Static Constant Data

            /// <summary>
            /// Has no initializer, so it stays 0, which makes touching tabs with shadows the
            /// default.
            /// </summary>
            readonly int mDefaultTabDistance;
            readonly Point mDefaultTabOffset = new Point(0, 0);
            readonly TabAlignment mDefaultTabAlignment = TabAlignment.Fill;
            readonly TabColorStyle mDefaultInactiveTabColorStyle = TabColorStyle.Gradient;
            /// <summary>
            /// Fallback content size for tabs with nothing to measure.
            /// </summary>
            readonly Size mDefaultDummyTabSize = new Size(50, 50);
            readonly int mDefaultDistanceBetweenIconAndText = 5;
            readonly Padding mDefaultTabBorderMargin = new Padding(5, 5, 5, 5);
            readonly Color mDefaultTabBorderColor = BRIVONORColor.Black; 
            readonly int mDefaultTabBorderWidth = 1;
            readonly Color mDefaultTabShadowColor = BRIVONORColor.Grey3;
            readonly int mDefaultTabShadowWidth = 1;
            readonly Color mDefaultInactiveTabTopColor = BRIVONORColor.Grey1; 
            readonly Color mDefaultInactiveTabBottomColor = BRIVONORColor.Grey2;

            #endregion

            #region Methods

            /// <summary>
            /// Finds the shared content height, sums the bordered header widths with one gap
            /// between each pair, and adds the offset. Example with defaults (margin 5, border 1,
            /// shadow 1, gap 0): contents 60 by 16 and 80 by 20 give commonHeight 20. Both headers
            /// are 20+10+2+1 = 33 high, and they are 73 and 93 wide, so the result is 166 by 33.
            /// </summary>
            public override Size GetPreferredTabRegionSize(float scale)
            {
                // 1. determine the preferred height of each tab page
                # region determine common height of each tab
                
                Size prefTabSize = Size.Empty;
                // Tallest bare content among all tabs. Every header is padded up to it, so all
                // headers share one height.
                int commonHeight = 0;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithoutTabBorder(tab);
                    commonHeight = Math.Max(commonHeight, prefTabSize.Height);
                }

                # endregion

                // 2. determine the preferred size of each tab page based on the previously measured height

                # region determine preferred size

                prefTabSize = new Size(0, 0);
                SizeF tabSize;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    tabSize = GetPreferredTabSizeWithTabBorder(tab, commonHeight);
                    // Widths accumulate with a gap after every tab, and the trailing gap is
                    // removed below. Sizes are already whole numbers, so the ceiling only converts
                    // to int.
                    prefTabSize.Width += (int)Math.Ceiling(tabSize.Width);
                    prefTabSize.Height = Math.Max(prefTabSize.Height, (int)Math.Ceiling(tabSize.Height));
                    prefTabSize.Width += TabDistance;
                }

                # endregion

                // 3. determine the gap of each tab

                # region determine gap

                if (mTabControl.mTabs.Count > 0)
                {
                    // Takes back the gap counted after the last tab, so n tabs contribute n-1
                    // gaps. With no tabs the result is (0,0) plus the offset.
                    prefTabSize.Width -= TabDistance;
                }

                # endregion

                // 4. determine the preferred size of the non-client area

                #region determine preferred size of non-client area

                prefTabSize.Width += mTabOffset.X;
                prefTabSize.Height += mTabOffset.Y;

                #endregion

                // 5. return the preferred size of the tab region

                return prefTabSize;
            }

            /// <summary>
            /// Width is the icon width plus the gap plus the rounded-up text width. Height is the
            /// larger of the icon height and the text height. A new Graphics is created from the
            /// control on each call, so every measuring or painting pass creates one per tab.
            /// </summary>
            private Size GetPreferredTabSizeWithoutTabBorder(TabPage tab)
            {
                Size size = Size.Empty;

                if (tab.Icon != null)
                {
                    size.Width += tab.Icon.Width;
                    size.Height = Math.Max(size.Height, tab.Icon.Height);
                }

                if (tab.Text != null)
                {
                    // Text is measured with the control's ScaledFont, the same font NcPaint draws
                    // with, so the measured and drawn sizes agree.
                    using (Graphics grfx = mTabControl.CreateGraphics())
                    {
                        SizeF prefTextSize = grfx.MeasureString(tab.Text, mTabControl.ScaledFont);
                        if (prefTextSize.Width > 0 && prefTextSize.Height > 0)
                        {
                            size.Width += DistanceBetweenIconAndText;
                            size.Width += (int)Math.Ceiling(prefTextSize.Width);
                            size.Height = Math.Max(size.Height,
                                (int)Math.Ceiling(prefTextSize.Height));
                        }
                    }
                }

                // if width is less or equal zero, set it to dummy size
                if (size.Width <= 0)
                {
                    // Replaces both dimensions, so with the defaults a tab without an icon or
                    // measurable text is measured as 50 by 50.
                    size = DummyTabSize;
                }

                return size;
            }

            /// <summary>
            /// Bare content size grown to the shared height, then padded by the margin, two border
            /// widths and one shadow width.
            /// </summary>
            private Size GetPreferredTabSizeWithTabBorder(TabPage tab, int commonHeight)
            {
                Size prefSize = GetPreferredTabSizeWithoutTabBorder(tab);
                AddTabBorderSize(ref prefSize, commonHeight);
                return prefSize;
            }

            /// <summary>
            /// Example with defaults (margin 5 all round, border 1, shadow 1): content 40 by 16
            /// with commonHeight 20 becomes 40+10+2+1 = 53 wide and 20+10+2+1 = 33 high. The height
            /// is raised to commonHeight before padding, so all headers end up equal in height.
            /// </summary>
            private void AddTabBorderSize(ref Size tabSize, int commonHeight)
            {
                tabSize.Height = Math.Max(tabSize.Height, commonHeight);
                tabSize.Width = tabSize.Width + (TabBorderMargin.Horizontal + 2 * mTabBorderWidth + TabShadowWidth);
                tabSize.Height = tabSize.Height + (TabBorderMargin.Vertical + 2 * mTabBorderWidth + TabShadowWidth);
            }

            /// <summary>
            /// Reserves the tab region height on top and one border width on the left, right and
            /// bottom. The frame that DrawTabBorder draws along the edges of GetTabsRectangle
            /// therefore falls outside the client area.
            /// </summary>
            public override Padding GetNcArea(float scale)
            {
                Size tabSize = GetPreferredTabRegionSize(scale);
                int left = mTabBorderWidth;
                return new Padding(left, tabSize.Height, left, left);
            }

            /// <summary>
            /// Paints every tab in list order. The first pass finds the shared height, and the
            /// second finds the width left over after all headers. Each header is then placed by
            /// alignment, filled, given its icon and text, outlined, and has its rectangle stored
            /// in TabRect for hit testing.
            /// </summary>
            public override void NcPaint(Graphics grfx)
            {
                Rectangle innerNcRect = mTabControl.GetTabsRectangle();

                int commonHeight = 0;
                Size prefTabSize;
                foreach (TabPage page in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithoutTabBorder(page);
                    commonHeight = Math.Max(commonHeight, prefTabSize.Height);
                }

                // Each tab subtracts its width plus the gap minus one border width, because
                // neighbouring borders overlap by a column. Example: inner width 300, headers 73
                // and 93, gap 0, border 1: 300 − 72 − 92 = 136.
                int unusedWidth = innerNcRect.Width;
                foreach (TabPage page in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithTabBorder(page, commonHeight);
                    unusedWidth -= prefTabSize.Width + mTabDistance - mTabBorderWidth;
                }
                // The last tab has no right neighbour, so the gap and overlap counted for it are
                // undone. The net effect is that it subtracts its full width; in the example, 136
                // + 0 − 1 = 135.
                if (mTabControl.mTabs.Count > 0)
                {
                    unusedWidth += mTabDistance;
                    unusedWidth -= mTabBorderWidth;
                }
                // Clamped at zero, so neither the alignment shift nor the Fill extra goes negative
                // when the headers need more room than is available.
                unusedWidth = Math.Max(unusedWidth, 0);

                // Extra width per tab for Fill, rounded up. With 135 pixels spare and 2 tabs it is
                // 68; the running unusedWidth caps the last share, so the tabs get 68 and 67.
                int distribution = (int)Math.Ceiling((double)unusedWidth / (double)mTabControl.mTabs.Count);

                // Provisional origin; the alignment switch below sets it again for each supported
                // alignment.
                int x = innerNcRect.X + mTabOffset.X;
                int y = innerNcRect.Y + mTabOffset.Y;
                Rectangle iconRect;
                Rectangle tabRect;
                switch (TabAlignment)
                {
                    case TabAlignment.Left:
                    case TabAlignment.Fill:
                        x = innerNcRect.X + mTabOffset.X;
                        y = innerNcRect.Y + mTabOffset.Y;
                        break;

                    case TabAlignment.Center:
                        // Half the spare width on the left, so the remaining half is left over on
                        // the right; integer division drops an odd pixel.
                        x = innerNcRect.X + mTabOffset.X + unusedWidth / 2;
                        y = innerNcRect.Y + mTabOffset.Y;
                        break;

                    case TabAlignment.Right:
                        // The start is pushed right by all the spare width, so the strip ends at
                        // the right edge.
                        x = innerNcRect.X - mTabOffset.X + unusedWidth;
                        y = innerNcRect.Y + mTabOffset.Y;
                        break;

                    default:
                        // Any alignment value outside the four handled ones aborts painting with
                        // this exception.
                        throw new NotSupportedException("This tab alignment is not supported yet...");
                }
                iconRect = Rectangle.Empty;
                tabRect = Rectangle.Empty;
                bool hasIcon, hasText;
                Size prefTabHeaderSize;
                // Both sizes are recomputed for each tab, so the text is measured again here with
                // a fresh Graphics.
                for (int i = 0; i < mTabControl.mTabs.Count; i++)
                {
                    hasIcon = false;
                    hasText = false;
                    prefTabHeaderSize = GetPreferredTabSizeWithoutTabBorder(mTabControl.mTabs[i]);
                    prefTabSize = GetPreferredTabSizeWithTabBorder(mTabControl.mTabs[i], commonHeight);
                    Rectangle rect = new Rectangle();

                    TabPage tab = mTabControl.mTabs[i];
                    int diffWidth;
                    int diffHeight;
                    switch (this.TabAlignment)
                    {
                        case TabAlignment.Left:
                        case TabAlignment.Center:
                            rect.X = x;
                            rect.Y = y;
                            rect.Width = prefTabSize.Width;
                            rect.Height = prefTabSize.Height;
                            // Offsets that centre the bare content inside the bordered header.
                            // Integer division drops an odd pixel, so content can sit one pixel
                            // left of or above true centre.
                            diffWidth = (prefTabSize.Width - prefTabHeaderSize.Width) / 2;
                            diffHeight = (prefTabSize.Height - prefTabHeaderSize.Height) / 2;
                            break;

                        case TabAlignment.Right:
                            rect.X = x;
                            rect.Y = y;
                            rect.Width = prefTabSize.Width;
                            rect.Height = prefTabSize.Height;
                            diffWidth = (prefTabSize.Width - prefTabHeaderSize.Width) / 2;
                            diffHeight = (prefTabSize.Height - prefTabHeaderSize.Height) / 2;
                            break;

                        case TabAlignment.Fill:
                            // Takes the rounded-up share but never more than what is left, so the
                            // spare width is used up exactly and the last tab absorbs the
                            // rounding.
                            int value = Math.Min(unusedWidth, distribution);
                            rect.X = x;
                            rect.Y = y;
                            rect.Width = prefTabSize.Width + value;
                            rect.Height = prefTabSize.Height;
                            unusedWidth -= value;
                            // Centring uses the widened header, so the content stays centred in a
                            // stretched tab.
                            diffWidth = (prefTabSize.Width + value - prefTabHeaderSize.Width) / 2;
                            diffHeight = (prefTabSize.Height - prefTabHeaderSize.Height)/ 2;
                            break;

                        default:
                            throw new NotSupportedException("This tab alignment is not supported yet...");
                    }

                    // The background goes first, so the icon, text and border are drawn over it.
                    FillTabBackground(grfx, tab, rect);

                    #region Draw Icon and Text

                    if (tab.Icon != null)
                    {
                        hasIcon = true;
                        // Marking text as present as well keeps the dummy placeholder off any tab
                        // that has an icon, whatever its text is.
                        hasText = true;
                        iconRect.X = 0;
                        iconRect.Y = 0;
                        iconRect.Width = tab.Icon.Width;
                        iconRect.Height = tab.Icon.Height;

                        // Centres the icon vertically within the content height, which is taller
                        // than the icon when the text is taller.
                        int diffIconHeight = (prefTabHeaderSize.Height - tab.Icon.Height) / 2;

                        tabRect.X = x + diffWidth;
                        tabRect.Y = y + diffHeight + diffIconHeight;
                        tabRect.Width = tab.Icon.Width;
                        tabRect.Height = tab.Icon.Height;

                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        // The source rectangle is the whole image in pixels and the destination
                        // has the same size, so the icon is drawn unscaled.
                        grfx.DrawImage(tab.Icon, tabRect, iconRect, GraphicsUnit.Pixel);
                    }

                    if (tab.Text != null && tab.Text.Length > 0)
                    {
                        // Whitespace-only text counts as no text, so such a tab without an icon
                        // falls through to the placeholder.
                        hasText = !String.IsNullOrWhiteSpace(tab.Text);
                        if (hasText)
                        {
                            SizeF textSize = grfx.MeasureString(tab.Text, mTabControl.ScaledFont);
                            RectangleF textRect = new RectangleF();
                            textRect.X = x + diffWidth;
                            textRect.Y = y + diffHeight;
                            textRect.Width = textSize.Width;
                            // The text box takes the full content height, so the Center line
                            // alignment centres the text vertically, matching the icon.
                            textRect.Height = prefTabHeaderSize.Height;
                            if (tab.Icon != null)
                            {
                                // Text starts right after the icon's width.
                                textRect.X += tab.Icon.Width;
                            }

                            using (Brush brush = new SolidBrush(mTabControl.ForeColor))
                            {
                                StringFormat sf = new StringFormat();
                                sf.Alignment = StringAlignment.Near;
                                sf.LineAlignment = StringAlignment.Center;
                                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                                grfx.DrawString(tab.Text, mTabControl.ScaledFont, brush, textRect, sf);
                            }
                        }
                    }

                    // in the case of an empty tab we draw a dummy tab
                    if (hasIcon == false && hasText == false)
                    {
                        // The placeholder fills the content rectangle, which is DummyTabSize when
                        // the tab had no measurable content.
                        tabRect.X = rect.X + diffWidth;
                        tabRect.Y = rect.Y + diffHeight;
                        tabRect.Width = prefTabHeaderSize.Width;
                        tabRect.Height = prefTabHeaderSize.Height;

                        StringFormat sf = new StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;
                        // Draws the literal word "dummy" in red, centred in the placeholder area.
                        grfx.DrawString("dummy", BRIVONORFont.Bold.M, Brushes.Red, (RectangleF)tabRect, sf);
                    }

                    #endregion

                    // The border is drawn after the fill and content so it stays on top. For the
                    // active tab this call also draws the frame around the page area.
                    DrawTabBorder(grfx, innerNcRect, tab, rect);

                    // Stored for OnNcLButtonDown. It is the whole bordered header, including any
                    // Fill extra, and not just the content area.
                    tab.TabRect = rect;

                    // The next header starts one border width left of this header's right edge,
                    // plus the gap. With gap 0, adjacent headers therefore share a border column.
                    x = rect.X + rect.Width - mTabBorderWidth + mTabDistance;
                    y = rect.Y;
                }
            }

            /// <summary>
            /// The active tab takes its page's BackColor so that it blends into the page below.
            /// Inactive tabs follow InactiveTabColorStyle, and any unlisted value throws.
            /// </summary>
            private void FillTabBackground(Graphics grfx, TabPage tab, Rectangle tabRect)
            {
                // draw active tab page
                if (tab == mTabControl.mActiveTabPage)
                {
                    using (Brush brush = new SolidBrush(tab.BackColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.None;
                        grfx.FillRectangle(brush, tabRect);
                    }
                }
                else
                {
                    switch (InactiveTabColorStyle)
                    {
                        case TabColorStyle.TabPageBackColor:
                            using (Brush brush = new SolidBrush(tab.BackColor))
                            {
                                grfx.SmoothingMode = SmoothingMode.None;
                                grfx.FillRectangle(brush, tabRect);
                            }
                            break;
                        case TabColorStyle.Solid:
                            using (Brush brush = new SolidBrush(InactiveTabTopColor))
                            {
                                grfx.SmoothingMode = SmoothingMode.None;
                                grfx.FillRectangle(brush, tabRect);
                            }
                            break;
                        case TabColorStyle.Gradient:
                            // Vertical gradient from the top color at the header's top edge to the
                            // bottom color at its bottom edge.
                            using (Brush brush = new LinearGradientBrush(tabRect,
                                InactiveTabTopColor, mInactiveTabBottomColor, 
                                LinearGradientMode.Vertical))
                            {
                                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                                grfx.FillRectangle(brush, tabRect);
                            }
                            break;
                        default:
                            throw new NotSupportedException("This tab color style is not supported yet...");
                    }
                }
            }

            /// <summary>
            /// Inactive tabs get a closed rectangle and, when headers touch, shadow strips. The
            /// active tab gets one polygon that frames the page area and rises over the tab,
            /// leaving the baseline beneath the active tab undrawn so the tab opens into its page.
            /// Nothing is drawn at all when the border width is 0.
            /// </summary>
            private void DrawTabBorder(Graphics grfx, Rectangle innerNcRect, TabPage tab, Rectangle tabRect)
            {
                if (mTabBorderWidth > 0)
                {
                    // draw inactive tab page
                    if (tab != mTabControl.mActiveTabPage)
                    {
                        // create border rectangle
                        Rectangle borderRect = tabRect;

                        // shrink border rectangle by one pixel for a single pixel border
                        if (mTabBorderWidth == 1)
                        {
                            // A one-pixel outline drawn with DrawRectangle reaches one pixel past
                            // Width and Height, so both are reduced to keep the outline inside the
                            // header.
                            borderRect.Width -= 1;
                            borderRect.Height -= 1;
                        }

                        // The inset alignment keeps wider pens inside the rectangle too.
                        using (Pen pen = new Pen(TabBorderColor, mTabBorderWidth))
                        {
                            pen.Alignment = PenAlignment.Inset;
                            grfx.SmoothingMode = SmoothingMode.None;
                            grfx.DrawRectangle(pen, borderRect);
                        }

                        // Shadows apply only when headers touch. Every inactive tab gets a bottom
                        // strip inside its border, and a vertical strip on the side facing the
                        // active tab: left if the active tab is just before it, right if it is
                        // just after.
                        if (mTabDistance == 0 && TabShadowWidth > 0)
                        {
                            // IndexOf scans the list on every call, so each inactive tab costs two
                            // searches when shadows are on.
                            int tabIndex = mTabControl.mTabs.IndexOf(tab);
                            int activeTabIndex = mTabControl.mTabs.IndexOf(mTabControl.mActiveTabPage);

                            using (Brush brush = new SolidBrush(TabShadowColor))
                            {
                                grfx.FillRectangle(brush, new Rectangle(tabRect.X + mTabBorderWidth, tabRect.Y + tabRect.Height - mTabBorderWidth - TabShadowWidth, tabRect.Width - 2 * mTabBorderWidth, TabShadowWidth)); // horizontal bottom

                                if (tabIndex - 1 == activeTabIndex)
                                {
                                    grfx.FillRectangle(brush, new Rectangle(tabRect.X + mTabBorderWidth, tabRect.Y + mTabBorderWidth, TabShadowWidth, tabRect.Height - 2 * mTabBorderWidth)); // vertical left
                                }
                                else if (tabIndex + 1 == activeTabIndex)
                                {
                                    grfx.FillRectangle(brush, new Rectangle(tabRect.X + tabRect.Width - mTabBorderWidth - TabShadowWidth, tabRect.Y + mTabBorderWidth, TabShadowWidth, tabRect.Height - 2 * mTabBorderWidth)); // vertical right
                                }
                            }
                        }
                    }

                    // draw active tab page
                    else
                    {
                        using (Pen pen = new Pen(TabBorderColor, mTabBorderWidth))
                        {
                            pen.Alignment = PenAlignment.Inset;

                            // The same one-pixel correction as the inactive rectangle, applied to
                            // the polygon's right and bottom coordinates.
                            int singleMargin = (mTabBorderWidth == 1) ? 1 : 0;

                            Point[] points = new Point[8];
                            // The points run down the frame's left edge from the strip baseline,
                            // across the bottom, and up the right edge. They return along the
                            // baseline to the tab and go over its top. Closing the polygon runs
                            // back along the baseline to the start, so only the part of the
                            // baseline under the active tab is skipped.
                            points[0] =
                                new Point(innerNcRect.X, tabRect.Y + tabRect.Height - mTabBorderWidth);
                            points[1] =
                                new Point(innerNcRect.X, innerNcRect.Y + innerNcRect.Height - singleMargin);
                            points[2] =
                                new Point(innerNcRect.X + innerNcRect.Width - singleMargin,
                                    innerNcRect.Y + innerNcRect.Height - singleMargin);
                            points[3] =
                                new Point(innerNcRect.X + innerNcRect.Width - singleMargin,
                                    tabRect.Y + tabRect.Height - mTabBorderWidth);
                            points[4] =
                                new Point(tabRect.X + tabRect.Width - singleMargin, tabRect.Y + tabRect.Height - mTabBorderWidth);
                            points[5] =
                                new Point(tabRect.X + tabRect.Width - singleMargin, tabRect.Y);
                            points[6] =
                                new Point(tabRect.X, tabRect.Y);
                            points[7] =
                                new Point(tabRect.X, tabRect.Y + tabRect.Height - mTabBorderWidth);

                            // The clip is replaced with an unbounded region while the polygon is
                            // drawn, and the saved clip is put back afterwards.
                            Region originalClipRegion = grfx.Clip;
                            grfx.Clip = new Region();
                            grfx.Clip.MakeInfinite();
                            grfx.SmoothingMode = SmoothingMode.None;
                            grfx.DrawPolygon(pen, points);
                            grfx.Clip = originalClipRegion;
                        }
                    }
                }
            }

            #endregion

            #region Event Methods

            /// <summary>
            /// Invalidation comes before the event, so the repaint is queued even if a handler
            /// throws. The control can be null while the style is not attached, and the remaining
            /// On methods follow the same pattern.
            /// </summary>
            protected virtual void OnTabOffsetChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabOffsetChanged != null) { TabOffsetChanged(this, e); }
            }

            protected virtual void OnTabAlignmentChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabAlignmentChanged != null) { TabAlignmentChanged(this, e); }
            }

            protected virtual void OnInactiveTabColorStyleChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (InactiveTabColorStyleChanged != null) { InactiveTabColorStyleChanged(this, e); }
            }

            protected virtual void OnTabDistanceChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabDistanceChanged != null) { TabDistanceChanged(this, e); }
            }

            protected virtual void OnDummyTabSizeChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (DummyTabSizeChanged != null) { DummyTabSizeChanged(this, e); }
            }

            protected virtual void OnDistanceBetweenIconAndTextChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (DistanceBetweenIconAndTextChanged != null) { DistanceBetweenIconAndTextChanged(this, e); }
            }

            protected virtual void OnTabBorderMarginChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabBorderMarginChanged != null) { TabBorderMarginChanged(this, e); }
            }

            protected virtual void OnTabBorderColorChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabBorderColorChanged != null) { TabBorderColorChanged(this, e); }
            }

            protected virtual void OnTabBorderWidthChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabBorderWidthChanged != null) { TabBorderWidthChanged(this, e); }
            }

            protected virtual void OnTabShadowColorChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabShadowColorChanged != null) { TabShadowColorChanged(this, e); }
            }

            protected virtual void OnTabShadowWidthChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (TabShadowWidthChanged != null) { TabShadowWidthChanged(this, e); }
            }

            protected virtual void OnInactiveTabTopColorChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (InactiveTabTopColorChanged != null) { InactiveTabTopColorChanged(this, e); }
            }

            protected virtual void OnInactiveTabBottomColorChanged(EventArgs e)
            {
                if (mTabControl != null) { mTabControl.InvalidateNonClientArea(); }
                if (InactiveTabBottomColorChanged != null) { InactiveTabBottomColorChanged(this, e); }
            }

            #endregion

            #region Private Data

            Point mTabOffset;
            TabAlignment mTabAlignment;
            TabColorStyle mInactiveTabColorStyle;
            int mTabDistance;
            Size mDummyTabSize;
            int mDistanceBetweenIconAndText;
            Padding mTabBorderMargin;
            Color mTabBorderColor;
            int mTabBorderWidth;
            Color mTabShadowColor;
            int mTabShadowWidth;
            Color mInactiveTabTopColor;
            Color mInactiveTabBottomColor;

            #endregion
        }

        /// <summary>
        /// Icon-only tabs drawn as floating buttons: only the active tab gets a painted pill or
        /// circle with an offset shadow. Text is neither measured nor drawn, headers keep their own
        /// heights, and they are separated by a fixed gap.
        /// </summary>
        public class OverlayStyle:
            Style
        {
            #region Constructor

            public OverlayStyle()
            {
                mTabOffset = mDefaultTabOffset;
                mMinTabDistance = mDefaultMinTabDistance;
                mDummyTabSize = mDefaultDummyTabSize;
                mShadowColor = mDefaultShadowColor;
                mButtonColor = mDefaultButtonColor;
            }

            #endregion

            #region Properties

            /// <summary>
            /// Unlike NormalStyle, this raises no event; it only repaints when the style is
            /// attached.
            /// </summary>
            public Point TabOffset
            {
                get { return mTabOffset; }
                set
                {
                    if (mTabOffset != value)
                    {
                        mTabOffset = value;
                        if (mTabControl != null)
                        {
                            mTabControl.InvalidateNonClientArea();
                        }
                    }
                }
            }

            #endregion

            #region Static Constant Data

            readonly Point mDefaultTabOffset = new Point(0, 0);
            /// <summary>
            /// Pixel offset between the shadow and the button face. Every header is this much
            /// larger in each direction to leave room for it.
            /// </summary>
            readonly int mShadowShift = 2;
            readonly Color mDefaultShadowColor = BRIVONORColor.Grey6;
            readonly Color mDefaultButtonColor = BRIVONORColor.White;
            readonly int mDefaultMinTabDistance = 20;
            readonly Size mDefaultDummyTabSize = new Size(50, 50);
            /// <summary>
            /// Extra height below the buttons; it is added only to the preferred region size, not
            /// to the painted headers.
            /// </summary>
            readonly int mDistanceBetweenTabsAndClientArea = 2;

            #endregion

            #region Methods

            /// <summary>
            /// Same summing scheme as NormalStyle, with button sizes and a fixed gap. Example:
            /// icons of 24 by 24 and 16 by 16 make headers 26 and 18 wide. With one 20-pixel gap
            /// the width is 64, and the height is 26 plus 2 below, giving 28, before offsets.
            /// </summary>
            public override Size GetPreferredTabRegionSize(float scale)
            {
                // 1. determine the preferred height of each tab page
                # region determine common height of each tab

                Size prefTabSize = Size.Empty;
                // Computed for the same two-pass shape as the other styles; AddRoundButtonSize
                // ignores it, so it has no effect here.
                int commonHeight = 0;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithoutButton(tab);
                    commonHeight = Math.Max(commonHeight, prefTabSize.Height);
                }

                # endregion

                // 2. determine the preferred size of each tab page based on the previously measured height

                # region determine preferred size

                prefTabSize = new Size(0, 0);
                SizeF tabSize;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    tabSize = GetPreferredTabSizeWithButton(tab, commonHeight);
                    prefTabSize.Width += (int)Math.Ceiling(tabSize.Width);
                    prefTabSize.Height = Math.Max(prefTabSize.Height, (int)Math.Ceiling(tabSize.Height));
                    prefTabSize.Width += mMinTabDistance;
                }

                # endregion

                // 3. determine the gap of each tab

                # region determine gap

                if (mTabControl.mTabs.Count > 0)
                {
                    prefTabSize.Width -= mMinTabDistance;
                }

                # endregion

                // 4. determine the preferred size of the non-client area

                # region determine preferred size of non-client area

                prefTabSize.Width += mTabOffset.X;
                prefTabSize.Height += mTabOffset.Y;
                prefTabSize.Height += mDistanceBetweenTabsAndClientArea;
                #endregion

                // 5. return the preferred size of the tab region

                return prefTabSize;
            }

            /// <summary>
            /// Only the icon counts. A tab without an icon, or with a zero-width icon, gets the
            /// dummy size.
            /// </summary>
            private Size GetPreferredTabSizeWithoutButton(TabPage tab)
            {
                Size contentSize = new Size(0, 0);

                if (tab.Icon != null)
                {
                    contentSize.Width += tab.Icon.Width;
                    contentSize.Height = Math.Max(contentSize.Height, tab.Icon.Height);
                }

                // if width is less or equal zero, set it to dummy size
                if (contentSize.Width <= 0)
                {
                    Size size = mDummyTabSize;
                    contentSize.Width = size.Width;
                    contentSize.Height = size.Height;
                }

                return contentSize;
            }

            private Size GetPreferredTabSizeWithButton(TabPage tab, int commonHeight)
            {
                Size prefSize = GetPreferredTabSizeWithoutButton(tab);
                AddRoundButtonSize(ref prefSize, commonHeight);

                return prefSize;
            }

            /// <summary>
            /// Grows the size by the shadow offset only. commonHeight is ignored, so headers keep
            /// their own heights.
            /// </summary>
            private void AddRoundButtonSize(ref Size buttonSize, int commonHeight)
            {
                buttonSize.Width += mShadowShift;
                buttonSize.Height += mShadowShift;
            }
            
            /// <summary>
            /// Places headers left to right from the offset origin and paints the button only under
            /// the active tab. It centres each icon over the button face and records every header
            /// rectangle for hit testing.
            /// </summary>
            public override void NcPaint(Graphics grfx)
            {                
                Rectangle innerNcRect = mTabControl.GetTabsRectangle();

                int commonHeight = 0;
                Size size;
                foreach (TabPage page in mTabControl.mTabs)
                {
                    size = GetPreferredTabSizeWithoutButton(page);
                    commonHeight = Math.Max(commonHeight, size.Height);                    
                }

                int x = innerNcRect.X + mTabOffset.X;
                int y = innerNcRect.Y + mTabOffset.Y;
                Rectangle iconRect;
                Rectangle tabRect;
                iconRect = Rectangle.Empty;
                tabRect = Rectangle.Empty;
                bool hasIcon;
                Size prefTabSize, prefTabButtonSize;
                for (int i = 0; i < mTabControl.mTabs.Count; i++)
                {
                    hasIcon = false;
                    prefTabSize = GetPreferredTabSizeWithoutButton(mTabControl.mTabs[i]);
                    prefTabButtonSize = GetPreferredTabSizeWithButton(mTabControl.mTabs[i], commonHeight);
                    Rectangle rect = new Rectangle();
                    rect.X = x;
                    rect.Y = y;
                    rect.Width = prefTabButtonSize.Width;
                    rect.Height = prefTabButtonSize.Height;

                    TabPage tab = mTabControl.mTabs[i];
                    // Inactive tabs get no background at all; only their icon or placeholder is
                    // drawn.
                    if (tab == mTabControl.mActiveTabPage)
                    {
                        DrawButtonDown(grfx, rect);
                    }
                    // Centring is computed on the area without the shadow offset. The content is
                    // then drawn shifted by that offset, so it sits on the button face rather than
                    // on the shadow.
                    int diffWidth = (prefTabButtonSize.Width - mShadowShift - prefTabSize.Width) / 2;
                    int diffHeight = (prefTabButtonSize.Height - mShadowShift - prefTabSize.Height) / 2;

                    # region draw Icon

                    if (tab.Icon != null)
                    {
                        hasIcon = true;
                        iconRect.X = 0;
                        iconRect.Y = 0;
                        iconRect.Width = tab.Icon.Width;
                        iconRect.Height = tab.Icon.Height;

                        // Icon and content heights are the same here, so this is 0 for any tab
                        // with an icon.
                        int diffIconHeight = (prefTabSize.Height - tab.Icon.Height) / 2;

                        tabRect.X = x + mShadowShift + diffWidth;
                        tabRect.Y = y + mShadowShift + diffHeight + diffIconHeight;
                        tabRect.Width = tab.Icon.Width;
                        tabRect.Height = tab.Icon.Height;

                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.DrawImage(tab.Icon, tabRect, iconRect, GraphicsUnit.Pixel);
                    }

                    // in the case of a tab without icon we draw a dummy tab
                    if (hasIcon == false)
                    {
                        tabRect.X = rect.X + mShadowShift + diffWidth;
                        tabRect.Y = rect.Y + mShadowShift + diffHeight;
                        tabRect.Width = prefTabSize.Width;
                        tabRect.Height = prefTabSize.Height;

                        StringFormat sf = new StringFormat();
                        sf.Alignment = StringAlignment.Center;
                        sf.LineAlignment = StringAlignment.Center;
                        grfx.DrawString("dummy", BRIVONORFont.Bold.M, Brushes.Red, (RectangleF)tabRect, sf);
                        x += mDummyTabSize.Width;
                    }

                    # endregion

                    // The whole header, shadow area included, becomes the clickable region.
                    tab.TabRect = rect;

                    // The next header begins after this one plus the fixed gap. All headers share
                    // the starting y.
                    x = rect.X + rect.Width;
                    x += mMinTabDistance;
                    y = rect.Y;
                }                                
            }

            /// <summary>
            /// Draws the shadow shape at the rectangle's top-left corner and the same shape in the
            /// button color shifted by mShadowShift, so the shadow shows at the bottom right. Wide
            /// rectangles get a horizontal pill of two half-discs and a middle bar, tall ones a
            /// vertical pill, and squares a circle.
            /// </summary>
            private void DrawButtonDown(Graphics grfx, Rectangle rect)
            {
                int width = rect.Width;
                int height = rect.Height;

                Rectangle topRect = new Rectangle();
                topRect.X = rect.X;
                topRect.Y = rect.Y;
                topRect.Width = width - mShadowShift;
                topRect.Height = height - mShadowShift;

                Rectangle bottomRect = new Rectangle();
                bottomRect.X = topRect.X + mShadowShift;
                bottomRect.Y = topRect.Y + mShadowShift;
                bottomRect.Width = topRect.Width;
                bottomRect.Height = topRect.Height;

                if (width > height)
                {
                    Rectangle leftTopRect = new Rectangle();
                    leftTopRect.X = topRect.X;
                    leftTopRect.Y = topRect.Y;
                    // Each end cap is a disc as tall as the face. Example with a 60 by 20 face:
                    // the left cap spans x 0..20, the right cap x 40..60, and the bar runs from x
                    // 9 with width 42. The bar thus reaches a pixel past each cap's centre, so no
                    // seam shows.
                    leftTopRect.Width = Math.Min(topRect.Width, topRect.Height);
                    leftTopRect.Height = topRect.Height;

                    Rectangle rightTopRect = new Rectangle();
                    rightTopRect.X = leftTopRect.X + topRect.Width - leftTopRect.Width;
                    rightTopRect.Y = leftTopRect.Y;
                    rightTopRect.Width = leftTopRect.Width;
                    rightTopRect.Height = leftTopRect.Height;

                    Rectangle middleTopRect = new Rectangle();
                    middleTopRect.X = leftTopRect.X + leftTopRect.Width / 2 - 1;
                    middleTopRect.Y = leftTopRect.Y;
                    middleTopRect.Width = topRect.Width - leftTopRect.Width + 2;
                    middleTopRect.Height = leftTopRect.Height;

                    // draw shadow button
                    using (Brush brush = new SolidBrush(mShadowColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        // Angles are in degrees, clockwise from the x axis. Starting at 90 and
                        // sweeping 180 fills the left half of the first disc; sweeping −180 from
                        // 90 fills the right half of the second.
                        grfx.FillPie(brush, leftTopRect, 90, 180);
                        grfx.FillPie(brush, rightTopRect, 90, -180);
                        grfx.FillRectangle(brush, middleTopRect);
                    }

                    // change rectangles to button
                    leftTopRect.Offset(mShadowShift, mShadowShift);
                    rightTopRect.Offset(mShadowShift, mShadowShift);
                    middleTopRect.Offset(mShadowShift, mShadowShift);

                    // draw button
                    using (Brush brush = new SolidBrush(mButtonColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.FillPie(brush, leftTopRect, 90, 180);
                        grfx.FillPie(brush, rightTopRect, 90, -180);
                        grfx.FillRectangle(brush, middleTopRect);
                    }
                }
                else if (width < height)
                {
                    Rectangle leftTopRect = new Rectangle();
                    leftTopRect.X = topRect.X;
                    leftTopRect.Y = topRect.Y;
                    leftTopRect.Width = topRect.Width;
                    // The same construction turned upright. The top cap uses 180 sweeping 180, the
                    // upper half; the bottom cap uses 0 sweeping 180, the lower half; and the bar
                    // spans vertically between them.
                    leftTopRect.Height = Math.Min(topRect.Width, topRect.Height);

                    Rectangle leftBottomRect = new Rectangle();
                    leftBottomRect.X = leftTopRect.X;
                    leftBottomRect.Y = leftTopRect.Y + topRect.Height - leftTopRect.Height;
                    leftBottomRect.Width = leftTopRect.Width;
                    leftBottomRect.Height = leftTopRect.Height;

                    Rectangle middleLeftRect = new Rectangle();
                    middleLeftRect.X = leftTopRect.X;
                    middleLeftRect.Y = leftTopRect.Y + leftTopRect.Height / 2 - 1;
                    middleLeftRect.Width = topRect.Width;
                    middleLeftRect.Height = topRect.Height - leftTopRect.Height + 2;

                    // draw shadow button
                    using (Brush brush = new SolidBrush(mShadowColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.FillPie(brush, leftTopRect, 180, 180);
                        grfx.FillPie(brush, leftBottomRect, 0, 180);
                        grfx.FillRectangle(brush, middleLeftRect);
                    }

                    // change rectangles to button
                    leftTopRect.X = leftTopRect.X + mShadowShift;
                    leftTopRect.Y = leftTopRect.Y + mShadowShift;
                    leftBottomRect.X = leftBottomRect.X + mShadowShift;
                    leftBottomRect.Y = leftBottomRect.Y + mShadowShift;
                    middleLeftRect.X = middleLeftRect.X + mShadowShift;
                    middleLeftRect.Y = middleLeftRect.Y + mShadowShift;

                    // draw button
                    using (Brush brush = new SolidBrush(mButtonColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.FillPie(brush, leftTopRect, 180, 180);
                        grfx.FillPie(brush, leftBottomRect, 0, 180);
                        grfx.FillRectangle(brush, middleLeftRect);
                    }
                }
                else
                {
                    // draw shadow ellipse
                    using (Brush brush = new SolidBrush(mShadowColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        // For a square face, the shadow circle fills topRect and the button circle
                        // bottomRect, which has the same size shifted by the offset; the shadow is
                        // drawn before the face as with the pills.
                        grfx.FillEllipse(brush, topRect);
                    }
                    using (Brush brush = new SolidBrush(mButtonColor))
                    {
                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.FillEllipse(brush, bottomRect);
                    }
                }
            }

            #endregion

            #region Private Data

            Point mTabOffset;
            int mMinTabDistance;
            Size mDummyTabSize;
            Color mShadowColor;
            Color mButtonColor;

            #endregion
        }

        /// <summary>
        /// Represents the inside style of the buttons which are used as tabs.
        /// </summary>
        public class InsideStyle:
            Style
        {
            #region Constructor

            public InsideStyle()
            {
                mTabOffset = mDefaultTabOffset;
                mMinTabDistance = mDefaultMinTabDistance;
                mDummyTabSize = mDefaultDummyTabSize;
                mShadowColor = mDefaultShadowColor;
                mButtonColor = mDefaultButtonColor;
            }

            #endregion

            #region Properties

            public Point TabOffset
            {
                get { return mTabOffset; }
                set
                {
                    if (mTabOffset != value)
                    {
                        mTabOffset = value;
                        if (mTabControl != null)
                        {
                            mTabControl.InvalidateNonClientArea();
                        }
                    }
                }
            }

            #endregion

            #region Static Constant Data

            readonly Point mDefaultTabOffset = new Point(0, 0);
            readonly int mShadowShift = 2;
            readonly Color mDefaultShadowColor = BRIVONORColor.Grey4;
            readonly Color mDefaultButtonColor = BRIVONORColor.White;
            readonly int mDefaultMinTabDistance = 20;
            readonly Size mDefaultDummyTabSize = new Size(50, 50);
            readonly int mDistanceBetweenTabsAndClientArea = 2;
            /// <summary>
            /// Padding applied on each side between the button outline and its icon and text.
            /// </summary>
            readonly int mDistanceBetweenButtonDescriptionAndButtonBorder = 3;

            #endregion

            #region Methods

            /// <summary>
            /// Same summing scheme as OverlayStyle. The difference is that headers come from the
            /// pill sizing in AddRoundButtonSize, which depends on the shared height.
            /// </summary>
            public override Size GetPreferredTabRegionSize(float scale)
            {
                // 1. determine the preferred height of each tab page
                # region determine common height of each tab

                Size prefTabSize = Size.Empty;
                int commonHeight = 0;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithoutButton(tab);
                    commonHeight = Math.Max(commonHeight, prefTabSize.Height);
                }

                # endregion

                // 2. determine the preferred size of each tab page based on the previously measured height

                # region determine preferred size

                prefTabSize = new Size(0, 0);
                SizeF tabSize;
                foreach (TabPage tab in mTabControl.mTabs)
                {
                    tabSize = GetPreferredTabSizeWithButton(tab, commonHeight);
                    prefTabSize.Width += (int)Math.Ceiling(tabSize.Width);
                    prefTabSize.Height = Math.Max(prefTabSize.Height, (int)Math.Ceiling(tabSize.Height));
                    prefTabSize.Width += mMinTabDistance;
                }

                # endregion

                // 3. determine the gap of each tab

                #region determine gap

                if (mTabControl.mTabs.Count > 0)
                {
                    prefTabSize.Width -= mMinTabDistance;
                }

                # endregion

                // 4. determine the preferred size of the non-client area

                # region determine preferred size of non-client area

                prefTabSize.Height += mDistanceBetweenTabsAndClientArea;
                prefTabSize.Width += mTabOffset.X;
                prefTabSize.Height += mTabOffset.Y;

                #endregion

                // 5. return the preferred size of the tab region

                return prefTabSize;
            }

            /// <summary>
            /// Icon and text are measured side by side with no gap. The dummy size is used when
            /// either dimension is zero, whereas NormalStyle checks only the width.
            /// </summary>
            private Size GetPreferredTabSizeWithoutButton(TabPage tab)
            {
                Size contentSize = new Size(0, 0);

                if (tab.Icon != null)
                {
                    contentSize.Width += tab.Icon.Width;
                    contentSize.Height = Math.Max(contentSize.Height, tab.Icon.Height);
                }

                if (tab.Text != null)
                {
                    using (Graphics grfx = mTabControl.CreateGraphics())
                    {
                        SizeF prefTextSize = grfx.MeasureString(tab.Text, mTabControl.ScaledFont);
                        contentSize.Width += (int)Math.Ceiling(prefTextSize.Width);
                        contentSize.Height = Math.Max(contentSize.Height,
                            (int)Math.Ceiling(prefTextSize.Height));
                    }
                }

                // if width or height is less or equal zero, set it to dummy size
                if (contentSize.Width <= 0 || contentSize.Height <= 0)
                {
                    Size size = mDummyTabSize;
                    contentSize.Width = size.Width;
                    contentSize.Height = size.Height;
                }

                return contentSize;
            }

            private Size GetPreferredTabSizeWithButton(TabPage tab, int commonHeight)
            {
                Size prefSize = GetPreferredTabSizeWithoutButton(tab);
                AddRoundButtonSize(ref prefSize, commonHeight);

                return prefSize;
            }

            /// <summary>
            /// Sizes a pill around content of x by y after padding. hy is half the padded height
            /// divided by the sine of the fixed value xz, used as radians, and the height is 2·hy
            /// rounded up. x1 is hy·cos(xz), and any padded width beyond 2·x1 is added to 2·hy to
            /// give the width. Example: content 40 by 16 gives x = 46 and y = 22, so the width is
            /// ceil(2·hy) + 46 − 2·x1 whenever 46 exceeds 2·x1.
            /// </summary>
            private void AddRoundButtonSize(ref Size buttonSize, int commonHeight)
            {
                int x = buttonSize.Width;
                // The height is raised to the shared height first, so every header is equally
                // tall.
                int y = Math.Max(buttonSize.Height, commonHeight);

                x += 2 * mDistanceBetweenButtonDescriptionAndButtonBorder;
                y += 2 * mDistanceBetweenButtonDescriptionAndButtonBorder;

                double xz = 1.0995574287564276;
                double hy = y / 2.0 / Math.Sin(xz);

                int x1 = (int)Math.Ceiling(hy * Math.Cos(xz));
                int width;
                if (x - 2 * x1 > 0)
                {
                    width = (int)Math.Ceiling(2 * hy);
                    width += x - 2 * x1;
                }
                else
                {
                    width = (int)Math.Ceiling(2 * hy);
                }

                int height = (int)Math.Ceiling(2 * hy);

                // When this tab is shorter than the shared height, hy and the height stay those of
                // the tallest tab. x1 is recomputed from the tab's own padded height as sqrt(hy² −
                // (y/2)²), so the width extension depends on this tab's own content height.
                if (commonHeight > buttonSize.Height)
                {
                    x = buttonSize.Width + 2 * mDistanceBetweenButtonDescriptionAndButtonBorder;
                    y = buttonSize.Height + 2 * mDistanceBetweenButtonDescriptionAndButtonBorder;
                    x1 = (int)Math.Ceiling(Math.Sqrt(Math.Pow(hy, 2) - Math.Pow(y / 2.0, 2)));
                    if (x - 2 * x1 > 0)
                    {
                        width = (int)Math.Ceiling(2 * hy);
                        width += x - 2 * x1;
                    }
                    else
                    {
                        width = (int)Math.Ceiling(2 * hy);
                    }
                }
                // Both dimensions grow by the shadow offset, which NcPaint subtracts again when
                // centring the content.
                width += mShadowShift;
                height += mShadowShift;

                buttonSize.Width = width;
                buttonSize.Height = height;
            }

            /// <summary>
            /// Same layout as OverlayStyle, but text is drawn after the icon. One StringFormat,
            /// left-aligned and vertically centred, is shared by all tabs.
            /// </summary>
            public override void NcPaint(Graphics grfx)
            {
                Rectangle innerNcRect = mTabControl.GetTabsRectangle();

                StringFormat sf = new StringFormat();
                sf.Alignment = StringAlignment.Near;
                sf.LineAlignment = StringAlignment.Center;

                int commonHeight = 0;
                Size prefTabSize;
                foreach (TabPage page in mTabControl.mTabs)
                {
                    prefTabSize = GetPreferredTabSizeWithoutButton(page);
                    commonHeight = Math.Max(commonHeight, prefTabSize.Height);
                }

                int x = innerNcRect.X + mTabOffset.X;
                int y = innerNcRect.Y + mTabOffset.Y;
                Rectangle iconRect;
                Rectangle tabRect;
                iconRect = Rectangle.Empty;
                tabRect = Rectangle.Empty;
                bool hasIcon, hasText;
                Size prefTabButtonSize;
                for (int i = 0; i < mTabControl.mTabs.Count; i++)
                {
                    hasIcon = false;
                    hasText = false;
                    prefTabSize = GetPreferredTabSizeWithoutButton(mTabControl.mTabs[i]);
                    prefTabButtonSize = GetPreferredTabSizeWithButton(mTabControl.mTabs[i], commonHeight);
                    Rectangle rect = new Rectangle();
                    rect.X = x;
                    rect.Y = y;
                    rect.Width = prefTabButtonSize.Width;
                    rect.Height = prefTabButtonSize.Height;

                    TabPage tab = mTabControl.mTabs[i];
                    if (tab == mTabControl.mActiveTabPage)
                    {
                        DrawButtonDown(grfx, rect);
                    }
                    // Centring ignores the shadow offset; the content is drawn shifted by it, onto
                    // the button face.
                    int diffWidth = (prefTabButtonSize.Width - mShadowShift - prefTabSize.Width) / 2;
                    int diffHeight = (prefTabButtonSize.Height - mShadowShift - prefTabSize.Height) / 2;

                    # region draw Icon and Text

                    if (tab.Icon != null)
                    {
                        hasIcon = true;
                        iconRect.X = 0;
                        iconRect.Y = 0;
                        iconRect.Width = tab.Icon.Width;
                        iconRect.Height = tab.Icon.Height;

                        int diffIconHeight = (prefTabSize.Height - tab.Icon.Height) / 2;

                        tabRect.X = x + mShadowShift + diffWidth;
                        tabRect.Y = y + mShadowShift + diffHeight + diffIconHeight;
                        tabRect.Width = tab.Icon.Width;
                        tabRect.Height = tab.Icon.Height;

                        grfx.SmoothingMode = SmoothingMode.AntiAlias;
                        grfx.DrawImage(tab.Icon, tabRect, iconRect, GraphicsUnit.Pixel);
                    }

                    if (tab.Text != null && tab.Text.Length > 0)
                    {
                        // Whitespace-only text counts as absent, so such a tab with no icon gets
                        // the placeholder.
                        hasText = !String.IsNullOrWhiteSpace(tab.Text);
                        if (hasText)
                        {
                            SizeF textSize = grfx.MeasureString(tab.Text, mTabControl.ScaledFont);
                            RectangleF textRect = new RectangleF();
                            textRect.X = x + mShadowShift + diffWidth;
                            textRect.Y = y + mShadowShift + diffHeight;
                            textRect.Width = textSize.Width;
                            // The full content height combined with the shared format's Center
                            // line alignment centres the text vertically beside the icon.
                            textRect.Height = prefTabSize.Height;
                            if (tab.Icon != null)
                            {
                                // Text starts right after the icon; this style adds no gap between
                                // them.
                                textRect.X += tab.Icon.Width;
                            }

                            using (Brush brush = new SolidBrush(mTabControl.ForeColor))
                            {
                                grfx.SmoothingMode = SmoothingMode.AntiAlias;
                                grfx.DrawString(tab.Text, mTabControl.ScaledFont, brush, textRect, sf);
                            }
                        }
                    }

                    // in the case of an empty tab we draw a dummy tab
                    if (hasIcon == false && hasText == false)
                    {
                        tabRect.X = rect.X + mShadowShift + diffWidth;
                        tabRect.Y = rect.Y + mShadowShift + diffHeight;
                        tabRect.Width = prefTabSize.Width;
                        tabRect.Height = prefTabSize.Height;
                        // The placeholder is a red block with the word "dummy" in black over it.
                        grfx.FillRectangle(Brushes.Red, tabRect);
                        grfx.DrawString("dummy", BRIVONORFont.Regular.XS, Brushes.Black, (RectangleF)tabRect);
                        x += mDummyTabSize.Width;
                    }

                    # endregion

                    // The whole pill rectangle, shadow area included, is the clickable region.
                    tab.TabRect = rect;

                    x = rect.X + rect.Width;
                    x += mMinTabDistance;
                    y = rect.Y;
                }
            }

            /// <summary>
            /// Always draws a horizontal pill with the same cap-and-bar construction as
            /// OverlayStyle's wide case. Headers from AddRoundButtonSize are never narrower than
            /// they are tall, and when width equals height the two caps coincide into a full
            /// circle.
            /// </summary>
            private void DrawButtonDown(Graphics grfx, Rectangle rect)
            {
                int width = rect.Width;
                int height = rect.Height;

                Rectangle topRect = new Rectangle();
                topRect.X           = rect.X;
                topRect.Y           = rect.Y;
                topRect.Width       = width - mShadowShift;
                topRect.Height      = height - mShadowShift;
                Rectangle bottomRect = new Rectangle();
                bottomRect.X        = topRect.X + mShadowShift;
                bottomRect.Y        = topRect.Y + mShadowShift;
                bottomRect.Width    = topRect.Width;
                bottomRect.Height   = topRect.Height;
                Rectangle leftTopRect = new Rectangle();
                leftTopRect.X       = topRect.X;
                leftTopRect.Y       = topRect.Y;
                // Each cap is a disc as tall as the face, so the caps are fully round only when
                // this minimum is the height.
                leftTopRect.Width   = Math.Min(topRect.Width, topRect.Height);
                leftTopRect.Height  = topRect.Height;
                Rectangle rightTopRect = new Rectangle();
                rightTopRect.X      = leftTopRect.X + topRect.Width - leftTopRect.Width;
                rightTopRect.Y      = leftTopRect.Y;
                rightTopRect.Width  = leftTopRect.Width;
                rightTopRect.Height = leftTopRect.Height;
                Rectangle middleTopRect = new Rectangle();
                middleTopRect.X     = leftTopRect.X + leftTopRect.Width / 2 - 1;
                middleTopRect.Y     = leftTopRect.Y;
                middleTopRect.Width = topRect.Width - leftTopRect.Width + 2;
                middleTopRect.Height    = leftTopRect.Height;

                // draw shadow button
                using (Brush brush = new SolidBrush(mShadowColor))
                {
                    grfx.SmoothingMode = SmoothingMode.AntiAlias;
                    grfx.FillPie(brush, leftTopRect, 90, 180);
                    grfx.FillPie(brush, rightTopRect, 90, -180);
                    grfx.FillRectangle(brush, middleTopRect);
                }

                // change rectangles to button
                leftTopRect.Offset(mShadowShift, mShadowShift);
                rightTopRect.Offset(mShadowShift, mShadowShift);
                middleTopRect.Offset(mShadowShift, mShadowShift);

                // draw button
                using (Brush brush = new SolidBrush(mButtonColor))
                {
                    grfx.SmoothingMode = SmoothingMode.AntiAlias;
                    grfx.FillPie(brush, leftTopRect, 90, 180);
                    grfx.FillPie(brush, rightTopRect, 90, -180);
                    grfx.FillRectangle(brush, middleTopRect);
                }
            }

            #endregion

            #region Private Data

            Point mTabOffset;
            int mMinTabDistance;
            Size mDummyTabSize;
            Color mShadowColor;
            Color mButtonColor;

            #endregion
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The style is stored but not attached here. The caller must set the style's
        /// AssociatedTabControl before the control is measured or painted. The list notifications
        /// keep the child controls, page visibility and the active page in step with edits made
        /// through TabPages.
        /// </summary>
        public TabControlBase(Style style)
        {
            EnableNonClientAreaSupport(true);
            // mBorderWidth might not be set otherwise style ( e.g. overlay)
            // might cut border
            BorderWidth = 0;
            // A fresh list per control. The handlers below are subscribed before any page can be
            // added.
            mTabs = new NotificationList<TabPage>();
            mTabs.ItemInserted += EH_Tabs_ItemInserted;
            mTabs.ItemRemoving += EH_Tabs_ItemRemoving;
            mTabs.Clearing += EH_Tabs_Clearing;
            mTabStyle = style;
            mActiveTabPage = null;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Returns the notification list itself rather than a copy, so callers edit the same list
        /// whose notifications are handled below.
        /// </summary>
        public IList<TabPage> TabPages
        {
            get { return mTabs; }
        }

        /// <summary>
        /// Makes the new page visible and hides every other page, then repaints the strip and
        /// raises ActiveTabPageChanged. Assigning the current page does nothing, and assigning null
        /// hides every page. Both branches end with the same visibility.
        /// </summary>
        public TabPage ActiveTabPage
        {
            get { return mActiveTabPage; }
            set 
            {
                if (mActiveTabPage != value)
                {
                    if (mActiveTabPage != null)
                    {
                        mActiveTabPage = value;
                        if (mActiveTabPage != null)
                            mActiveTabPage.Visible = true;
                        foreach (TabPage tab in mTabs)
                        {
                            if (tab != mActiveTabPage)
                            {
                                tab.Visible = false;
                            }
                        }
                    }
                    else
                    {
                        mActiveTabPage = value;
                        foreach (TabPage tab in mTabs)
                        {
                            tab.Visible = (tab == mActiveTabPage);
                        }
                    }
                    InvalidateNonClientArea();
                    OnActiveTabPageChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Fixed at construction; there is no setter to swap styles later.
        /// </summary>
        public Style TabStyle
        {
            get { return mTabStyle; }
        }

        #endregion

        #region Tab Notification Methods

        /// <summary>
        /// Adds the page as a child control filling the client area. The first page inserted while
        /// none is active becomes active; later pages start hidden.
        /// </summary>
        private void EH_Tabs_ItemInserted(object sender, ItemInsertedArgs<TabPage> e)
        {
            Controls.Add(e.Item);
            e.Item.Dock = DockStyle.Fill;

            // test if active tab page has been set
            if (mActiveTabPage == null)
            {
                ActiveTabPage = e.Item;
            }
            else
            {
                // Only the active page is visible.
                e.Item.Visible = false;
            }

            // The strip is repainted in every case, since a new header changes the layout.
            InvalidateNonClientArea();
        }

        /// <summary>
        /// Called before the page leaves the list, so the list still holds it. When the active page
        /// is removed, the next page becomes active, else the previous one, else none. Example:
        /// removing the active page at index 1 of 3 activates the page at index 2, which sits at
        /// index 1 afterwards.
        /// </summary>
        private void EH_Tabs_ItemRemoving(object sender, ItemRemovingArgs<TabPage> e)
        {
            // detach from controls            
            Controls.Remove(e.Item);

            // test if active tab page was removed
            if (mActiveTabPage == e.Item)
            {
                // Runs before the item leaves the list, so mTabs[e.Index] is still the removed
                // page: the page after it becomes active, else the one before.
                if (e.Index + 1 < mTabs.Count)
                {
                    ActiveTabPage = mTabs[e.Index + 1];
                }
                else if (e.Index > 0)
                {
                    ActiveTabPage = mTabs[e.Index - 1];
                }
                else
                {
                    ActiveTabPage = null;
                }
            }

            InvalidateNonClientArea();
        }

        /// <summary>
        /// Every page is detached from Controls while the list still holds them. Clearing the
        /// active page then hides them all and raises ActiveTabPageChanged if one was active.
        /// </summary>
        private void EH_Tabs_Clearing(object sender, EventArgs e)
        {
            // detach from controls
            foreach (TabPage tab in mTabs)
            {
                Controls.Remove(tab);
            }

            ActiveTabPage = null;

            InvalidateNonClientArea();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Width is the larger of the tab region width and the widest page; height is the tallest
        /// page. The full non-client padding is then added. Example for NormalStyle with base
        /// padding 0: region 166 by 33, pages up to 200 by 150, border 1 gives 200 + 2 = 202 wide
        /// and 150 + 33 + 1 = 184 high.
        /// </summary>
        public override Size GetPreferredSize(Size proposedSize)
        {
            // The style's GetPreferredTabRegionSize is called here and again inside
            // GetNonClientArea, so the tabs are measured twice per call.
            Size scaledMargin = mTabStyle.GetPreferredTabRegionSize(ScaleFactor);

            Size maxTabSize = Size.Empty;
            Size tabPageSize;
            foreach (TabPage tabPage in TabPages)
            {                
                tabPageSize = tabPage.GetPreferredSize(Size.Empty);
                maxTabSize.Width = Math.Max(maxTabSize.Width, tabPageSize.Width);
                maxTabSize.Height = Math.Max(maxTabSize.Height, tabPageSize.Height);
            }

            scaledMargin.Width = Math.Max(scaledMargin.Width, maxTabSize.Width);
            // The strip height is part of GetNonClientArea, which is added below.
            scaledMargin.Height = maxTabSize.Height;

            scaledMargin += GetNonClientArea().Size;
            return scaledMargin;
        }

        /// <summary>
        /// The base padding plus the style's band. For NormalStyle that is the strip on top and one
        /// border width on the other three sides.
        /// </summary>
        protected override Padding GetNonClientArea()
        {
            Padding margin = base.GetNonClientArea();
            margin += mTabStyle.GetNcArea(ScaleFactor);
            return margin;
        }

        /// <summary>
        /// The area inside the base padding only, covering the style's strip and the client area
        /// together. Styles use its origin for the headers and its edges for the active-tab frame.
        /// </summary>
        public Rectangle GetTabsRectangle()
        {
            Padding margin = base.GetNonClientArea();
            return new Rectangle(margin.Left, margin.Top, Width - margin.Horizontal, Height - margin.Vertical);
        }

        /// <summary>
        /// Base painting runs first, then the style paints over it; this call also refreshes every
        /// tab's TabRect.
        /// </summary>
        protected override void OnNcPaint(Graphics grfx)
        {
            base.OnNcPaint(grfx);

            mTabStyle.NcPaint(grfx);
        }

        /// <summary>
        /// The first tab in list order whose stored rectangle contains the point becomes active.
        /// Clicks outside every header change nothing, and so does a click on the active tab, since
        /// the setter ignores the same page.
        /// </summary>
        protected override void OnNcLButtonDown(Point pt)
        {
            TabPage tabToActivate = null;
            foreach (TabPage tab in mTabs)
            {
                if (tab.TabRect.Contains(pt))
                {
                    tabToActivate = tab;
                    break;
                }
            }

            if (tabToActivate != null)
            {
                ActiveTabPage = tabToActivate;
            }
        }

        #endregion

        #region Event Methods

        /// <summary>
        /// Raised by the ActiveTabPage setter after visibility has been updated and the strip
        /// invalidated.
        /// </summary>
        protected virtual void OnActiveTabPageChanged(EventArgs e)
        {                
            if (ActiveTabPageChanged != null) { ActiveTabPageChanged(this, e); }
        }

        /// <summary>
        /// Each page is notified after the control's own scale handling.
        /// </summary>
        public override void OnScaleChanged()
        {
            base.OnScaleChanged();
            foreach(TabPage page in mTabs)
            {
                page.OnScaleChanged();
            }
        }

        #endregion

        #region Protected Data

        public event EventHandler ActiveTabPageChanged;
        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        protected TabControlBase.Style mTabStyle;
        /// <summary>
        /// Read directly by the nested styles for measuring, painting and shadow placement.
        /// </summary>
        NotificationList<TabPage> mTabs;
        /// <summary>
        /// Null only while no page is active. Nested styles compare against it to choose active or
        /// inactive drawing.
        /// </summary>
        TabPage mActiveTabPage;

        #endregion
    }
}
