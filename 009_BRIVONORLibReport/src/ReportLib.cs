using System.Collections.Generic;

using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Report;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Enumeration of the report event types as they can occur during operation.
	/// </summary>
	public enum ReportEventType
	{
		#region Event List

		/// <summary>
		/// No event type.
		/// </summary>
		None,

		/// <summary>
		/// A user has logged in.
		/// </summary>
		UserLogin,

		/// <summary>
		/// The user has logged out.
		/// </summary>
		UserLogout,

		/// <summary>
		/// Members without an explicit value number from 0 in declaration order, so new kinds
		/// belong at the end, before Unknown, or stored and compared values shift.
		/// </summary>
		InspectionMode,
		AutoMode,
		DefectHistoryMode,

		ReportStart,
		ReportStop,
		ReportPause,
		ReportRestart,
		ReportSave,

		Remaster,

		DefectDetectionStart,
		DefectDetectionStop,

		ControlFrozen,
		ControlReactivated,

		LaneOn,
		LaneOff,

		ReelChange,

		Defect,

		MaxNumErrors,
		MaxNumErrorsPerLane,
		MaxNumErrorsPerReel,

		DefectiveRangeBegin,
		DefectiveRangeEnd,

		ManualFlagger,
		ManualFlagger1,
		ManualFlagger2,
		ManualFlagger3,

		BarcodeSynchronization,

		ReverseRun,

		NewSetup,
		SetupCompleted,

		/// <summary>
		/// Cause-specific freeze and reactivation pairs follow the generic ControlFrozen pair.
		/// </summary>
		ControlFrozen_Speed,
		ControlReactivated_Speed,

		ControlFrozen_Overload,
		ControlReactivated_Overload,

		ControlFrozen_Remaster,
		ControlReactivated_Remaster,

		LabelExchanged,

		NewJobSetup,
		JobSetupCompleted,

		ControlFrozen_SpeedLow,
		ControlReactivated_SpeedLow,

		ControlFrozen_SpeedIncrease,
		ControlFrozen_SpeedDecrease,
		ControlReactivated_SpeedChange,

		ControlFrozen_ExternalSignal,
		ControlReactivated_ExternalSignal,

		ControlFrozen_UnwinderReelChange,
		ControlReactivated_UnwinderReelChange,

		ControlActive,
		ControlInactive,

		Position,
		Comment,
		Remark,
		Scratch,
		Clipping,
		ColorCheck,
		QuantityOfLabels,
		DefectDensity,
		AutomaticTimedMarker,
		AutomaticLengthMarker,
		AutomaticDefectMarker,
		FrontDetectionEnabled,
		FrontDetectionDisabled,
		FrontDetectionPausedAfterStop,
		FrontDetectionPausedSilent,
		FrontDetectionReleasedAfterStop,
		FrontDetectionReleasedSilent,
		ControlIntermissionBegin,
		ControlIntermissionEnd,
		ManualStop,
		ManualServerContactStop,
		AutomaticStopOnServerContactError,
		AutomaticStopOnFilmSplice,
		AutomaticStopOnRunOut,
		AutomaticStopOn2DCodeMissingRetriesExceeded,
		ManualStart,
		ManualStartAfterServerContactStop,
		AutomaticStartOnFilmSpliceEnd,
		AutomaticStartOnRunOutEnd,
		AutomaticStartOn2DCodeAvailable,

		/// <summary>
		/// Set far above the implicitly numbered members so it cannot collide with them as the list
		/// grows.
		/// </summary>
		Unknown = (1 << 30),

		#endregion
	}

	/// <summary>
	/// Enumeration of the available report filter settings.
	/// </summary>
	public enum ReportFilterType
	{
		/// <summary>
		/// Values number from 0 in declaration order.
		/// </summary>
		EventType,
		EventState,
		DefectType,

		LaneNumber,

		PositionInRepeat,

		DefectDimension,

		Combined,
	}

	/// <summary>
	/// Enumeration of the position origin types for position based events.
	/// </summary>
	public enum ReportPositionOrigin
	{
		/// <summary>
		/// Position based events measure from one of these origins.
		/// </summary>
		JobStart,
		ReelEnd,
	}
}
