/*
 * Replaces the toolbar's zoom-to-fit with a fit to the view width only, then resets the source
 * center to zero.
 */
using System.Windows.Forms;
using System.Drawing;
using BRIVONOR.ImageProcessing.Controls;

namespace BRIVONOR.Smt.Client
{
    public class SmtToolbar : ImageViewToolbar
    {
        protected override void OnZoomFitButtonClicked()
        {
            if (Image != null)
            {
                // Example: a view 1026 wide and an image 2048 wide give zoom 1024/2048 = 0.5.
                ImgView.Zoom = (float)(ImgView.Width - 2) / Image.SizeX;
                ImgView.SrcCenterX = 0.0f;
                ImgView.SrcCenterY = 0.0f;
            }
        }
    }
}
