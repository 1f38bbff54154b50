/*
 * Maps a list of integer group codes to sets of ReportEventType values and keeps an event when its
 * type belongs to any listed group. Each code is cast to ReportEventGroupType and checked in a
 * switch, and the loop ends at the first group that matches. FilterDefectiveRange reports true
 * only when the filter is active and the DefectiveRange group is among the codes. Inactive filters
 * accept every event.
 */
using System;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Report
{
    public class ReportEventTypeFilter
        : ReportEventFilter
    {
        /// <summary>
        /// Holds raw ints, not enum values. The list is the caller's own object, kept by reference,
        /// so later edits change what the filter matches.
        /// </summary>
        private IList<int> mEventTypes;

        public ReportEventTypeFilter(IList<int> types, bool active)
            : base(active)
        {
            mEventTypes = types;
        }

        public IList<int> EventTypes
        {
            get { return mEventTypes; }
        }

        /// <summary>
        /// When active, a null EventTypes list makes the foreach throw NullReferenceException. An
        /// empty list leaves match false, so an active filter with no groups rejects everything.
        /// </summary>
        public override bool Matches(ReportEvent evnt)
        {
            if (!Active)
                return true;

            bool match = false;

            foreach (int entry in EventTypes)
            {
                // The cast never fails. A code with no matching enum member hits none of the cases
                // and adds nothing.
                ReportEventGroupType eventType = (ReportEventGroupType)entry;
                switch (eventType)
                {
                    // Groups map one-to-many; for example, UserLogin covers both login and logout
                    // events.
                    case ReportEventGroupType.UserLogin:
                        if (evnt.Type == ReportEventType.UserLogin ||
                            evnt.Type == ReportEventType.UserLogout)
                        {
                            match = true;
                        }
                        break;
                    // Inspection, auto and defect history modes all count as one operation mode
                    // group.
                    case ReportEventGroupType.OperationMode:
                        if (evnt.Type == ReportEventType.InspectionMode ||
                            evnt.Type == ReportEventType.AutoMode ||
                            evnt.Type == ReportEventType.DefectHistoryMode)
                        {
                            match = true;
                        }
                        break;
                    // Remastering, the start and stop of defect detection, and control on and off
                    // form this group.
                    case ReportEventGroupType.DefectDetectionOperations:
                        if (evnt.Type == ReportEventType.Remaster ||
                            evnt.Type == ReportEventType.DefectDetectionStart ||
                            evnt.Type == ReportEventType.DefectDetectionStop ||
                            evnt.Type == ReportEventType.ControlActive ||
                            evnt.Type == ReportEventType.ControlInactive)
                        {
                            match = true;
                        }
                        break;
                    // Covers all five report lifecycle events: start, stop, pause, restart and
                    // save.
                    case ReportEventGroupType.ReportOperations:
                        if (evnt.Type == ReportEventType.ReportStart ||
                            evnt.Type == ReportEventType.ReportStop ||
                            evnt.Type == ReportEventType.ReportPause ||
                            evnt.Type == ReportEventType.ReportRestart ||
                            evnt.Type == ReportEventType.ReportSave)
                        {
                            match = true;
                        }
                        break;
                    // Covers both job setup and plain setup events, each with its completed
                    // counterpart.
                    case ReportEventGroupType.JobSetupOperations:
                        if (evnt.Type == ReportEventType.NewJobSetup ||
                            evnt.Type == ReportEventType.JobSetupCompleted ||
                            evnt.Type == ReportEventType.NewSetup ||
                            evnt.Type == ReportEventType.SetupCompleted)
                        {
                            match = true;
                        }
                        break;
                    case ReportEventGroupType.LaneOperations:
                        if (evnt.Type == ReportEventType.LaneOn ||
                            evnt.Type == ReportEventType.LaneOff)
                        {
                            match = true;
                        }
                        break;
                    // Only the single Defect type; ReportDefectTypeFilter narrows further by
                    // defect kind.
                    case ReportEventGroupType.Defect:
                        if (evnt.Type == ReportEventType.Defect )
                        {
                            match = true;
                        }
                        break;
                    // Overall, per-lane and per-reel error count limits share one group.
                    case ReportEventGroupType.MaximumNumberOfDefects:
                        if (evnt.Type == ReportEventType.MaxNumErrors ||
                            evnt.Type == ReportEventType.MaxNumErrorsPerLane ||
                            evnt.Type == ReportEventType.MaxNumErrorsPerReel)
                        {
                            match = true;
                        }
                        break;
                    // Begin and end markers go together, so one group code selects both ends of a
                    // range.
                    case ReportEventGroupType.DefectiveRange:
                        if (evnt.Type == ReportEventType.DefectiveRangeBegin ||
                            evnt.Type == ReportEventType.DefectiveRangeEnd)
                        {
                            match = true;
                        }
                        break;
                    // Covers the plain freeze and reactivate pair, the reel change itself, and the
                    // unwinder-specific freeze and reactivate pair.
                    case ReportEventGroupType.ReelChange:
                        if (evnt.Type == ReportEventType.ControlFrozen ||
                            evnt.Type == ReportEventType.ControlReactivated ||
                            evnt.Type == ReportEventType.ReelChange ||
                            evnt.Type == ReportEventType.ControlFrozen_UnwinderReelChange ||
                            evnt.Type == ReportEventType.ControlReactivated_UnwinderReelChange)
                        {
                            match = true;
                        }
                        break;
                    case ReportEventGroupType.LabelManuallyExchanged:
                        if (evnt.Type == ReportEventType.LabelExchanged)
                        {
                            match = true;
                        }
                        break;
                    // The generic flagger plus flaggers 1 to 3.
                    case ReportEventGroupType.ManualMarker:
                        if (evnt.Type == ReportEventType.ManualFlagger ||
                            evnt.Type == ReportEventType.ManualFlagger1 ||
                            evnt.Type == ReportEventType.ManualFlagger2 ||
                            evnt.Type == ReportEventType.ManualFlagger3)
                     {
                         match = true;
                     }
                        break;
                    // The group and event type names differ here; the event type matched is
                    // ReverseRun.
                    case ReportEventGroupType.EndOfReverseRun:
                        if (evnt.Type == ReportEventType.ReverseRun)
                        {
                            match = true;
                        }
                        break;

                    case ReportEventGroupType.BarcodeSynchronization:
                        if (evnt.Type == ReportEventType.BarcodeSynchronization)
                        {
                            match = true;
                        }
                        break;

                    // The ControlIntermission groups split freeze and reactivate events by cause:
                    // external signal, remastering, overload and web speed.
                    case ReportEventGroupType.ControlIntermissionExternalSignal:
                        if (evnt.Type == ReportEventType.ControlFrozen_ExternalSignal ||
                            evnt.Type == ReportEventType.ControlReactivated_ExternalSignal )
                        {
                            match = true;
                        }
                        break;

                    case ReportEventGroupType.ControlIntermissionRemastering:
                        if (evnt.Type == ReportEventType.ControlFrozen_Remaster||
                            evnt.Type == ReportEventType.ControlReactivated_Remaster)
                        {
                            match = true;
                        }
                        break;

                    case ReportEventGroupType.ControlIntermissionSystemPerformance:
                        if (evnt.Type == ReportEventType.ControlFrozen_Overload ||
                            evnt.Type == ReportEventType.ControlReactivated_Overload )
                        {
                            match = true;
                        }
                        break;

                    case ReportEventGroupType.ControlIntermissionWebSpeed:
                        // Seven types: low, increasing, decreasing and generic speed freezes, plus
                        // low, changed and generic speed reactivations. There is no reactivation
                        // specific to increase or decrease.
                        if (evnt.Type == ReportEventType.ControlFrozen_SpeedLow ||
                            evnt.Type == ReportEventType.ControlReactivated_SpeedLow ||
                            evnt.Type == ReportEventType.ControlFrozen_SpeedIncrease ||
                            evnt.Type== ReportEventType.ControlFrozen_SpeedDecrease ||
                            evnt.Type == ReportEventType.ControlReactivated_SpeedChange||
                            evnt.Type == ReportEventType.ControlFrozen_Speed ||
                            evnt.Type == ReportEventType.ControlReactivated_Speed)
                        {
                            match = true;
                        }
                        break;
                        
                    case ReportEventGroupType.Position:
                        if (evnt.Type == ReportEventType.Position)
                        {
                            match = true;
                        }
                        break;
                }
                // match is only ever set to true, so leaving after the first hit gives the same
                // result as scanning the whole list. For example, codes {Defect, Position} stop
                // after Defect for a Defect event.
                if (match)
                    break;
            }

            return match;
        }

        /// <summary>
        /// Checks if filter defines defective ranges.
        /// </summary>
        /// <returns>True if events are filtered with begin and stop range, or false if range must be closed by data source.</returns>
        public override bool FilterDefectiveRange()
        {
            // Unlike Matches, which lets everything through when inactive, this returns false when
            // inactive.
            if (!Active)
                return false;

            foreach (int entry in EventTypes)
            {
                ReportEventGroupType eventType = (ReportEventGroupType)entry;
                // Returns true on the first DefectiveRange code. Other groups are ignored, and an
                // empty list gives false.
                if (eventType == ReportEventGroupType.DefectiveRange)
                    return true;
            }

            return false;
        }


        public override string ToString()
        {
            // String.Format calls the list's own ToString; for a List<int> or an int array that
            // prints the type name, not the codes.
            return string.Format("Event type filter: {0}", EventTypes);
        }
    }
}
