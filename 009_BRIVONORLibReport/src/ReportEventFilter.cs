namespace BRIVONOR.Lib.Report
{
    /// <summary>
    /// Base for report event filters. An inactive filter passes every event, so callers can keep
    /// disabled filters in a list without removing them.
    /// </summary>
    public abstract class ReportEventFilter
    {
        private bool mActive;

        protected ReportEventFilter(bool active)
        {
            mActive = active;
        }

        public bool Active
        {
            get { return mActive; }
        }

        /// <summary>
        /// Returns true when the event passes this filter; inactive filters return true for any
        /// event.
        /// </summary>
        public abstract bool Matches(ReportEvent evnt);

        /// <summary>
        /// Checks if filter defines defective ranges.
        /// </summary>
        /// <returns>True if events are filtered with begin and stop range, or false if range must be closed by data source.</returns>
        public abstract bool FilterDefectiveRange();
    }
}
