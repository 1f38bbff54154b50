using BRIVONOR.Lib.Win32;
using System.Xml.Serialization;
using BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
  /// <summary>
  /// Gibt die Daten für einen Toggle-Button im OnScreenKeyboard
  /// </summary>
  public class SpecialKeyInfo
  {
    private VK mKeyCode;
    private bool mIsToggleKey;
    private bool mPressed;

    public SpecialKeyInfo(VK keyCode, bool isToggleKey)
    {
      mKeyCode = keyCode;
      mIsToggleKey = isToggleKey;
      // Every key starts released.
      mPressed = false;
    }

    /// <summary>
    /// Liefert bzw. setzt den Virtual Key Code des Toggle-Buttons.
    /// </summary>
    public VK KeyCode
    {
      get { return mKeyCode; }
      set { mKeyCode = value; }
    }
   
    /// <summary>
    /// Liefert bzw. setzt eine Indikator dafür, dass es sich um einen Toggle-Button handelt.
    /// </summary>
    public bool IsToggleKey
    {
      get { return mIsToggleKey; }
      set { mIsToggleKey = value; }
    }

    /// <summary>
    /// Liefert bzw. setzt, ob der Toggle-Button momentan gedrückt ist.
    /// </summary>
    public bool Pressed
    {
      get { return mPressed; }
      set { mPressed = value; }
    }
  }
}
