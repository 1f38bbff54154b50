/*
 * Two keyboard hardware layouts; US is zero and thus the default value.
 */
namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
    public enum KeyboardHardwareType
    {
        US,
        EU
    }
}
