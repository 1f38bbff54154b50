/*
 * Hosts a KeyboardCtrl that fills a borderless form sized to the control's preferred size, and
 * turns the control's close requests into a DialogResult, so ShowDialog returns OK for an accepted
 * close and Cancel for any other reason.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
	public class KeyboardForm : Form, IKeyboardForm
	{
		/// <summary>
		/// Builds its own control from the layout and allocation and clears the caption and input
		/// text; the other constructor keeps whatever text the given control already holds.
		/// </summary>
		public KeyboardForm( KeyboardLayout layout, KeyboardAllocation alloc )
		{
			mKeyboardCtrl             = new KeyboardCtrl( layout, alloc );
			mKeyboardCtrl.Parent      = this;
			mKeyboardCtrl.Dock        = DockStyle.Fill;
			mKeyboardCtrl.CaptionText = null;
			mKeyboardCtrl.InputFieldText = null;
			mKeyboardCtrl.BorderColor = BRIVONORColor.Black;
			mKeyboardCtrl.BorderWidth = 1;

			mKeyboardCtrl.GotCloseRequest += new EventHandler<GotCloseRequestEventArgs>( EH_KeyboardCtrl_GotCloseRequest );

			this.FormBorderStyle = FormBorderStyle.None;
			this.ClientSize      = mKeyboardCtrl.GetPreferredSize( new Size( 0, 0 ) );
			this.CenterToScreen();
		}

		public KeyboardForm( KeyboardCtrl ctrl )
		{
			mKeyboardCtrl             = ctrl;
			mKeyboardCtrl.Parent      = this;
			mKeyboardCtrl.Dock        = DockStyle.Fill;
			mKeyboardCtrl.BorderColor = BRIVONORColor.Black;
			mKeyboardCtrl.BorderWidth = 1;

			mKeyboardCtrl.GotCloseRequest += new EventHandler<GotCloseRequestEventArgs>( EH_KeyboardCtrl_GotCloseRequest );

			this.FormBorderStyle = FormBorderStyle.None;
			this.ClientSize      = mKeyboardCtrl.GetPreferredSize( new Size( 0, 0 ) );
			this.CenterToScreen();
		}

		protected override void Dispose( bool disposing )
		{
			if ( disposing )
				mKeyboardCtrl.Dispose();

			base.Dispose( disposing );
		}

		public string CaptionText
		{
			get { return mKeyboardCtrl.CaptionText; }
			set { mKeyboardCtrl.CaptionText = value; }
		}

		public string InputFieldText
		{
			get { return mKeyboardCtrl.InputFieldText; }
			set { mKeyboardCtrl.InputFieldText = value; }
		}

		/// <summary>
		/// Setting DialogResult on a form shown modally ends ShowDialog, so every close reason
		/// other than Accepted counts as a cancel.
		/// </summary>
		private void EH_KeyboardCtrl_GotCloseRequest( object sender, GotCloseRequestEventArgs e )
		{
			if ( e.Reason == KeyboardCloseReason.Accepted )
				DialogResult = DialogResult.OK;
			else
				DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Re-centers on every show, not only at construction; when the form is hidden, it asks the
		/// control to release keys that are still pressed.
		/// </summary>
		protected override void OnVisibleChanged( EventArgs e )
		{
			if ( this.Visible )
			{
				CenterToScreen();
			}
			else
			{
				mKeyboardCtrl.ReleasePressedKeys();
			}


			base.OnVisibleChanged( e );
		}

		protected override void OnInputLanguageChanged( InputLanguageChangedEventArgs e )
		{
			mKeyboardCtrl.ProcessLanguageChange();


			base.OnInputLanguageChanged( e );
		}

		/// <summary>
		/// Explicit interface implementation, so IKeyboardForm callers get the modal result that
		/// the close handler sets.
		/// </summary>
		DialogResult IKeyboardForm.ShowDialog()
		{
			return base.ShowDialog();
		}

		KeyboardCtrl	mKeyboardCtrl;
	}
}
