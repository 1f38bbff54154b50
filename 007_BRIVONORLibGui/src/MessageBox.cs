using System;
#region Using directives

using System.Drawing;
using System.Windows.Forms;

using BRIVONOR.Lib.Gui.Styles;

#endregion

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// A modal form similar to the native message box.
	/// </summary>
	/// <remarks>
	/// This control relies on the <see cref="DialogBuilderControl" /> class.
	/// </remarks>
	public class MessageBox : DialogBuilderControl
	{
		// currently fixed properties
		private static readonly Color FormBorderColor = BRIVONORColor.Grey5;
		private static readonly Color BackgroundColor = BRIVONORColor.Grey1;
		/// <summary>
		/// Background of the title bar, used only when the icon is Error.
		/// </summary>
		private static readonly Color ErrorBarColor = Color.FromArgb(224, 80, 80);
		
		/// <summary>
		/// Used as the padding width of the grey frame around the inner content.
		/// </summary>
		private static readonly int FormBorderWidth = 11;
		/// <summary>
		/// Caps the width that the title and message take by themselves; longer text wraps.
		/// </summary>
		private static readonly int MaxTextWidth = 500;
		
		private static readonly Font TitleFont = BRIVONORFont.Bold.XL;
		private static readonly Font MessageFont = BRIVONORFont.Bold.M;

		static float sDefaultScaleFactor = 1f;

		private OkButton mOkButton;
		private CancelButton mCancelButton;
		
		
		/// <summary>
		/// Initializes a new instance of the <see cref="MessageBox" /> class.
		/// </summary>
		/// <param name="buttons">
		/// One of the <see cref="MessageBoxButtons" /> values
		/// that indicates the buttons to displays on the message box.
		/// </param>
		/// <exception cref="NotSupportedException"><paramref name="buttons" /> is not supported.</exception>
		public MessageBox(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			// Only OK and OKCancel are supported; every other value throws before the form is
			// built.
			if (buttons != MessageBoxButtons.OK && buttons != MessageBoxButtons.OKCancel) {
				throw new NotSupportedException("Only 'OK' and 'Cancel' buttons are supported.");
			}
			
			// constructing the form
			Form form = new Form();
			
			// The parent form must be set first, because the Form property, the key handlers and
			// the layout all depend on it.
			Parent = form;
			ScaleFactor = DefaultScaleFactor;
			
			form.ShowInTaskbar = false;
			form.FormBorderStyle = FormBorderStyle.None;
			form.StartPosition = FormStartPosition.CenterScreen;
			form.KeyDown += Form_KeyDown;
			
			// setting styles for the container
			RootContainerSizeMode = new SizeMode(ContainerSizeMode.SetParentSize);
			BorderWidth = 1;
			BorderColor = Color.Black;
			Padding = new Padding(FormBorderWidth);
			BackColor = FormBorderColor;
			
			using (NewRow()) {
				using (NewColumn()) {
					Column.Padding = new Padding(20);
					Column.WrapInControl();
					ContainerControl.BackColor = BackgroundColor;
					
					// the title
					if (title != null) {
						TextBlock titleControl = AddText(title, TitleFont);
						titleControl.WordWrap = true;
						titleControl.MaxAutoMinWidth = MaxTextWidth;
						if (icon == MessageBoxIcon.Error) {
							titleControl.HorizontalAlignment = StringAlignment.Center;
							titleControl.VerticalAlignment = StringAlignment.Center;
							titleControl.BackColor = ErrorBarColor;
							titleControl.Padding = new Padding(5);
						}
						Space(40);
					}
					
					// the message text
					if (text != null) {
						TextBlock messageControl = AddText(text, MessageFont);
						messageControl.WordWrap = true;
						messageControl.MaxAutoMinWidth = MaxTextWidth;
						Space(40);
					}
					
					// buttons
					using (NewRow()) {
						Space(0, 0.2f);
						mOkButton = new OkButton();
						mOkButton.Click += OkButton_Click;
						Add(mOkButton);
						if (buttons == MessageBoxButtons.OKCancel) {
							Space(0, 0.6f);

							mCancelButton = new CancelButton();
							mCancelButton.Click += CancelButton_Click;
							Add(mCancelButton);
						}
						Space(0, 0.2f);
					}
				}
			}
			
			// Lays out the dialog up front so the form has its final size before ShowDialog
			// centres it on screen.
			OnLayouting(Rectangle.Empty);
		}
		
		
		/// <summary>
		/// Displays a message dialog containing the specified text.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		public static DialogResult Show(string text)
		{
			return Show(text, null, MessageBoxButtons.OK, MessageBoxIcon.None);
		}
		
		
		/// <summary>
		/// Displays a message dialog containing the specified text
		/// and caption.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="title">The text to display in the title bar of the message box.</param>
		public static DialogResult Show(string text, string title)
		{
			return Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.None);
		}
		
		/// <summary>
		/// Displays a message dialog containing the specified text and
		/// the specified buttons.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxButtons"/> values that specifies which buttons to display in the message box.</param>
		public static DialogResult Show(string text, MessageBoxButtons buttons)
		{
			return Show(text, null, buttons, MessageBoxIcon.None);
		}
		
		/// <summary>
		/// Displays a message dialog containing the specified text, caption, and buttons.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="title">The text to display in the title bar of the message box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxButtons"/> values that specifies which buttons to display in the message box.</param>
		public static DialogResult Show(string text, string title, MessageBoxButtons buttons)
		{
			return Show(text, title, buttons, MessageBoxIcon.None);
		}
		
		/// <summary>
		/// Displays a message dialog containing the specified text, caption, buttons, and icon.
		/// </summary>
		/// <param name="text">The text to display in the message box.</param>
		/// <param name="title">The text to display in the title bar of the message box.</param>
		/// <param name="buttons">One of the <see cref="MessageBoxButtons"/> values that specifies which buttons to display in the message box.</param>
		/// <param name="icon">One of the <see cref="MessageBoxIcon"/> values that specifies which icon to display in the message box.</param>
		public static DialogResult Show(string text, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			MessageBox box = new MessageBox(text, title, buttons, icon);
			DialogResult result = box.Form.ShowDialog();
			// The box is disposed after the modal loop returns. The form is only closed, so it is
			// not disposed here.
			box.Dispose();
			return result;
		}


		/// <summary>
		/// Gets or sets the default <see cref="DialogControl.ScaleFactor" /> for all <see cref="MessageBox" /> instances.
		/// </summary>
		public static float DefaultScaleFactor
		{
			get { return sDefaultScaleFactor; }
			set { sDefaultScaleFactor = value; }
		}
		
		/// <summary>
		/// Gets the <see cref="Form" />.
		/// </summary>
		public Form Form
		{
			get { return FindForm(); }
		}


		private void Form_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyData) {
				case Keys.Enter:
					OkButton_Click(mOkButton, EventArgs.Empty);
					break;
				case Keys.Escape:
					// With the OK button only, Escape still closes with Cancel; mCancelButton is
					// null then but is not used.
					CancelButton_Click(mCancelButton, EventArgs.Empty);
					break;
				default:
					// Other keys are passed to this control's OnKeyDown, not to the form.
					base.OnKeyDown(e);
					break;
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			Form.DialogResult = DialogResult.Cancel;
			Form.Close();
		}
		
		private void OkButton_Click(object sender, EventArgs e)
		{
			Form.DialogResult = DialogResult.OK;
			Form.Close();
		}
	}
}
