namespace BRIVONOR.Lib {
	/// <summary>
	/// A min/max pair. Nothing here checks that Min is not greater than Max.
	/// </summary>
	public struct MinMaxDecimal {
		private decimal mMin;
		private decimal mMax;

		public MinMaxDecimal(decimal min, decimal max) {
			this.mMin = min;
			this.mMax = max;
		}

		/// <summary>
		/// Gets or sets the minimum of this MinMaxDecimal.
		/// </summary>
		public decimal Min {
			get { return mMin; }
			set { mMin = value; }
		}

		/// <summary>
		/// Gets or sets the maximum of this MinMaxDecimal.
		/// </summary>
		public decimal Max {
			get { return mMax; }
			set { mMax = value; }
		}

		/// <summary>
		/// Both values are converted to double, which can lose decimal precision.
		/// </summary>
		public MinMaxDouble ToDouble() {
			return new MinMaxDouble((double)mMin, (double)mMax);
		}
	}
}
