/*
 * Chains child filters with a logical AND: an event matches only if every child accepts it. An
 * inactive combined filter, or one with an empty list, accepts everything.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace BRIVONOR.Lib.Report
{
    public class ReportEventCombinedFilter
        : ReportEventFilter
    {
        private ReadOnlyCollection<ReportEventFilter> mFilters;

        public ReportEventCombinedFilter(IList<ReportEventFilter> filters, bool active)
            : base(active)
        {
            // ReadOnlyCollection wraps the caller's list rather than copying it, so later changes
            // to that list show through Filters. A null list throws here.
            mFilters = new ReadOnlyCollection<ReportEventFilter>(filters);
        }

        public ReadOnlyCollection<ReportEventFilter> Filters
        {
            get { return mFilters; }
        }

        public override bool Matches(ReportEvent evnt)
        {
            if (!Active)
                return true;

            // Positive only on connection with "and".
            foreach (ReportEventFilter filter in Filters)
            {
                // Stops at the first child that rejects. Each filter class here returns true when
                // inactive, so inactive children never block.
                if (!filter.Matches(evnt))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True as soon as one child filters defective ranges, and false when none does, including
        /// for an empty list.
        /// </summary>
        public override bool FilterDefectiveRange()
        {
            // The combined filter's own Active flag is not checked here; only each child's answer
            // counts.
            foreach (ReportEventFilter filter in Filters)
            {
                if (filter.FilterDefectiveRange())
                    return true;
            }

            return false;
        }


        public override string ToString()
        {
            return string.Format("Combined filter: {0}", Filters.Count);
        }
    }
}
