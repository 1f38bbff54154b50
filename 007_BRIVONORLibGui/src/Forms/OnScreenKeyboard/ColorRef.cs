using System.Drawing;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard {
	/// <summary>
	/// Wraps a Color in a reference type so that it can be shared by reference.
	/// </summary>
	public class ColorRef {
		private Color mColor ;

		/// <summary>
		/// Creates a new ColorRef that will use the given Color.
		/// </summary>
		/// <param name="color">The color to use.</param>
		public ColorRef(Color color) {
			mColor = color;
		}
		
		/// <summary>
		/// Converts a ColorRef to a Color.
		/// </summary>
		/// <param name="cr">The ColorRef to convert.</param>
		public static implicit operator Color(ColorRef cr) {
			return cr.mColor;
		}

		/// <summary>
		/// Converts a Color instance to a ColorRef instance. This enables
		/// to directly use a Color instance where a ColorRef is expected.
		/// </summary>
		public static implicit operator ColorRef(Color c) {
			return new ColorRef(c);
		}
	}
}
