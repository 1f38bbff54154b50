/*
 * Two ways the on-screen keyboard can close; Accepted is zero, the default.
 */
namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
    public enum KeyboardCloseReason
    {
        Accepted,
        Cancelled
    }
}
