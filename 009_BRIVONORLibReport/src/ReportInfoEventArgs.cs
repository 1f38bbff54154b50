/*
 * Passes a collection of ReportInfo together with an error text to event handlers; both are stored
 * as passed, with no copy or check.
 */
using System;
using System.Collections.ObjectModel;

namespace BRIVONOR.Lib.Report
{
    public class ReportInfoEventArgs
        : EventArgs
    {
        private Collection<ReportInfo> mReportInfos;
        private string mError;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="reportInfos">Report info. Can be null.</param>
        public ReportInfoEventArgs(Collection<ReportInfo> reportInfos, string error)
        {
            mReportInfos = reportInfos;
            mError = error;
        }

        public Collection<ReportInfo> ReportInfos
        {
            get { return mReportInfos; }
        }

        /// <summary>
        /// Nothing ties Error to ReportInfos, so handlers must check each one on its own.
        /// </summary>
        public string Error
        {
            get { return mError; }
        }
    }
}
