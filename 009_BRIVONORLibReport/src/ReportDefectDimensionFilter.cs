namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Filter implementation to filter defects that match certain defect dimensions.
	/// </summary>
	public class ReportDefectDimensionFilter : ReportEventFilter
	{
		private readonly ReportDefectDimension mDefectDimensions;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="dimensions">The defects dimensions to be filtered.</param>
		/// <param name="active">If true filter is active.</param>
		public ReportDefectDimensionFilter(ReportDefectDimension dimensions, bool active)
			: base(active)
		{
			mDefectDimensions = dimensions;
		}

		/// <summary>
		/// Returns the defect dimensions.
		/// </summary>
		public ReportDefectDimension DefectDimensions
		{
			get { return mDefectDimensions; }
		}

		/// <summary>
		/// Whether the specified event matches the filter criteria.
		/// </summary>
		public override bool Matches(ReportEvent evnt)
		{
			// An inactive filter, a non-defect event and a repeat-length monitoring defect all
			// pass.
			if (!Active || evnt.Defect == null ||
					evnt.Defect.DefectType == ReportDefectType.RepeatLengthMonitoring)
				return true;
			// A bitwise AND, so a filter holding several dimensions matches a defect with any of
			// them. Unknown matches only if the filter includes Unknown.
			return ((evnt.Defect.Dimension & this.DefectDimensions) != 0);
		}

		/// <summary>
		/// Never filter defective ranges.
		/// </summary>
		public override bool FilterDefectiveRange()
		{
			// Defective-range markers are kept regardless of the dimension filter.
			return false;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format("Defect dimension filter: {0}", this.DefectDimensions);
		}
	}
}
