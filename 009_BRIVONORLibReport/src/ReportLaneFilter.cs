using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Filters defects from a specified lane.
	/// </summary>
	public class ReportLaneFilter : ReportEventFilter
	{
		private readonly ReadOnlyCollection<int> mLaneNumbers;

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="lanes">The list of lane numbers to filter.</param>
		/// <param name="active">If true filter is active.</param>
		public ReportLaneFilter(IList<int> lanes, bool active)
			: base(active)
		{
			// Wraps the caller's list without copying it, so later changes to that list change
			// what the filter matches. A null list throws.
			mLaneNumbers = new ReadOnlyCollection<int>(lanes);
		}

		/// <summary>
		/// Returns the list of lane numbers to filter.
		/// </summary>
		public ReadOnlyCollection<int> LaneNumbers
		{
			get { return mLaneNumbers; }
		}

		/// <summary>
		/// Whether the specified event matches the filter criteria.
		/// </summary>
		public override bool Matches(ReportEvent evnt)
		{
			// An inactive filter and a non-defect event always pass.
			if (!Active || evnt.Defect == null)
				return true;
			int lane = evnt.Defect.LaneNumber;
			// A linear scan; an empty lane list rejects every defect while the filter is active.
			foreach (int i in LaneNumbers)
			{
				if (lane == i)
					return true;
			}
			return false;
		}

		/// <summary>
		/// Never filter defective ranges.
		/// </summary>
		public override bool FilterDefectiveRange()
		{
			return false;
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			// Formats the collection object itself, not the lane numbers.
			return string.Format("Lane filter: {0}", this.LaneNumbers);
		}
	}
}
