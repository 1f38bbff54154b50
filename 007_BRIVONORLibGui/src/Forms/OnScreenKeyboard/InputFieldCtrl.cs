using System;
using System.Drawing;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
  /// <summary>
  /// This InputField is build around a borderless system TextBox that is
  /// centered vertically in the control. The border is drawn by the DialogControl.
  /// 
  /// DialogControls add a lot of functionality that is set and memorized within the OnScreenKeyboardDialog.
  /// Therefore, the size of all DialogControls (including this one) should be the same,
  /// and resized manually if neccessary.
  ///
  /// DialogControl
  ///  \
  ///   InputFieldCtrl
  ///   
  /// </summary>
  class InputFieldCtrl : DialogControl
  {
    TextBox mTextBox;

    public InputFieldCtrl() : base()
    {
      mTextBox = new TextBox();
      mTextBox.Parent = this;
      mTextBox.BorderStyle = BorderStyle.None;
      // The control takes the TextBox's background so the borderless box blends into the area
      // inside the drawn border.
      BackColor = mTextBox.BackColor;

      BorderWidth = 1;
      BorderColor = BRIVONORColor.Grey6;
    }

    public override string Text
    {
      get
      {
        return mTextBox.Text;
      }

      set
      {
        mTextBox.Text = value;
      }
    }

    protected override void OnResize(EventArgs e)
    {
      // The TextBox is placed before the base handler runs, so resize subscribers see it already
      // in position.
      PositionTextBox();
      base.OnResize(e);
    }

    protected override void OnGotFocus(EventArgs e)
    {
      // Focus is passed to the inner TextBox so that keyboard input lands in the field and not in
      // the container.
      mTextBox.Select();
      base.OnGotFocus(e);
    }

    public TextBox TextBox
    {
      get { return mTextBox; }
    }

    private void PositionTextBox()
    {
      Size prefSize = mTextBox.GetPreferredSize(Size.Empty);

      int prefLeft, prefTop, width, height;
      prefLeft = Padding.Left;
      // The box is centred within the padded height when it fits, otherwise pinned to the top;
      // e.g. a height of 30, vertical padding of 4 and a preferred height of 20 give a top of 3.
      prefTop = ClientSize.Height - Padding.Vertical > prefSize.Height ?
                            (ClientSize.Height - Padding.Vertical - prefSize.Height) / 2 :
                            0;
      width = ClientSize.Width - Padding.Horizontal;
      // The padding is subtracted again from the preferred height, so any vertical padding makes
      // the box shorter than its preferred height.
      height = prefSize.Height - Padding.Vertical;
      mTextBox.Location = new Point(prefLeft, prefTop);
      mTextBox.Size = new Size(width, height);
    }
  }
}
