#region Using directives

using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

#endregion

namespace BRIVONOR.Lib.Gui.Frames
{
	/// <summary>
	/// This is the base class for all Gui.Frame-classes.
	/// </summary>
	public class ChildFrameBase : DialogBuilderControl
	{
		private int mFrameType;
		private Control mFocusedControl;
		
		/// <summary>
		/// Standard constructor with the frame type as its parameter.
		/// </summary>
		public ChildFrameBase( int frameType )
		{
			mFrameType = frameType;
			Dock = DockStyle.Fill;
			BorderWidth = 0;
			BackColor = BRIVONORColor.Black;
			mFocusedControl = null;
		}
		
		
		/// <summary>
		/// Gets or sets the type of the frame.
		/// </summary>
		public int FrameType
		{
			get { return mFrameType; }
			set { mFrameType = value; }
		}
		
		
		/// <summary>
		/// Gets or sets the focused control of the frame.
		/// </summary>
		public Control FocusedControl
		{
			get { return mFocusedControl; }
			set { mFocusedControl = value; }
		}
		
		
		/// <summary>
		/// Locates currently focused control and stores the reference.
		/// </summary>
		public void StoreFocusedControl()
		{
			// Holds whatever GetFocusedControl returns for this frame's controls, which may be
			// null.
			FocusedControl = GetFocusedControl(Controls);
		}
		
		/// <summary>
		/// Restores previously focused control if any, focuses the frame otherwise.
		/// </summary>
		public void RestoreFocusedControl()
		{
			if (FocusedControl != null) {
				// Select is called as well as Focus so that a control nested inside container
				// controls becomes active too.
				FocusedControl.Select();
				FocusedControl.Focus();
			} else {
				Focus();
			}
		}
	}
}
