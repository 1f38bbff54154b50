using System;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Gui.Localization {
	/// <summary>
	/// This class is a singleton factory for the currently used IUnitConverter implementations.
	/// </summary>
	public class UnitConverters : IUnitConverters {
		#region Static fields
		private static UnitConverters sInstance;
		#endregion
		#region Fields
		private Dictionary<UnitType, IUnitConverter> mConverters;
		/// <summary>
		/// Starts at an invalid value so the constructor's assignment of Metric counts as a change
		/// and fills the dictionary.
		/// </summary>
		private UnitSystem mSelectedUnitSystem = (UnitSystem)(-1);
		#endregion
		#region Constructors
		private UnitConverters() {
			mConverters = new Dictionary<UnitType, IUnitConverter>();
			SelectedUnitSystem = UnitSystem.Metric;
		}
		#endregion

		#region Events
		public event EventHandler UnitConvertersChanged;
		#endregion
		#region Methods
		/// <summary>
		/// Gets or sets the current <see cref="UnitSystem"/>.
		/// This also effects the returned instances of <see cref="IUnitConverter"/>.
		/// The only way to produce another result is to set another <see cref="UnitSystem"/>.
		/// </summary>
		public UnitSystem SelectedUnitSystem {
			get {
				return mSelectedUnitSystem;
			}
			set {
				if (mSelectedUnitSystem != value) {
					mSelectedUnitSystem = value;
					// set references in dictionary
					mConverters.Clear();
					// None is always present with factor 1 and an empty unit.
					mConverters.Add(UnitType.None, new StandardUnitConverter(1, ""));
					// Any other UnitSystem leaves only the None entry, so other lookups throw
					// KeyNotFoundException.
					switch (value) {
						case UnitSystem.Metric: {
							mConverters.Add(UnitType.LengthMilliMeter, new StandardUnitConverter(1000, "mm"));
							mConverters.Add(UnitType.LengthMeter, new StandardUnitConverter(1, "m"));
							break;
						}
						// Factors per base unit: 1000 mm or 39.37 inches per metre, and 3.28 ft
						// per metre. The mm entry shows inches when imperial is selected.
						case UnitSystem.Imperial: {
							mConverters.Add(UnitType.LengthMilliMeter, new StandardUnitConverter(39.37007874015748, "\""));
							mConverters.Add(UnitType.LengthMeter, new StandardUnitConverter(3.280839895013123, "ft"));
							break;
						}
					}

					// raise the UnitConvertersChanged event
					OnUnitConvertersChanged(EventArgs.Empty);
				}
			}
		}
		#endregion
		#region Properties
		public IUnitConverter this[UnitType type] {
			get {
				// An unknown type throws KeyNotFoundException.
				return mConverters[type];
			}
		}
		#endregion
		#region Static properties
		/// <summary>
		/// Gets the only instance of this singleton.
		/// </summary>
		public static UnitConverters Instance {
			get {
				if (sInstance == null) {
					sInstance = new UnitConverters();
				}
				return sInstance;
			}
		}
		#endregion
	
		#region On Methods
		/// <summary>
		/// Raises the UnitConvertersChanged event.
		/// </summary>
		/// <param name="e">The event arguments.</param>
		protected void OnUnitConvertersChanged(EventArgs e) {
			if (UnitConvertersChanged != null)
				UnitConvertersChanged(this, e);
		}
		#endregion
	}
}
