using System;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Represents the defect dimensions
	/// </summary>
	[Flags]
	public enum ReportDefectDimension
	{
		/// <summary>
		/// Not specified
		/// </summary>
		None		= 0,

		/// <summary>
		/// Length of the detected area is between 0 and 5 mm
		/// </summary>
		Small		= 1,

		/// <summary>
		/// Length of the detected area is between 5 and 30 mm
		/// </summary>
		Medium		= 2,

		/// <summary>
		/// Length of the detected area is from 30 mm on
		/// </summary>
		Large		= 4,

		/// <summary>
		/// A dimension the report names "Undefined"
		/// </summary>
		Undefined	= 8,

		/// <summary>
		/// A dimension the report names "Inside"
		/// </summary>
		Inside		= 16,

		/// <summary>
		/// Unknown, not specified
		/// </summary>
		Unknown		= 0x40000000
	}
}
