namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Main groups of ReportEventTypes.
	/// </summary>
	public enum ReportEventGroupType
	{
		/// <summary>
		/// No events assigned to group.
		/// </summary>
		None,
		/// <summary>
		/// User log in or log out.
		/// </summary>
		UserLogin,
		/// <summary>
		/// Inspection mode, auto controll mode, or defect history mode.
		/// </summary>
		OperationMode,
		/// <summary>
		/// Defect detector start or stop.
		/// </summary>
		DefectDetectionOperations,
		/// <summary>
		/// Report start, stop, pause, restart, or save.
		/// </summary>
		ReportOperations,
		/// <summary>
		/// New job setup.
		/// </summary>
		JobSetupOperations,
		/// <summary>
		/// Lane enable or disable.
		/// </summary>
		LaneOperations,
		/// <summary>
		/// Defect.
		/// </summary>
		Defect,
		/// <summary>
		/// Maximum number of defects per reel or per roll.
		/// </summary>
		MaximumNumberOfDefects,
		/// <summary>
		/// Begin or end of defective range.
		/// </summary>
		DefectiveRange,
		/// <summary>
		/// Reel change event.
		/// </summary>
		ReelChange,
		/// <summary>
		/// User manually exchanges a defect label in the defect log.
		/// </summary>
		LabelManuallyExchanged,
		/// <summary>
		/// Manually entered markers.
		/// </summary>
		ManualMarker,
		/// <summary>
		/// End of reverse run.
		/// </summary>
		EndOfReverseRun,
		/// <summary>
		/// Temporary synchronization of reel and barcode data.
		/// </summary>
		BarcodeSynchronization,
		/// <summary>
		/// External signal control intermission.
		/// </summary>
		ControlIntermissionExternalSignal,
		/// <summary>
		/// Remastering control intermission.
		/// </summary>
		ControlIntermissionRemastering,
		/// <summary>
		/// System performance control intermission.
		/// </summary>
		ControlIntermissionSystemPerformance,
		/// <summary>
		/// Reel speed control intermission.
		/// </summary>
		ControlIntermissionWebSpeed,
		/// <summary>
		/// Position event
		/// </summary>
		Position,
	}
}
