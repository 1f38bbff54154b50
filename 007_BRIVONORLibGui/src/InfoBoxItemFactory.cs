using System;
using System.Windows.Forms;
using System.ComponentModel;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// This factory can be used in application-wide shared code that needs to create instances of
	/// <see cref="InfoBoxItem"/>. 
	/// </summary>
	public class InfoBoxItemFactory {
		private InfoBoxItem.TextItem mDefaultName;
		private InfoBoxItem.TextItem mDefaultValue;
		private Padding mDefaultMargin;
		private bool mDefaultShowName;

		private bool mDefaultShowValue;
		private bool mDefaultEnabled;
		private int mDefaultLines;

		public InfoBoxItemFactory() {
			// Name and value share one ScalableFont instance, and CreateItem passes it on without
			// copying it.
			ScalableFont font = new ScalableFont(BRIVONORFont.Regular.L);
			mDefaultName = new InfoBoxItem.TextItem(null, font, BRIVONORColor.Black);
			mDefaultValue = new InfoBoxItem.TextItem(null, font, BRIVONORColor.Black);
			mDefaultMargin = Padding.Empty;
			mDefaultShowName = true;
			mDefaultShowValue = true;
			mDefaultEnabled = true;
			mDefaultLines = 1;
		}

		/// <summary>
		/// Gets or sets the InfoBoxItem.TextItem that defines the default properties of
		/// the name of the created instances of <see cref="InfoBoxItem"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">If the given item is null.</exception>
		public InfoBoxItem.TextItem DefaultName {
			get {
				return mDefaultName;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException();
				}
				mDefaultName = value;
			}
		}

		/// <summary>
		/// Gets or sets the InfoBoxItem.TextItem that defines the default properties of
		/// the value of the created instances of <see cref="InfoBoxItem"/>.
		/// </summary>
		/// <exception cref="ArgumentNullException">If the given item is null.</exception>
		public InfoBoxItem.TextItem DefaultValue {
			get {
				return mDefaultValue;
			}
			set {
				if (value == null) {
					throw new ArgumentNullException();
				}
				mDefaultValue = value;
			}
		}

		/// <summary>
		/// Gets or sets the default margin of the created instances of <see cref="InfoBoxItem"/>.
		/// </summary>
		public Padding DefaultMargin {
			get {
				return mDefaultMargin;
			}
			set {
				mDefaultMargin = value;
			}
		}

		public bool DefaultShowName {
			get {
				return mDefaultShowName;
			}
			set {
				mDefaultShowName = value;
			}
		}

		public bool DefaultShowValue {
			get {
				return mDefaultShowValue;
			}
			set {
				mDefaultShowValue = value;
			}
		}

		public int DefaultLines {
			get {
				return mDefaultLines;
			}
			set {
				mDefaultLines = value;
			}
		}

		/// <summary>
		/// Creates a new InfoBoxItem that is independend from all other instances. This means you can
		/// change it's properties without effecting them.
		/// </summary>
		public InfoBoxItem CreateItem() {
			// Creates new TextItems for each item. Font references and colours are passed on as
			// they are, so a shared Font object is still shared.
			InfoBoxItem.TextItem name = new InfoBoxItem.TextItem(mDefaultName.Text, mDefaultName.Font, mDefaultName.Color);
			InfoBoxItem.TextItem value = new InfoBoxItem.TextItem(mDefaultValue.Text, mDefaultValue.Font, mDefaultValue.Color);
			// mDefaultEnabled is always true, because no member here changes it.
			return new InfoBoxItem(name, value, mDefaultMargin, mDefaultShowName, mDefaultShowValue, mDefaultEnabled, mDefaultLines);
		}

		/// <summary>
		/// Creates a new InfoBoxItem that is independend from all other instances. This means you can
		/// change it's properties without effecting them.
		/// The new instance will use the given texts for the name of the item and the value.
		/// </summary>
		/// <param name="nameText">The text that will be used for the name of the item.</param>
		/// <param name="valueText">The text that will be used for the value of the item.</param>
		public InfoBoxItem CreateItem(string nameText, string valueText) {
			// The given texts replace the default texts, and may be null.
			InfoBoxItem.TextItem name = new InfoBoxItem.TextItem(nameText, mDefaultName.Font, mDefaultName.Color);
			InfoBoxItem.TextItem value = new InfoBoxItem.TextItem(valueText, mDefaultValue.Font, mDefaultValue.Color);
			return new InfoBoxItem(name, value, mDefaultMargin, mDefaultShowName, mDefaultShowValue, mDefaultEnabled, mDefaultLines);
		}
	}
}
