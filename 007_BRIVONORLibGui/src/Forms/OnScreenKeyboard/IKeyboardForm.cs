/*
 * Keyboard dialog contract: set the caption and input text, then show it modally.
 */
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
    public interface IKeyboardForm
    {
        string CaptionText { get; set; }
        string InputFieldText { get; set; }

        DialogResult ShowDialog();
    }
}
