/*
 * Push button drawn by a RoundImageButtonPainter with the caption "OK", using an image whose path
 * is built once from the configured button-image folder.
 */
using BRIVONOR.Lib.Win32.Graphics;
using System.Windows.Forms;
using System.Resources;
using BRIVONOR.Lib.Gui.Helpers;
using BRIVONOR.Lib.Win32.Input;
using BRIVONOR.Lib.Configuration;

namespace BRIVONOR.Lib.Gui
{
    public class OkButton : PushButton
    {
        public OkButton()
            :base(new RoundImageButtonPainter(path,"OK"))
        {
        }

        static readonly string path = BRIVONOR.Lib.Configuration.BRIVONORPath.ButtonImages + @"\" + "BRIVONOR.Lib.Gui.Controls.OkButton.png";
    }

}
