/*
 * Builds a tab control whose look and layout are driven by a NormalStyle object rather than by
 * fields of its own. The constructor hands a new NormalStyle to TabControlBase, keeps a typed
 * reference to it, links it back to this control and subscribes to its thirteen change events.
 * Every appearance and layout property reads and writes that style directly, so the style is the
 * single place where these values live. When the style reports a change, a private handler relays
 * it through a protected virtual invoker, which raises the matching public event with this control
 * as sender.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// This is a tab control.
  /// </summary>
  public class TabControl : TabControlBase
  {
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="TabControl"/> class.
    /// </summary>
    public TabControl()
      : base(new NormalStyle())
    {
      // mTabStyle is inherited from TabControlBase; casting it to NormalStyle gives typed access
      // to the style-specific properties below. If the base held anything other than a
      // NormalStyle, this cast would throw InvalidCastException and construction would fail.
      mStyle = (NormalStyle)mTabStyle;
      // Gives the style a back-reference to the control that owns it; this is set before any
      // handler is attached.
      mStyle.AssociatedTabControl = this;
      
      // Each style event is paired with exactly one handler below, thirteen in all; adding a new
      // style property needs a new event, handler, invoker and subscription here or its changes
      // will not reach subscribers of the control.
      mStyle.TabOffsetChanged += new EventHandler(EH_Style_TabOffsetChanged);
      mStyle.TabAlignmentChanged += new EventHandler(EH_Style_TabAlignmentChanged);
      mStyle.InactiveTabColorStyleChanged +=new EventHandler(EH_Style_InactiveTabColorStyleChanged);
      mStyle.TabDistanceChanged += new EventHandler(EH_Style_TabDistanceChanged);
      mStyle.DummyTabSizeChanged +=new EventHandler(EH_Style_DummyTabSizeChanged);
      mStyle.DistanceBetweenIconAndTextChanged +=new EventHandler(EH_Style_DistanceBetweenIconAndTextChanged);
      mStyle.TabBorderMarginChanged +=new EventHandler(EH_Style_TabBorderMarginChanged);
      mStyle.TabBorderColorChanged +=new EventHandler(EH_Style_TabBorderColorChanged);
      mStyle.TabBorderWidthChanged +=new EventHandler(EH_Style_TabBorderWidthChanged);
      mStyle.TabShadowColorChanged +=new EventHandler(EH_Style_TabShadowColorChanged);
      mStyle.TabShadowWidthChanged +=new EventHandler(EH_Style_TabShadowWidthChanged);
      mStyle.InactiveTabTopColorChanged +=new EventHandler(EH_Style_InactiveTabTopColorChanged);
      mStyle.InactiveTabBottomColorChanged +=new EventHandler(EH_Style_InactiveTabBottomColorChanged);
    }

    /// <summary>
    /// Releases the resources used by the tab control and its style.
    /// </summary>
    /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources;
    /// <b>false</b> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      // The style is disposed before the base class runs its own cleanup; after this the
      // pass-through properties must not be used.
      mStyle.Dispose();
      
      base.Dispose(disposing);
    }
    #endregion

    #region Fields

    /// <summary>
    /// Typed alias of the style passed to the base constructor; the properties below store nothing
    /// themselves and rely on this reference being set in the constructor.
    /// </summary>
    private TabControlBase.NormalStyle mStyle;

    #endregion

    #region Events

    /// <summary>
    /// Public events mirror the style's events one to one, so callers can react to style changes
    /// without reaching into the style object.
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

    #region Properties
    
    /// <summary>
    /// DefaultValue only tells the designer which value needs no serialization and what Reset
    /// restores; it does not set the starting value, which comes from NormalStyle, so both must be
    /// kept equal for designer output to stay correct.
    /// </summary>
    [Category("Appearance"), DefaultValue(typeof(Point), "4,4")]
    [Description("Influences the drawing of the tabs when the tab buttons don't cover the complete upper border of the control.")]
    public Point TabOffset
    {
      // Pure pass-through: the getter returns the style's value and the setter writes to the
      // style; any change notification comes back through EH_Style_TabOffsetChanged.
      get { return mStyle.TabOffset; }
      set { mStyle.TabOffset = value; }
    }

    [Category("Appearance"), DefaultValue(TabAlignment.Fill)]
    [Description("Influences the positioning of the tab titles above the tab content.")]
    public TabAlignment TabAlignment
    {
      get { return mStyle.TabAlignment; }
      set { mStyle.TabAlignment = value; }
    }

    [Category("Appearance"), DefaultValue(TabColorStyle.Gradient)]
    [Description("Defines the color style of the control when the associated tab page is inactive.")]
    public TabColorStyle InactiveTabColorStyle
    {
      get { return mStyle.InactiveTabColorStyle; }
      set { mStyle.InactiveTabColorStyle = value; }
    }

    [Category("Layout"), DefaultValue(4)]
    [Description("Defines the distance between single tab buttons.")]
    public int TabDistance
    {
      get { return mStyle.TabDistance; }
      set { mStyle.TabDistance = value; }
    }

    [Category("Layout"), DefaultValue(typeof(Size), "0,0")]
    [Description("Defines the size of the 'empty' tab that is shown at the end of the tab line.")]
    public Size DummyTabSize
    {
      get { return mStyle.DummyTabSize; }
      set { mStyle.DummyTabSize = value; }
    }

    /// <summary>
    /// Padding is a struct, so changing one side through the returned value alters only a copy; a
    /// whole new Padding must be assigned for the style to receive it.
    /// </summary>
    [Category("Layout"), DefaultValue(typeof(Padding), "4,4,4,4")]
    [Description("Defines the widths of the borders around the title of a tab.")]
    public Padding TabBorderMargin
    {
      get { return mStyle.TabBorderMargin; }
      set { mStyle.TabBorderMargin = value; }
    }

    [Category("Appearance"), DefaultValue(typeof(Color), "Black")]
    [Description("Defines the color of the tab button border.")]
    public Color TabBorderColor
    {
      get { return mStyle.TabBorderColor; }
      set { mStyle.TabBorderColor = value; }
    }

    [Category("Appearance"), DefaultValue(1)]
    [Description("Defines the width of the tab button border.")]
    public int TabBorderWidth
    {
      get { return mStyle.TabBorderWidth; }
      set { mStyle.TabBorderWidth = value; }
    }


    [Category("Layout"), DefaultValue(0)]
    [Description("Defines the distance between the title and the icon inside of a tab.")]
    public int DistanceBetweenIconAndText
    {
      get { return mStyle.DistanceBetweenIconAndText; }
      set { mStyle.DistanceBetweenIconAndText = value; }
    }

    [Category("Appearance"), DefaultValue(typeof(Color), "Black")]
    [Description("Defines the color of the shadow that is drawn on the right side of the tab buttons.")]
    public Color TabShadowColor
    {
      get { return mStyle.TabShadowColor; }
      set { mStyle.TabShadowColor = value; }
    }

    [Category("Appearance"), DefaultValue(2)]
    [Description("Defines the width of the shadow that is drawn on the right side of the tab buttons.")]
    public int TabShadowWidth
    {
      get { return mStyle.TabShadowWidth; }
      set { mStyle.TabShadowWidth = value; }
    }

    /// <summary>
    /// Only this color property names an explicit editor; the other color properties rely on the
    /// default editor for Color.
    /// </summary>
    [Editor(typeof(System.Drawing.Design.ColorEditor), typeof(UITypeEditor)),
     Category("Appearance"), DefaultValue(typeof(Color), "White")]
    [Description("Defines the top color of the tab buttons of inactive tabs.")]
    public Color InactiveTabTopColor
    {
      get { return mStyle.InactiveTabTopColor; }
      set { mStyle.InactiveTabTopColor = value; }
    }

    /// <summary>
    /// The default is given as a string that the Color type converter parses at design time; it
    /// must match the style's initial bottom color.
    /// </summary>
    [Category("Appearance"), DefaultValue(typeof(Color), "0xB8BEC6")]
    [Description("Defines the bottom color of the tab buttons of inactive tabs.")]
    public Color InactiveTabBottomColor
    {
      get { return mStyle.InactiveTabBottomColor; }
      set { mStyle.InactiveTabBottomColor = value; }
    }

    #endregion

    #region Event handlers

    /// <summary>
    /// Handlers drop the style's sender and arguments and raise with EventArgs.Empty, so
    /// subscribers always see the tab control, not the style, as the source of the change.
    /// </summary>
    private void EH_Style_TabOffsetChanged(object sender, EventArgs e)
    { OnTabOffsetChanged(EventArgs.Empty); }

    private void EH_Style_TabAlignmentChanged(object sender, EventArgs e)
    { OnTabAlignmentChanged(EventArgs.Empty); }

    private void EH_Style_InactiveTabColorStyleChanged(object sender, EventArgs e)
    { OnInactiveTabColorStyleChanged(EventArgs.Empty); }

    private void EH_Style_TabDistanceChanged(object sender, EventArgs e)
    { OnTabDistanceChanged(EventArgs.Empty); }

    private void EH_Style_DummyTabSizeChanged(object sender, EventArgs e)
    { OnDummyTabSizeChanged(EventArgs.Empty); }

    private void EH_Style_DistanceBetweenIconAndTextChanged(object sender, EventArgs e)
    { OnDistanceBetweenIconAndTextChanged(EventArgs.Empty); }

    /// <summary>
    /// Relays a change of the border margin, the padding around each tab title.
    /// </summary>
    private void EH_Style_TabBorderMarginChanged(object sender, EventArgs e)
    { OnTabBorderMarginChanged(EventArgs.Empty); }

    private void EH_Style_TabBorderColorChanged(object sender, EventArgs e)
    { OnTabBorderColorChanged(EventArgs.Empty); }

    private void EH_Style_TabBorderWidthChanged(object sender, EventArgs e)
    { OnTabBorderWidthChanged(EventArgs.Empty); }

    private void EH_Style_TabShadowColorChanged(object sender, EventArgs e)
    { OnTabShadowColorChanged(EventArgs.Empty); }

    private void EH_Style_TabShadowWidthChanged(object sender, EventArgs e)
    { OnTabShadowWidthChanged(EventArgs.Empty); }

    /// <summary>
    /// Top and bottom inactive colors have separate events, so a listener that needs both must
    /// subscribe to both.
    /// </summary>
    private void EH_Style_InactiveTabTopColorChanged(object sender, EventArgs e)
    { OnInactiveTabTopColorChanged(EventArgs.Empty); }

    private void EH_Style_InactiveTabBottomColorChanged(object sender, EventArgs e)
    { OnInactiveTabBottomColorChanged(EventArgs.Empty); }
    #endregion

    #region Invoker methods

    /// <summary>
    /// Invokers are protected virtual so derived controls can react to a style change; an override
    /// that skips the base call stops the public event from being raised.
    /// </summary>
    protected virtual void OnTabOffsetChanged(EventArgs e)
    { if (TabOffsetChanged != null) TabOffsetChanged(this, e); }

    /// <summary>
    /// The null check avoids invoking the event when no handler is attached, which would throw
    /// NullReferenceException.
    /// </summary>
    protected virtual void OnTabAlignmentChanged(EventArgs e)
    { if (TabAlignmentChanged != null) TabAlignmentChanged(this, e); }

    protected virtual void OnInactiveTabColorStyleChanged(EventArgs e)
    { if (InactiveTabColorStyleChanged != null) InactiveTabColorStyleChanged(this, e); }

    protected virtual void OnTabDistanceChanged(EventArgs e)
    { if (TabDistanceChanged != null) TabDistanceChanged(this, e); }

    protected virtual void OnDummyTabSizeChanged(EventArgs e)
    { if (DummyTabSizeChanged != null) DummyTabSizeChanged(this, e); }

    protected virtual void OnDistanceBetweenIconAndTextChanged(EventArgs e)
    { if (DistanceBetweenIconAndTextChanged != null) DistanceBetweenIconAndTextChanged(this, e); }

    protected virtual void OnTabBorderMarginChanged(EventArgs e)
    { if (TabBorderMarginChanged != null) TabBorderMarginChanged(this, e); }

    protected virtual void OnTabBorderColorChanged(EventArgs e)
    { if (TabBorderColorChanged != null) TabBorderColorChanged(this, e); }

    protected virtual void OnTabBorderWidthChanged(EventArgs e)
    { if (TabBorderWidthChanged != null) TabBorderWidthChanged(this, e); }

    protected virtual void OnTabShadowColorChanged(EventArgs e)
    { if (TabShadowColorChanged != null) TabShadowColorChanged(this, e); }

    protected virtual void OnTabShadowWidthChanged(EventArgs e)
    { if (TabShadowWidthChanged != null) TabShadowWidthChanged(this, e); }

    protected virtual void OnInactiveTabTopColorChanged(EventArgs e)
    { if (InactiveTabTopColorChanged != null) InactiveTabTopColorChanged(this, e); }

    /// <summary>
    /// Last of the thirteen invokers; all follow the same pattern of checking for subscribers and
    /// passing this as sender.
    /// </summary>
    protected virtual void OnInactiveTabBottomColorChanged(EventArgs e)
    { if (InactiveTabBottomColorChanged != null) InactiveTabBottomColorChanged(this, e); }
    #endregion
  }
}
