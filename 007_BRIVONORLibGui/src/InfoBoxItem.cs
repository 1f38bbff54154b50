using System;
using System.Drawing;
using System.Windows.Forms;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// Represents a text element within the <see cref="BRIVONOR.Lib.Gui.InfoBox"/>.
	/// </summary>
	public class InfoBoxItem {
		#region TextItem
		/// <summary>
		/// Represents one item of text (either the item name or the value).
		/// </summary>
		public class TextItem {
			private string mText;
			private ScalableFont mFont;
			private Color mColor;

			/// <summary>
			/// The text has changed.
			/// </summary>
			public event EventHandler TextChanged;

			/// <summary>
			/// The font property has changed.
			/// </summary>
			public event EventHandler FontChanged;

			/// <summary>
			/// The <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.TextItem.Color"/> property has changed.
			/// </summary>
			public event EventHandler ColorChanged;

			/// <summary>
			/// Initializes a new instance of the
			/// <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.TextItem"/> class with the given
			/// text, font, and color.
			/// </summary>
			/// <param name="text">The text.</param>
			/// <param name="font">The font.</param>
			/// <param name="color">The text color.</param>
			internal TextItem(string text, ScalableFont font, Color color) {
				mText = text;
				// The font goes through the property, so FontChanged can fire here, but no handler
				// can be attached yet while the constructor runs.
				Font = font;
				mColor = color;
			}

			public string Text {
				get { return mText; }
				set {
					// The string comparison is by value, so assigning equal text raises no event.
					if (mText != value) {
						mText = value;
						OnTextChanged(EventArgs.Empty);
					}
				}
			}

			public ScalableFont Font {
				get { return mFont; }
				set {
					// ScalableFont is compared with the != operator, so unless that type overloads
					// it, an equal but different instance still counts as a change.
					if (mFont != value) {
						mFont = value;
						OnFontChanged(EventArgs.Empty);
					}
				}
			}

			public Color Color {
				get { return mColor; }
				set {
					// Color.Equals also compares the name, so a named color and the same ARGB
					// value given as numbers count as different and raise the event.
					if (!mColor.Equals(value)) {
						mColor = value;
						OnColorChanged(EventArgs.Empty);
					}
				}
			}

			protected virtual void OnTextChanged(EventArgs e) {
				if (TextChanged != null) TextChanged(this, e);
			}

			protected virtual void OnFontChanged(EventArgs e) {
				if (FontChanged != null) FontChanged(this, e);
			}

			protected virtual void OnColorChanged(EventArgs e) {
				if (ColorChanged != null) ColorChanged(this, e);
			}

			/// <summary>
			/// Returns the font scaled by the given factor.
			/// </summary>
			/// <param name="factor">A nonnegative scale factor.</param>
			/// <returns>The scaled <see cref="System.Drawing.Font"/>.</returns>
			/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="factor"/>
			/// is negative.</exception>
			public Font GetScaledFont(float factor) {
				// A negative factor is rejected by the scalable font, and that exception reaches
				// the caller unchanged.
				return mFont.GetScaledFont(factor);
			}
		}
		#endregion

		#region Element edge events
		/// <summary>
		/// The value of the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.ShowName"/> property has
		/// changed.
		/// </summary>
		public event EventHandler ShowNameChanged;

		/// <summary>
		/// The value of the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.ShowValue"/> property has
		/// changed.
		/// </summary>
		public event EventHandler ShowValueChanged;

		/// <summary>
		/// The value of <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.Margin" /> has changed.
		/// </summary>
		public event EventHandler MarginChanged;

		/// <summary>
		/// The <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.Enabled"/> property has changed.
		/// </summary>
		public event EventHandler EnabledChanged;

		/// <summary>
		/// The value of the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.Lines"/> property has
		/// changed.
		/// </summary>
		public event EventHandler LinesChanged;
		#endregion

		/// <summary>
		/// Name and value are fixed at construction; only their contents can change, so code that
		/// listens to them never needs to attach again.
		/// </summary>
		private TextItem mName;
		private TextItem mValue;
		private Padding mMargin;
		private bool mShowName;
		private bool mShowValue;
		private bool mEnabled;
		private int mLines;

		#region Constructors and Destructor
		/// <summary>
		/// Initializes a new instance of the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem" />
		/// class with the given name and value text items, separation margin,
		/// display properties, and lines setting.
		/// </summary>
		/// <param name="name">The name text item.</param>
		/// <param name="value">The value text item.</param>
		/// <param name="margin">The separation margin.</param>
		/// <param name="showName">The show name property.</param>
		/// <param name="showValue">The show value property.</param>
		/// <param name="enabled">The enabled property.</param>
		/// <param name="lines">The lines setting.</param>
		/// <remarks>Called only by <see cref="BRIVONOR.Lib.Gui.InfoBox"/>.</remarks>
		internal InfoBoxItem(TextItem name, TextItem value, Padding margin,
			bool showName, bool showValue, bool enabled, int lines) {
			// The constructor raises no changed events; these only fire for later changes made
			// through the properties.
			mName = name;
			mValue = value;
			mMargin = margin;
			mShowName = showName;
			mShowValue = showValue;
			mEnabled = enabled;
			mLines = lines;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The name text item.
		/// </summary>
		public TextItem Name {
			get { return mName; }
		}

		/// <summary>
		/// The value text item.
		/// </summary>
		public TextItem Value {
			get { return mValue; }
		}

		/// <summary>
		/// The horizontal and vertical space separating the name from the value, or
		/// invalid (-1, -1) if fixed spacing is not used.
		/// </summary>
		public Padding Margin {
			get { return mMargin; }
			set {
				// Padding compares by value, so assigning an equal margin raises no event; (-1,
				// -1) means fixed spacing is not used.
				if (mMargin != value) {
					mMargin = value;
					OnMarginChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// True to show the name text item.
		/// </summary>
		public bool ShowName {
			get { return mShowName; }
			set {
				if (mShowName != value) {
					mShowName = value;
					OnShowNameChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// True to show the value text item.
		/// </summary>
		public bool ShowValue {
			get { return mShowValue; }
			set {
				if (mShowValue != value) {
					mShowValue = value;
					OnShowValueChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// True to have the item enabled, false for disabled. An disabled item cannot
		/// receive user input and may be drawn differently than an enabled item
		/// (typically it's grayed out).
		/// </summary>
		public bool Enabled {
			get { return mEnabled; }
			set {
				if (mEnabled != value) {
					mEnabled = value;
					OnEnabledChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The structure and ordering of lines the text is displayed in.
		/// Negative numbers indicate order from the last line upward (e.g. -2 means
		/// second line from bottom), whereas 1, 2, 3, etc. indicate line numbers
		/// from the top going down.
		/// </summary>
		/// <seealso cref="BRIVONOR.Lib.Gui.InfoBox.Lines"/>
		public int Lines {
			get { return mLines; }
			set {
				// Lines is stored as given with no range check; negative values count from the
				// bottom, for example -1 is the last line.
				if (mLines != value) {
					mLines = value;
					OnLinesChanged(EventArgs.Empty);
				}
			}
		}
		#endregion

		#region Events
		/// <summary>
		/// Fires the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.MarginChanged"/> event.
		/// </summary>
		protected virtual void OnMarginChanged(EventArgs e) {
			if (MarginChanged != null) MarginChanged(this, e);
		}

		/// <summary>
		/// Fires the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.ShowNameChanged"/> event.
		/// </summary>
		protected virtual void OnShowNameChanged(EventArgs e) {
			if (ShowNameChanged != null) ShowNameChanged(this, e);
		}

		/// <summary>
		/// Fires the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.ShowValueChanged"/> event.
		/// </summary>
		protected virtual void OnShowValueChanged(EventArgs e) {
			if (ShowValueChanged != null) ShowValueChanged(this, e);
		}

		/// <summary>
		/// Fires the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.EnabledChanged"/> event.
		/// </summary>
		protected virtual void OnEnabledChanged(EventArgs e) {
			if (EnabledChanged != null) EnabledChanged(this, e);
		}

		/// <summary>
		/// Fires the <see cref="BRIVONOR.Lib.Gui.InfoBoxItem.LinesChanged"/> event.
		/// </summary>
		protected virtual void OnLinesChanged(EventArgs e) {
			if (LinesChanged != null) LinesChanged(this, e);
		}
		#endregion
	}
}
