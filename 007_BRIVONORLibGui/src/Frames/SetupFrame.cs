#region Using directives

using System;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

#endregion

namespace BRIVONOR.Lib.Gui.Frames
{
	/// <summary>
	/// Frame editing the application's settings.
	/// </summary>
	public class SetupFrame : ChildFrameBase
	{
		SetupSidePanel mSidePanel;
		DialogPosition mLeftPosition;

		/// <summary>
		/// Padding of the left panel.
		/// </summary>
		protected readonly Padding LeftPanelPadding = new Padding(5);
		
		/// <summary>
		/// Padding of the right panel.
		/// </summary>
		protected readonly Padding RightPanelPadding = new Padding(5);

		/// <summary>
		/// Initializes a new instance of the <see cref="SetupFrame" /> class.
		/// </summary>
		public SetupFrame(int frameType) : base(frameType)
		{
			ContainerControl.BackColor = BRIVONORColor.AppBackground;
			
			using (NewRow()) {
				using (NewColumn(0, 1f)) {
					Column.Padding = LeftPanelPadding;
					// Marks the slot of the placeholder space added next, which ActivePage later
					// replaces.
					mLeftPosition = CurrentPosition;
					Space(0);
				}
				using (NewColumn()) {
					Column.Padding = RightPanelPadding;
					mSidePanel = new SetupSidePanel(this);
					// A variable height factor of 1 makes the side panel fill the whole height of
					// its column.
					Add(mSidePanel, 0, 0, 0f, 1f);
				}
			}
		}
		
		
		/// <summary>
		/// Gets or sets the currently active page in the left panel of the frame.
		/// </summary>
		public SetupPage ActivePage
		{
			get { return mLeftPosition.Block as SetupPage; }
			// Throws on null because VariableHeight is set on the value. The new page is made to
			// fill the height of the left column.
			set { mLeftPosition.Block = value; value.VariableHeight = 1; }
		}
		
		/// <summary>
		/// Gets or sets the side panel of the frame.
		/// </summary>
		public SetupSidePanel SidePanel
		{
			get { return mSidePanel; }
			set { mSidePanel = value; }
		}

		
		/// <summary>
		/// Event when the user clicks the cross at the top right of the frame.
		/// </summary>
		public event EventHandler Exit;

		
		/// <summary>
		/// Triggers the <see cref="Exit" /> event.
		/// </summary>
		/// <param name="e">An <see cref="EventArgs" /> that contains the event data.</param>
		public virtual void OnExit(EventArgs e)
		{
			EventHandler handler = Exit;
			if (handler != null) {
				handler(this, e);
			}
		}
		
		
		/// <summary>
		/// Is called when the user presses a key. Intercepts tab, enter and escape.
		/// </summary>
		/// <param name="msg">A Windows <see cref="Message" />.</param>
		/// <param name="keyData">One of the <see cref="Keys" /> values that specifies the key to intercept.</param>
		/// <returns><c>True</c> if the keypress has been processed.</returns>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			// Relies on the side panel having called AddOkCancelButton; otherwise CancelButton is
			// null and Tab throws.
			switch (keyData) {
				case Keys.Tab:
				case Keys.Tab | Keys.Shift:
					// tab handling is done in the ContainerControl,
					// but not inside dialogs (which are not modal)
					return !SidePanel.CancelButton.Enabled;
				case Keys.Enter:
					// Enter and Escape always go to the side panel and are never passed on to the
					// focused control.
					SidePanel.OnOk();
					return true;
				case Keys.Escape:
					SidePanel.OnCancel();
					return true;
				default:
					return base.ProcessCmdKey(ref msg, keyData);
			}
		}
	}
}
