/*
 * Control-key kinds for the on-screen keyboard; None is zero, so it is the default value.
 */
namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
    public enum ControlKey
    {
        None,
        Disabled,
        Clear,
        Accept,
        Cancel
    }
}
