/*
 * Translates between the report enums and the text names used in the XML data, in both directions.
 * The static constructor fills one enum-to-text table per enum, then builds most text-to-enum
 * tables by inverting those, and adds a few parse-only aliases. The text getters index the forward
 * tables directly and throw for values without an entry. The parse methods never throw for
 * unmatched text and fall back to an Unknown member, or to Active for event states.
 * CheckCompleteness runs every named enum value through the getters, so a missing table entry
 * shows up as an exception.
 */
using System;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Report.Xml
{
	/// <summary>
	/// Provides methods to translate strings repectively between enumerated types
	/// and internal use in a report.
	/// </summary>
	internal static class XmlStringTranslator
	{
		#region Constructors
		// ---------------------
		// constructors
		// ---------------------
		static XmlStringTranslator()
		{
			// Only JobStart and ReelEnd get names, and ReelEnd is written as "DistFromRollEnd".
			// There is no inverse table, so position origins can be turned into text here but not
			// parsed back.
			sPositionOriginTextDict.Add(ReportPositionOrigin.JobStart,	"DistFromJobStart");
			sPositionOriginTextDict.Add(ReportPositionOrigin.ReelEnd,	"DistFromRollEnd");

			// Event group names; None, UserLogin and Position get no entry.
			sEventGroupTypeTextDict.Add(ReportEventGroupType.OperationMode,						"OperationMode");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.DefectDetectionOperations,			"DefectDetectionOperations");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ReportOperations,					"ReportOperations");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.JobSetupOperations,				"JobSetupOperations");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.LaneOperations,					"LaneOperations");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.Defect,							"Defect");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.MaximumNumberOfDefects,			"MaximumNumberOfDefects");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.DefectiveRange,					"DefectiveRange");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ReelChange,						"ReelChange");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.LabelManuallyExchanged,			"LabelManuallyExchanged");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ManualMarker,						"ManualMarker");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.EndOfReverseRun,					"EndOfReverseRun");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.BarcodeSynchronization,			"BarcodeSynchronization");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ControlIntermissionExternalSignal, "ControlIntermissionExternalSignal");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ControlIntermissionRemastering,	"ControlIntermissionRemastering");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ControlIntermissionSystemPerformance,	"ControlIntermissionSystemPerformance");
			sEventGroupTypeTextDict.Add(ReportEventGroupType.ControlIntermissionWebSpeed,		"ControlIntermissionWebSpeed");

			// Every text must be unique and every key a distinct enum value. Dictionary.Add throws
			// on a duplicate key in this table or in the inverted one built below. That exception
			// escapes the static constructor as a TypeInitializationException, after which every
			// member of this class fails.
			sEventTypeTextDict.Add(ReportEventType.UserLogin,								"UserLogin");
			sEventTypeTextDict.Add(ReportEventType.UserLogout,								"UserLogout");
			sEventTypeTextDict.Add(ReportEventType.InspectionMode,							"InspectionMode");
			sEventTypeTextDict.Add(ReportEventType.AutoMode,								"AutoMode");
			sEventTypeTextDict.Add(ReportEventType.DefectHistoryMode,						"DefectHistoryMode");
			sEventTypeTextDict.Add(ReportEventType.ReportStart,								"ReportStart");
			sEventTypeTextDict.Add(ReportEventType.ReportStop,								"ReportStop");
			sEventTypeTextDict.Add(ReportEventType.ReportPause,								"ReportPause");
			sEventTypeTextDict.Add(ReportEventType.ReportRestart,							"ReportRestart");
			sEventTypeTextDict.Add(ReportEventType.ReportSave,								"ReportSave");
			sEventTypeTextDict.Add(ReportEventType.Remaster,								"Remaster");
			sEventTypeTextDict.Add(ReportEventType.DefectDetectionStart,					"DefectDetectionStart");
			sEventTypeTextDict.Add(ReportEventType.DefectDetectionStop,						"DefectDetectionStop");
			sEventTypeTextDict.Add(ReportEventType.ReelChange,								"ReelChange");
			sEventTypeTextDict.Add(ReportEventType.Defect,									"Defect");
			sEventTypeTextDict.Add(ReportEventType.MaxNumErrors,							"MaxNumErrors");
			sEventTypeTextDict.Add(ReportEventType.MaxNumErrorsPerLane,						"MaxNumErrorsPerLane");
			sEventTypeTextDict.Add(ReportEventType.MaxNumErrorsPerReel,						"MaxNumErrorsPerReel");
			sEventTypeTextDict.Add(ReportEventType.LaneOn,									"LaneOn");
			sEventTypeTextDict.Add(ReportEventType.LaneOff,									"LaneOff");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen,							"ControlFrozen");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated,						"ControlReactivated");
			sEventTypeTextDict.Add(ReportEventType.DefectiveRangeBegin,						"DefectiveRangeBegin");
			sEventTypeTextDict.Add(ReportEventType.DefectiveRangeEnd,						"DefectiveRangeEnd");
			sEventTypeTextDict.Add(ReportEventType.ManualFlagger,							"ManualFlagger");
            sEventTypeTextDict.Add(ReportEventType.ManualFlagger1,						    "ManualFlagger1");
            sEventTypeTextDict.Add(ReportEventType.ManualFlagger2,						    "ManualFlagger2");
            sEventTypeTextDict.Add(ReportEventType.ManualFlagger3,						    "ManualFlagger3");
			sEventTypeTextDict.Add(ReportEventType.BarcodeSynchronization,					"BarcodeSynchronization");
			sEventTypeTextDict.Add(ReportEventType.ReverseRun,								"ReverseRun");
			sEventTypeTextDict.Add(ReportEventType.NewSetup,								"NewSetup");
			sEventTypeTextDict.Add(ReportEventType.SetupCompleted,							"SetupCompleted");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_Speed,						"ControlFrozen_Speed");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_Speed,				"ControlReactivated_Speed");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_Overload,					"ControlFrozen_Overload");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_Overload,				"ControlReactivated_Overload");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_Remaster,					"ControlFrozen_Remaster");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_Remaster,				"ControlReactivated_Remaster");
			sEventTypeTextDict.Add(ReportEventType.LabelExchanged,							"LabelExchanged");
			sEventTypeTextDict.Add(ReportEventType.NewJobSetup,								"NewJobSetup");
			sEventTypeTextDict.Add(ReportEventType.JobSetupCompleted,						"JobSetupCompleted");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_SpeedLow,					"ControlFrozen_SpeedLow");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_SpeedLow,				"ControlReactivated_SpeedLow");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_SpeedIncrease,				"ControlFrozen_SpeedIncrease");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_SpeedDecrease,				"ControlFrozen_SpeedDecrease");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_SpeedChange,			"ControlReactivated_SpeedChange");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_ExternalSignal,			"ControlFrozen_ExternalSignal");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_ExternalSignal,		"ControlReactivated_ExternalSignal");
			sEventTypeTextDict.Add(ReportEventType.ControlFrozen_UnwinderReelChange,		"ControlFrozen_UnwinderReelChange");
			sEventTypeTextDict.Add(ReportEventType.ControlReactivated_UnwinderReelChange,	"ControlReactivated_UnwinderReelChange");
			sEventTypeTextDict.Add(ReportEventType.ControlActive,							"ControlActive");
			sEventTypeTextDict.Add(ReportEventType.ControlInactive,							"ControlInactive");
			sEventTypeTextDict.Add(ReportEventType.Position,								"Position");
			sEventTypeTextDict.Add(ReportEventType.Comment,									"Comment");
			sEventTypeTextDict.Add(ReportEventType.Remark,									"Remark");
			sEventTypeTextDict.Add(ReportEventType.Scratch,									"Scratch");
			sEventTypeTextDict.Add(ReportEventType.Clipping,								"Clipping");
			sEventTypeTextDict.Add(ReportEventType.ColorCheck,								"ColorCheck");
			sEventTypeTextDict.Add(ReportEventType.QuantityOfLabels,						"QuantityOfLabels");
			sEventTypeTextDict.Add(ReportEventType.DefectDensity,							"DefectDensity");
			sEventTypeTextDict.Add(ReportEventType.AutomaticTimedMarker,					"AutomaticTimedMarker");
			sEventTypeTextDict.Add(ReportEventType.AutomaticLengthMarker,					"AutomaticLengthMarker");
			sEventTypeTextDict.Add(ReportEventType.AutomaticDefectMarker,					"AutomaticDefectMarker");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionEnabled,					"FrontDetectionEnabled");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionDisabled,					"FrontDetectionDisabled");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionPausedAfterStop,			"FrontDetectionPausedAfterStop");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionPausedSilent,				"FrontDetectionPausedSilent");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionReleasedAfterStop,			"FrontDetectionReleasedAfterStop");
			sEventTypeTextDict.Add(ReportEventType.FrontDetectionReleasedSilent,			"FrontDetectionReleasedSilent");
			sEventTypeTextDict.Add(ReportEventType.ControlIntermissionBegin,				"ControlIntermissionBegin");
			sEventTypeTextDict.Add(ReportEventType.ControlIntermissionEnd,					"ControlIntermissionEnd");
			sEventTypeTextDict.Add(ReportEventType.ManualStop,								"ManualStop");
			sEventTypeTextDict.Add(ReportEventType.ManualServerContactStop,					"ManualServerContactStop");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStopOnServerContactError,		"AutomaticStopOnServerContactError");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStopOnFilmSplice,				"AutomaticStopOnFilmSplice");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStopOnRunOut,					"AutomaticStopOnRunOut");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStopOn2DCodeMissingRetriesExceeded,	"AutomaticStopOn2DCodeMissingRetriesExceeded");
			sEventTypeTextDict.Add(ReportEventType.ManualStart,								"ManualStart");
			sEventTypeTextDict.Add(ReportEventType.ManualStartAfterServerContactStop,		"ManualStartAfterServerContactStop");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStartOnFilmSpliceEnd,			"AutomaticStartOnFilmSpliceEnd");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStartOnRunOutEnd,				"AutomaticStartOnRunOutEnd");
			sEventTypeTextDict.Add(ReportEventType.AutomaticStartOn2DCodeAvailable,			"AutomaticStartOn2DCodeAvailable");
			sEventTypeTextDict.Add(ReportEventType.Unknown,									"Unknown");
			// Inverts the table just filled, so each event type text parses back to its own
			// member, e.g. "LaneOff" to ReportEventType.LaneOff.
			foreach (KeyValuePair<ReportEventType, string> kvp in sEventTypeTextDict)
			{
				sEventTypeDict.Add(kvp.Value, kvp.Key);
			}
			// special handling for old entries 
			sEventTypeDict.Add("ControlFrozenSpeedLow", ReportEventType.ControlFrozen);
			// These legacy spellings without an underscore are parse-only aliases.
			// "ControlFrozenSpeedLow" resolves to ControlFrozen and "ControlReactivatedSpeedLow"
			// to ControlReactivated, not to the _SpeedLow members. Text output never produces
			// them, so a read-and-write round trip turns them into "ControlFrozen" and
			// "ControlReactivated".
			sEventTypeDict.Add("ControlReactivatedSpeedLow", ReportEventType.ControlReactivated);

			// Set has the same value as Active, so the Active entry also serves Set. Adding Set as
			// a separate key would make Add throw. None has no entry.
			sEventStateTextDict.Add(ReportEventState.Active,		"Active");
			sEventStateTextDict.Add(ReportEventState.Inactive,		"Inactive");
			sEventStateTextDict.Add(ReportEventState.Review,		"Review");
			sEventStateTextDict.Add(ReportEventState.NoDefect,		"NoDefect");
			// Inverts the state table so "Active", "Inactive", "Review" and "NoDefect" parse back
			// to their members.
			foreach (KeyValuePair<ReportEventState, string> kvp in sEventStateTextDict)
			{
				sEventStateDict.Add(kvp.Value, kvp.Key);
			}
			// special handling for old entries
			sEventStateDict.Add("", ReportEventState.Active);

			// None has no entry, so GetDefectTypeText(None) throws. Combined flag values such as
			// Streak | Hazing have no entry either.
			sDefectTypeTextDict.Add(ReportDefectType.Structure,				"Structure");
			sDefectTypeTextDict.Add(ReportDefectType.Splash,				"Splash");
			sDefectTypeTextDict.Add(ReportDefectType.Streak,				"Streak");
			sDefectTypeTextDict.Add(ReportDefectType.Hazing,				"Hazing");
			sDefectTypeTextDict.Add(ReportDefectType.Barcode,				"Barcode");
			sDefectTypeTextDict.Add(ReportDefectType.DataMatrix,			"DataMatrix");
			sDefectTypeTextDict.Add(ReportDefectType.ColourVariation,		"ColourVariation");
			// The text differs from the member name. "AbsoluteColorDeviation" is written and
			// parsed for Spectral, while the text "Spectral" parses to Unknown.
			sDefectTypeTextDict.Add(ReportDefectType.Spectral,              "AbsoluteColorDeviation");
			sDefectTypeTextDict.Add(ReportDefectType.RepeatLengthMonitoring, "RepeatLengthMonitoring");
			sDefectTypeTextDict.Add(ReportDefectType.PatternBreak,			"PatternBreak");
			sDefectTypeTextDict.Add(ReportDefectType.ImageOnly,				"ImageOnly");
			sDefectTypeTextDict.Add(ReportDefectType.Unknown,				"Unknown");
			// The inverse is built the same way as for event types, so defect type texts must stay
			// unique.
			foreach (KeyValuePair<ReportDefectType, string> kvp in sDefectTypeTextDict)
			{
				sDefectTypeDict.Add(kvp.Value, kvp.Key);
			}

			// Only single named dimensions are listed. A combined value such as Small | Medium has
			// no entry, and GetDefectDimensionText throws for it even though
			// ReportDefectDimensionFilter tests dimensions bitwise.
			sDefectDimensionTextDict.Add(ReportDefectDimension.Small,		"Small");
			sDefectDimensionTextDict.Add(ReportDefectDimension.Medium,		"Medium");
			sDefectDimensionTextDict.Add(ReportDefectDimension.Large,		"Large");
			sDefectDimensionTextDict.Add(ReportDefectDimension.Undefined,	"Undefined");
			sDefectDimensionTextDict.Add(ReportDefectDimension.Inside,		"Inside");
			sDefectDimensionTextDict.Add(ReportDefectDimension.Unknown,		"Unknown");
			foreach (KeyValuePair<ReportDefectDimension, string> kvp in sDefectDimensionTextDict)
			{
				sDefectDimensionDict.Add(kvp.Value, kvp.Key);
			}

			// "Medium" and "Unknown" also appear in the dimension tables. They don't clash because
			// each enum has its own pair of dictionaries.
			sDefectToleranceLevelTextDict.Add(ReportDefectToleranceLevel.Low,		"Low");
			sDefectToleranceLevelTextDict.Add(ReportDefectToleranceLevel.Medium,	"Medium");
			sDefectToleranceLevelTextDict.Add(ReportDefectToleranceLevel.High,		"High");
			sDefectToleranceLevelTextDict.Add(ReportDefectToleranceLevel.Unknown,	"Unknown");
			foreach (KeyValuePair<ReportDefectToleranceLevel, string> kvp in sDefectToleranceLevelTextDict)
			{
				sDefectToleranceLevelDict.Add(kvp.Value, kvp.Key);
			}
		}
		#endregion

		// ------------------------
		// defines all used strings
		// ------------------------

		static readonly Dictionary<ReportPositionOrigin, string> sPositionOriginTextDict = new Dictionary<ReportPositionOrigin, string>();

		/// <summary>
		/// C# runs static field initializers before the body of the static constructor, whatever
		/// their textual position. These dictionaries therefore already exist when the constructor
		/// above fills them.
		/// </summary>
		static readonly Dictionary<ReportEventGroupType, string> sEventGroupTypeTextDict = new Dictionary<ReportEventGroupType, string>();
		static readonly Dictionary<ReportEventType, string> sEventTypeTextDict = new Dictionary<ReportEventType, string>();
		static readonly Dictionary<ReportEventState, string> sEventStateTextDict = new Dictionary<ReportEventState, string>();
		static readonly Dictionary<ReportDefectType, string> sDefectTypeTextDict = new Dictionary<ReportDefectType, string>();

		static readonly Dictionary<ReportDefectDimension, string> sDefectDimensionTextDict = new Dictionary<ReportDefectDimension, string>();

		static readonly Dictionary<ReportDefectToleranceLevel, string> sDefectToleranceLevelTextDict = new Dictionary<ReportDefectToleranceLevel, string>();

		/// <summary>
		/// The text-to-enum tables are filled only by the static constructor, through inversion
		/// plus the aliases added there. They use the default ordinal, case-sensitive string
		/// comparer.
		/// </summary>
		static readonly Dictionary<string, ReportEventType> sEventTypeDict = new Dictionary<string, ReportEventType>();
		static readonly Dictionary<string, ReportEventState> sEventStateDict = new Dictionary<string, ReportEventState>();
		static readonly Dictionary<string, ReportDefectType> sDefectTypeDict = new Dictionary<string, ReportDefectType>();

		static readonly Dictionary<string, ReportDefectDimension> sDefectDimensionDict = new Dictionary<string, ReportDefectDimension>();

		static readonly Dictionary<string, ReportDefectToleranceLevel> sDefectToleranceLevelDict = new Dictionary<string, ReportDefectToleranceLevel>();

		/// <summary>
		/// Tests whether all enumerations have a corresponding file entry.
		/// </summary>
		internal static void CheckCompleteness()
		{
			// check whether all values have a defined file entry
			foreach (ReportPositionOrigin org in Enum.GetValues(typeof(ReportPositionOrigin)))
			{
				// Each getter call discards its result and is made only for its side effect: a
				// value without an entry throws KeyNotFoundException. None values are skipped
				// because they have no entry, and JobStart is skipped here too. Enum.GetValues
				// yields only named members, so flag combinations are not checked.
				if (org != ReportPositionOrigin.JobStart)
					GetPositionOriginText(org);
			}
			foreach (ReportEventType type in Enum.GetValues(typeof(ReportEventType)))
			{
				if (type != ReportEventType.None)
					GetEventTypeText(type);
			}
			foreach (ReportEventState state in Enum.GetValues(typeof(ReportEventState)))
			{
				// GetValues also yields Set, which has Active's value and therefore resolves
				// through Active's entry.
				if (state != ReportEventState.None)
					GetEventStateText(state);
			}
			foreach (ReportDefectType type in Enum.GetValues(typeof(ReportDefectType)))
			{
				if (type != ReportDefectType.None)
					GetDefectTypeText(type);
			}
			foreach (ReportDefectDimension dim in Enum.GetValues(typeof(ReportDefectDimension)))
			{
				if (dim != ReportDefectDimension.None)
					GetDefectDimensionText(dim);
			}
			foreach (ReportDefectToleranceLevel level in Enum.GetValues(typeof(ReportDefectToleranceLevel)))
			{
				if (level != ReportDefectToleranceLevel.None)
					GetDefectToleranceLevelText(level);
			}
		}

		#region toString methods
		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a value without an entry, e.g.
		/// ReportPositionOrigin values other than JobStart and ReelEnd.
		/// </summary>
		internal static string GetPositionOriginText(ReportPositionOrigin org)
		{
			return sPositionOriginTextDict[org];
		}

		internal static string GetEventTypeText(ReportEventType type)
		{
			// Throws KeyNotFoundException for ReportEventType.None, which has no entry.
			return sEventTypeTextDict[type];
		}

		internal static string GetEventStateText(ReportEventState state)
		{
			return sEventStateTextDict[state];
		}

		internal static string GetDefectTypeText(ReportDefectType type)
		{
			return sDefectTypeTextDict[type];
		}

		internal static string GetDefectDimensionText(ReportDefectDimension dimension)
		{
			return sDefectDimensionTextDict[dimension];
		}

		internal static string GetDefectToleranceLevelText(ReportDefectToleranceLevel level)
		{
			return sDefectToleranceLevelTextDict[level];
		}
		#endregion

		#region Parse methods
		internal static ReportEventType GetEventType(string name)
		{
			ReportEventType type;
			// Matching is exact and case-sensitive: "Defect" gives Defect, while "defect" or an
			// unlisted name gives Unknown. A null name makes TryGetValue throw
			// ArgumentNullException.
			if (!sEventTypeDict.TryGetValue(name, out type))
				type = ReportEventType.Unknown;
			return type;
		}

		internal static ReportEventState GetEventState(string name)
		{
			ReportEventState state;
			// ReportEventState has no Unknown member, so unmatched text falls back to Active, the
			// same state the aliases map to.
			if (!sEventStateDict.TryGetValue(name, out state))
				state = ReportEventState.Active;
			return state;
		}

		internal static ReportDefectType GetDefectType(string name)
		{
			ReportDefectType type;
			// Unmatched text gives Unknown; e.g. "Spectral" lands here, because only
			// "AbsoluteColorDeviation" maps to Spectral.
			if (!sDefectTypeDict.TryGetValue(name, out type))
				type = ReportDefectType.Unknown;
			return type;
		}

		internal static ReportDefectDimension GetDefectDimension(string name)
		{
			ReportDefectDimension dimension;
			// Unmatched text, including "None", gives Unknown (0x40000000), not None.
			if (!sDefectDimensionDict.TryGetValue(name, out dimension))
				dimension = ReportDefectDimension.Unknown;
			return dimension;
		}

		internal static ReportDefectToleranceLevel GetDefectToleranceLevel(string name)
		{
			ReportDefectToleranceLevel level;
			// As with dimensions, unmatched text gives Unknown rather than None.
			if (!sDefectToleranceLevelDict.TryGetValue(name, out level))
				level = ReportDefectToleranceLevel.Unknown;
			return level;
		}
		#endregion
	}
}
