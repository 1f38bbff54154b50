namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// Represents a mechanical push-button.
	/// </summary>
	/// <remarks>
	/// A push button is not toggled. Use a <see cref="BRIVONOR.Lib.Gui.ToggleButton"/>
	/// or <see cref="BRIVONOR.Lib.Gui.CheckButton"/> for that.
	/// </remarks>
	public class PushButton : Button {
		/// <summary>
		/// Initializes a new instance of the <see cref="BRIVONOR.Lib.Gui.PushButton"/> class
		/// drawn with the given <see cref="BRIVONOR.Lib.Gui.ButtonPainter"/>.
		/// </summary>
		public PushButton(ButtonPainter painter) : base(painter) {
		}

		/// <summary>
		/// A push button never latches, so it is drawn down only while the mouse holds it.
		/// </summary>
		protected override bool Pressed {
			get { return false; }
		}
	}
}
