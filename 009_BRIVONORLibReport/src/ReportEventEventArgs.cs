/*
 * Wraps one ReportEvent for event handlers, storing the reference as given, including null.
 */
using System;
namespace BRIVONOR.Lib.Report
{
    public class ReportEventEventArgs
        : EventArgs
    {
        private ReportEvent mReportEvent;

        public ReportEventEventArgs(ReportEvent reportEvent)
        {
            mReportEvent = reportEvent;
        }

        public ReportEvent ReportEvent
        {
            get { return mReportEvent; }
        }
    }
}
