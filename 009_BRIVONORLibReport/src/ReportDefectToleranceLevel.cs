using System;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Represents the defect tolerance levels
	/// </summary>
	[Flags]
	public enum ReportDefectToleranceLevel
	{
		/// <summary>
		/// Not specified
		/// </summary>
		None		= 0,

		/// <summary>
		/// The XML names are "Low", "Medium" and "High"; any other name parses as Unknown.
		/// </summary>
		Low			= 1,

		Medium		= 2,

		High		= 4,

		/// <summary>
		/// Unknown, not specified
		/// </summary>
		Unknown		= 0x40000000
	}
}
