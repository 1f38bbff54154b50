using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Gui.Drawing;
using BRIVONOR.Lib.Win32.Input;

namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// A button with red X.
    /// </summary>
    public class CancelButton : PushButton
    {
        /// <summary>
        /// The image file is looked up under the configured button image folder; it is fixed once
        /// per process.
        /// </summary>
        private static readonly string path = BRIVONORPath.ButtonImages + @"\BRIVONOR.Lib.Gui.Controls.CancelButton.png";

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public CancelButton()
            : base(new RoundImageButtonPainter(path, "Cancel"))
        {
        }
    }
}
