/*
 * Keeps events whose State shares at least one flag with the configured EventStates; an inactive
 * filter keeps all.
 */
namespace BRIVONOR.Lib.Report
{
    public class ReportEventStateFilter
        : ReportEventFilter
    {
        private ReportEventState mEventStates;

        public ReportEventStateFilter(ReportEventState states, bool active)
            : base(active)
        {
            mEventStates = states;
        }

        public ReportEventState EventStates
        {
            get { return mEventStates; }
        }

        public override bool Matches(ReportEvent evnt)
        {
            if (!Active)
                return true;

            // Bitwise test: while the filter is active and EventStates is zero, no event matches.
            return (evnt.State & EventStates) != 0;
        }

        public override bool FilterDefectiveRange()
        {
            return false;
        }


        public override string ToString()
        {
            return string.Format("Event state filter: {0}", EventStates);
        }
    }
}
