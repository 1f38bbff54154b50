#region Using directives

using System;
using System.Windows.Forms;
using System.Drawing;

using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Gui.Styles;

#endregion

namespace BRIVONOR.Lib.Gui.Frames
{
	/// <summary>
	/// Base class for <see cref="DialogFrame" />s on a side panel.
	/// </summary>
	public abstract class SidePanel : DialogBuilderControl
	{
		private PictureBox mLogoBox;
		private TextBlock mWindowNameLabel;
		private OkButton mOkButton;
		private CancelButton mCancelButton;

		private readonly Font WindowNameFont = BRIVONORFont.Bold.XXL;
		private readonly string BrivonorLogoPath = BRIVONORPath.Images + @"\bstlogo.png";

		/// <summary>
		/// Initializes a new instance of the <see cref="SidePanel" /> class.
		/// </summary>
		public SidePanel()
		{
			// The outer grey background shows through around the logo area, which gets its own
			// wrapped control with the application background.
			BackColor = BRIVONORColor.Grey1;
			
			using (NewColumn()) {
				using (NewColumn()) {
					Column.Padding = new Padding(15, 26, 15, 15);
					Column.ChildAlignment = ColumnAlignment.Center;
					// Must come before ContainerControl is used, which throws for an unwrapped
					// container.
					Column.WrapInControl();
					ContainerControl.BackColor = BRIVONORColor.AppBackground;
					
					mLogoBox = new PictureBox();
					mLogoBox.AutoSize = false;
					mLogoBox.SizeMode = PictureBoxSizeMode.Zoom;
					// If the image fails to load, the logo box stays empty and is added with a
					// minimum size of 0 by 0.
					try {
						mLogoBox.Image = Image.FromFile(BrivonorLogoPath);
					} catch (Exception) {
						// no big deal
					}
					Add(mLogoBox,
						mLogoBox.Image != null ? mLogoBox.Image.Width : 0,
						mLogoBox.Image != null ? mLogoBox.Image.Height : 0);
				}
				using (NewColumn()) {
					// This column takes all leftover height, which pushes the buttons added by
					// AddOkCancelButton to the bottom.
					Column.VariableHeight = 1f;
					Column.Padding = new Padding(10, 5, 10, 10);
					mWindowNameLabel = AddText("not set", WindowNameFont);
					mWindowNameLabel.WordWrap = true;
					mWindowNameLabel.HorizontalAlignment = StringAlignment.Center;
					mWindowNameLabel.VariableWidth = 1f;
					Space(3);
					AddLine();
					
					// A virtual call from the base constructor, so derived overrides run before
					// their own constructors and field initializers.
					AddSpecificDialog();
				}
			}
		}
		
		/// <summary>
		/// Adds the dialog elements that are specific for a certain dialog in the side panel.
		/// </summary>
		protected virtual void AddSpecificDialog()
		{
			
		}

		
		/// <summary>
		/// Adds a space and the ok and cancel buttons at the bottom of the side panel.
		/// </summary>
		protected void AddOkCancelButton()
		{
			// Must be called while a column is open so that Space(10) becomes a vertical gap.
			Space(10);
			using (NewRow()) {
				// The 0.2/0.6/0.2 factors centre the two buttons and put three fifths of the free
				// width between them.
				Space(0, 0.2f);
				mOkButton = new OkButton();
				Add(mOkButton);
				Space(0, 0.6f);
				mCancelButton = new CancelButton();
				Add(mCancelButton);
				Space(0, 0.2f);
			}
		}
		

		/// <summary>
		/// Gets or sets the text key for the title that is displayed above the dialog.
		/// </summary>
		public string WindowNameKey
		{
			// Fine to use in derived constructors, because the label is created in the base
			// constructor.
			get { return mWindowNameLabel.KeyText; }
			set { mWindowNameLabel.KeyText = value; }
		}
		
		
		/// <summary>
		/// Gets the <see cref="OkButton" />.
		/// </summary>
		public OkButton OkButton
		{
			// Null unless AddOkCancelButton was called.
			get { return mOkButton; }
		}
		
		/// <summary>
		/// Gets the <see cref="CancelButton" />.
		/// </summary>
		public CancelButton CancelButton
		{
			get { return mCancelButton; }
		}
	}
}
