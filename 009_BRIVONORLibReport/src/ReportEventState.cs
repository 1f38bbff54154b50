using System;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Represents the different states of report events.
	/// </summary>
	[Flags]
	public enum ReportEventState
	{
		/// <summary>
		/// Event has no state
		/// </summary>
		None		= 0,
		/// <summary>
		/// Event is shown in report and is relevant to QM report
		/// </summary>
		Active		= 1,
		/// <summary>
		/// Defect event is not shown in report and is not relevant to QM report
		/// </summary>
		Inactive	= 2,
		/// <summary>
		/// Defect event is shown in report but is not relevant to QM report
		/// </summary>
		Review		= 4,
		/// <summary>
		/// Event that the rewinder acts on: an active one
		/// </summary>
		Set			= Active,
		/// <summary>
		/// Event that is no defect: PdfReporter marks the events of an excluded range so
		/// </summary>
		NoDefect	= 16
	}
}
