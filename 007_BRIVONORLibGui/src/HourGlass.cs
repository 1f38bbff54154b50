using System;
using System.Windows.Forms;
using BRIVONOR.Lib.Win32;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// This class handles the hourglass cursor.
	/// </summary>
	public class HourGlass : IDisposable {
		/// <summary>
		/// Creates a new hourglass object.
		/// This implies setting the cursor to hourglass.
		/// </summary>
		public HourGlass() : base() {
			Enabled = true;
		}

		/// <summary>
		/// When Dispose is called, the hourglass has been finished.
		/// Thus, we can set the cursor to normal.
		/// </summary>
		public void Dispose() {
			Enabled = false;
		}

		/// <summary>
		/// Static and application-wide, so nested HourGlass instances share one flag. Disposing the
		/// inner one turns the cursor off for the outer one too.
		/// </summary>
		public static bool Enabled {
			get { return Application.UseWaitCursor; }
			set {
				// Setting the value it already has does nothing and sends no message.
				if (value == Application.UseWaitCursor)
					return;

				Application.UseWaitCursor = value;
				// force cursor refresh
				Form form = Form.ActiveForm;
				if (form != null) {
					IntPtr dc = form.Handle;
					// WM_SETCURSOR is sent to the active form so the new cursor shows without
					// waiting for the mouse to move.
					User32.SendMessage(form.Handle, WM.SETCURSOR, form.Handle, (IntPtr)1);
				}
			}
		}
	}
}
