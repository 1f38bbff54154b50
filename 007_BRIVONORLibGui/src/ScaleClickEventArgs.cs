using System;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// The value the scale's handle was clicked or dragged to.
	/// </summary>
	public class ScaleClickEventArgs : EventArgs {
		private double mValue;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="BRIVONOR.Lib.Gui.ScaleClickEventArgs"/> class.
		/// </summary>
		/// <param name="value">The value the scale's handle was clicked or dragged
		/// to.</param>
		public ScaleClickEventArgs(double value) {
			// The value is fixed when the event is created; the args expose no setter.
			mValue = value;
		}

		/// <summary>
		/// The value the handle was clicked or dragged to, in the scale's own units.
		/// </summary>
		public double Value {
			get { return mValue; }
		}
	}
}
