/*
 * Side panel for a setup frame. It lists one switch button per setup page in a column, with
 * optional radio buttons, switch buttons and spacers, above an OK/Cancel pair. Clicking a page
 * button shows that page, records it as the active page and button, and enables Cancel. OK and
 * Cancel ask the active page to accept or discard, then hide it and re-enable the buttons; with no
 * active page, either one exits the frame. The Add methods use the column stored by
 * AddSpecificDialog, so that method must run before them.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui.Frames
{
	public class SetupSidePanel : SidePanel
	{
		public SetupSidePanel(SetupFrame setupFrame)
		{
			this.mSetupFrame = setupFrame;
			this.WindowNameKey = "System Setup";
		}

		protected static readonly Font ButtonFont = BRIVONORFont.Bold.L;

		protected static readonly int ButtonSpace = 10;
		protected static readonly int RadioButtonSpace = 5;
		protected static readonly int SwitchButtonSpace = 5;

		protected override void AddSpecificDialog()
		{
			this.Space(20);
			using (this.NewColumn())
			{
				this.Column.WrapInControl();
				this.ContainerControl.Font = SetupSidePanel.ButtonFont;
				this.mButtonContainer = this.Column;
			}
			this.Space(0, 1);
			this.AddLine();
			this.AddOkCancelButton();
			this.OkButton.Click += new System.EventHandler(this.OkButton_Click);
			this.CancelButton.Click += new System.EventHandler(this.CancelButton_Click);
			// No page is open yet, so Cancel stays disabled until SetupButton_Click enables it.
			this.CancelButton.Enabled = false;
		}

		private List<SetupPage> mSetupPages = new List<SetupPage>();

		/// <summary>
		/// Each page adds two blocks, a button and then a spacer. MakeSetupPageVisible relies on
		/// that pairing.
		/// </summary>
		public void AddSetupPage(SetupPage page)
		{
			TextButtonPainter tbp = new TextButtonPainter();
			SwitchButton btn = new SwitchButton(tbp);
			btn.KeyText = page.Title;
			btn.Padding = new Padding(5);
			btn.Tag = page;
			btn.Enabled = page.PageEnabled;
			btn.ZeroSizeIfNotVisible = true;
			btn.Click += this.SetupButton_Click;
			mButtonContainer.AddBlock(btn);
			mButtonContainer.AddBlock(new VerticalSpace(SetupSidePanel.ButtonSpace));
			page.SidePanel = this;
			page.Frame = mSetupFrame;
			this.mSetupPages.Add(page);
		}

		public void AddRadioButton(RadioButton btn)
		{
			btn.ZeroSizeIfNotVisible = true;
			mButtonContainer.AddBlock(btn);
			mButtonContainer.AddBlock(new VerticalSpace(SetupSidePanel.RadioButtonSpace));
		}

		public void AddSwitchButton(SwitchButton btn)
		{
			btn.ZeroSizeIfNotVisible = true;
			mButtonContainer.AddBlock(btn);
			mButtonContainer.AddBlock(new VerticalSpace(SetupSidePanel.SwitchButtonSpace));
		}

		public void AddSpace(int space)
		{
			mButtonContainer.AddBlock(new VerticalSpace(space));
		}

		public void MakeSetupPageVisible(int index, bool visible)
		{
			// Page index 1 maps to block 2 (its button) and block 3 (its spacer). Any radio
			// button, switch button or space added between pages shifts these positions.
			DialogControl ctrl = this.mButtonContainer[2 * index] as DialogControl;
			if (ctrl != null)
			{
				ctrl.Visible = visible;
				mButtonContainer[2 * index + 1].MinHeight = visible ? SetupSidePanel.ButtonSpace : 0;
			}
		}

		public void ActivateButtons()
		{
			this.Focus();
			foreach (IDialogBlock block in this.mButtonContainer)
			{
				DialogControl ctrl = block as DialogControl;
				if (ctrl != null)
				{
					// The Tag of any control in the column must be null or a SetupPage. Any other
					// Tag would make this cast throw.
					if (ctrl.Tag != null)
						ctrl.Enabled = ((SetupPage)ctrl.Tag).PageEnabled;
					else
						ctrl.Enabled = true;
				}
			}
		}

		public void DeactivateButtons()
		{
			foreach (IDialogBlock block in this.mButtonContainer)
			{
				DialogControl ctrl = block as DialogControl;
				// The active page's button stays enabled, so the user can still see which page is
				// open.
				if ((ctrl != null) && (ctrl != this.mActiveButton))
					ctrl.Enabled = false;
			}
		}

		public virtual bool MutualExclusive
		{
			get { return this.mMutualExclusive; }
			set { this.mMutualExclusive = value; }
		}

		public virtual void OnOk()
		{
			if (this.mActivePage != null)
			{
				// Focusing the panel validates the control that holds focus. With
				// EnablePreventFocusChange set in SetupButton_Click, a failed validation keeps
				// focus there and Focus returns false, so the page stays open.
				if (!this.Focus())
					return;
				if (!this.mActivePage.OnOk())
					return;
				this.mActiveButton.Checked = false;
				this.mActivePage.Visible = false;
				this.mActivePage = null;
				this.CancelButton.Enabled = false;
				this.ActivateButtons();
			}
			else
				this.mSetupFrame.OnExit(System.EventArgs.Empty);
		}

		public virtual void OnCancel()
		{
			if (this.mActivePage != null)
			{
				// Validation is switched off so that leaving the page is not blocked. It stays off
				// until the next page button click turns it back on.
				Form f = Application.OpenForms[0];
				if (f != null)
					f.AutoValidate = AutoValidate.Disable;
				if (!this.mActivePage.OnCancel())
					return;
				this.mActiveButton.Checked = false;
				this.mActivePage.Visible = false;
				this.mActivePage = null;
				this.CancelButton.Enabled = false;
				this.ActivateButtons();
			}
			else
				this.mSetupFrame.OnExit(System.EventArgs.Empty);
		}

		private void OkButton_Click(object sender, System.EventArgs e)
		{
			this.OnOk();
		}

		private void CancelButton_Click(object sender, System.EventArgs e)
		{
			this.OnCancel();
		}

		private void SetupButton_Click(object sender, System.EventArgs e)
		{
			if (this.mActivePage != null)
				this.mActivePage.Visible = false;
			Form f = Application.OpenForms[0];
			if (f != null)
				f.AutoValidate = AutoValidate.EnablePreventFocusChange;
			this.mActiveButton = (SwitchButton)sender;
			this.mActivePage = (SetupPage)this.mActiveButton.Tag;
			this.mSetupFrame.ActivePage = this.mActivePage;
			this.mActivePage.VariableHeight = 1f;
			this.mActivePage.Visible = true;
			this.CancelButton.Enabled = true;
			// In mutual-exclusive mode every other button stays disabled until OnOk or OnCancel
			// calls ActivateButtons.
			if (this.mMutualExclusive)
				DeactivateButtons();
		}

		private SetupFrame mSetupFrame;

		private SetupPage mActivePage;

		private SwitchButton mActiveButton;

		private DialogContainer mButtonContainer;
		private bool mMutualExclusive;
	}
}
