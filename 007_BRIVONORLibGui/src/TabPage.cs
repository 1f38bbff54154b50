using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// This is a tab page.
  /// </summary>
  public class TabPage : DialogControl
  {
    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="TabPage"/> class.
    /// </summary>
    public TabPage()
    {
      // Pages are drawn without their own border.
      this.BorderWidth = 0;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="TabPage"/> class.
    /// </summary>
    /// <param name="title">The title.</param>
    public TabPage(string title)
      : this()
    {
      // Text is used as the tab title.
      this.Text = title;
    }
    #endregion

    #region Fields

    /// <summary>
    /// The image that contains the tab icon.
    /// </summary>
    private Image mIcon;

    /// <summary>
    /// Contains the rectangle in which the tab of this page is drawn.
    /// This field is valid only if the containing TabControl uses the
    /// TabPages instance.
    /// </summary>
    private Rectangle mTabRect;

    #endregion

    #region Properties

    /// <summary>
    /// Gets or sets the image that contains the tab icon.
    /// <see cref="TabControlBase.TabPages"/>
    /// </summary>
    /// <value>This property can be null (meaning there is no tab icon).</value>
    public Image Icon
    {
      get { return mIcon; }
      set { mIcon = value; }
    }
    
    /// <summary>
    /// Retrieves the rectangle in which this tab's button is drawn.
    /// <see cref="TabControlBase.TabPages"/>
    /// </summary>
    /// <value>The tab control internally update the rectangle when the button
    /// is redrawn.</value>
    internal Rectangle TabRect
    {
      // Set by the tab control while drawing the tab button. It is meaningful only after that
      // drawing has happened.
      get { return mTabRect; }
      set { mTabRect = value; }
    }

    #endregion
  }
}
