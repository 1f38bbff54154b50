/*
 * Paints a flat text button. Each of the four state overrides calls PaintButton with enabled and
 * down flags. PaintButton fills the client with a vertical gradient and draws the button text
 * centred in the display rectangle.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using BRIVONOR.Lib.Gui.Drawing;

namespace BRIVONOR.Lib.Gui {
	public class TextButtonPainter : ButtonPainter {
		#region Protected fields
		/// <summary>
		/// The up gradient fades from 208 to 192 grey; the down state uses the lighter 255 to 238
		/// pair, so a pressed button brightens.
		/// </summary>
		protected Color mUpBgColorTop = Color.FromArgb(208, 208, 208);
		protected Color mUpBgColorBottom = Color.FromArgb(192, 192, 192);
		protected Color mDownBgColorTop = Color.FromArgb(255, 255, 255);
		protected Color mDownBgColorBottom = Color.FromArgb(238, 238, 238);
		#endregion

		#region Public methods
		public override void PaintEnabledUpButton(Graphics grfx) {
			PaintButton(grfx, true, false);
		}

		public override void PaintEnabledDownButton(Graphics grfx) {
			PaintButton(grfx, true, true);
		}
		
		public override void PaintDisabledUpButton(Graphics grfx) {
			PaintButton(grfx, false, false);
		}

		public override void PaintDisabledDownButton(Graphics grfx) {
			PaintButton(grfx, false, true);
		}
		#endregion

		#region Private methods
		private void PaintButton(Graphics grfx, bool enabled, bool down) {
			Color colorTop, colorBottom;
			// Down selects only the background colours; enabled only changes the text colour
			// below.
			if (down) {
				colorTop = mDownBgColorTop;
				colorBottom = mDownBgColorBottom;
			}
			else {
				colorTop = mUpBgColorTop;
				colorBottom = mUpBgColorBottom;
			}
			using (Brush backgroundBrush = new LinearGradientBrush(mButton.ClientRectangle, colorTop, colorBottom, LinearGradientMode.Vertical)) {
				grfx.FillRectangle(backgroundBrush, mButton.ClientRectangle);
			}

			// Null text skips the text step, so only the gradient is drawn.
			if (mButton.Text != null) {
				Color textColor = mButton.ForeColor;
				// Disabled text is converted to grey, then passed to Dim with the base's disabled
				// transparency factor.
				if (!enabled)
					textColor = Drawing.ColorHelper.Dim(Drawing.ColorHelper.ToGrey(textColor), mDisabledStateTransparencyFactor);

				using (Brush textBrush = new SolidBrush(textColor)) {
					StringFormat format = new StringFormat();
					format.Alignment = StringAlignment.Center;
					format.LineAlignment = StringAlignment.Center;
					grfx.DrawString(mButton.Text, mButton.ScaledFont, textBrush, mButton.DisplayRectangle, format);
				}
			}
		}
		#endregion
	}
}
