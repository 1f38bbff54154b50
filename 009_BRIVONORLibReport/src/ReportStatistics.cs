namespace BRIVONOR.Lib.Report {
	using System;
    using System.Collections.Generic;
	
	/// <summary>Statistics for report</summary>
	/// <remarks>This class offers various statistic functions for report information.</remarks>
	public class ReportStatistics {
		/// <summary>Report data source</summary>
		private ReportDataSource mDataSource;

		// defective repeat count for ready statistics for speeding up the process
		private Dictionary<int, int> mDefectiveRepeatCount;

		//=======================================================================

		/// <summary>Constructor</summary>
		/// <param name="dataSource">Report data source</param>
		/// <remarks>Creates a new <see cref="ReportStatistics">ReportStatistics object</see> with the
		/// specified <see cref="ReportDataSource">report data source</see>.</remarks>
		public ReportStatistics(ReportDataSource dataSource) {
			mDataSource = dataSource;
		}// ReportStatistics

		//=======================================================================

		/// <summary>Calculate percentage of defective repeats</summary>
        /// <param name="reelNumber">Reel number</param>
		/// <returns>Percentage of defective repeats</returns>
		/// <remarks>This function calculates the percentage of defective repeats from the
		/// given report data source. You need to run the <see cref="Analyse">Analyse() method</see>
		/// before getting any percentage results (exception is thrown otherwise).</remarks>
		public double GetPercentDefectiveRepeats(int reelNumber) {
			// The counts are filled only by Analyse; they are not refreshed when events change
			// afterwards, so results reflect the state at the last Analyse call.
			if (mDefectiveRepeatCount == null) throw new System.InvalidOperationException("Call Analyse() before getting any statistic results");

			ReportInfo info = mDataSource.Report;
			double repeatHeight = info.RepeatHeight;
			if (repeatHeight == 0) return(0);

			if (reelNumber == 0) {
				int defectiveRepeats = 0;
				foreach (int repeatCount in mDefectiveRepeatCount.Values) {
					defectiveRepeats += repeatCount;
				}
				double totalLength = 0;
				foreach (ReportReel reel in info.Reels) {
					totalLength += reel.TotalLength;
				}
				// Repeats are rounded to the nearest integer, so 1050 mm of reels with 100 mm
				// repeats gives 11 repeats; three defective repeats then give about 27.3 percent.
				int totalRepeats = Convert.ToInt32(totalLength / repeatHeight);
				if (totalRepeats != 0) {
					return((100.0 * defectiveRepeats) / totalRepeats);
				} else {
					return(0);
				}
			} else {
				// The per-reel count lookup throws KeyNotFoundException for a reel that was not in
				// Reels when Analyse ran.
				ReportReel reel = info.GetReel(reelNumber);
				int totalRepeats = Convert.ToInt32(reel.TotalLength / repeatHeight);
				if (totalRepeats != 0) {
					return((100.0 * mDefectiveRepeatCount[reelNumber]) / totalRepeats);
				} else {
					return(0);
				}
			}
		}// GetPercentDefectiveRepeats

		//=======================================================================

		/// <summary>Analyse the report data source</summary>
		/// <remarks>Analyses the report data source provided to the constructor for various statistical evaluations
		/// (e.g. how many repeats are defective).</remarks>
		public void Analyse() {
			mDefectiveRepeatCount = new Dictionary<int, int>();

            // initialize
			ReportInfo info = mDataSource.Report;
            foreach (ReportReel reel in info.Reels) {
                mDefectiveRepeatCount[reel.ReelNumber] = 0;
            }

			double repeatHeight = info.RepeatHeight;
			// With a zero repeat height every reel keeps count 0, matching the zero percentage
			// returned by GetPercentDefectiveRepeats.
			if (repeatHeight == 0) return;
            
            // get a list of events
			ReportEvent[] events = mDataSource.GetAllEvents();
            if (mDataSource.PositionOrigin == ReportPositionOrigin.JobStart) {
                // Counting assumes events arrive in increasing DistanceFromReelEnd within each
                // reel; the reversal supplies that order when positions are measured from the
                // left.
                Array.Reverse(events);
            }


			// go through with current reel, count repeats in reel
			int currentReelNumber = -1;
			int defectiveRepeatCount = 0;
			double currentRepeatStart = 0;  // store distance from reel end of current repeat

			for (int i = 0; i < events.Length; i++) {
                ReportEvent e = events[i];

				// calculate current distance from reel end
				double currentDistance = e.DistanceFromReelEnd;

				// store count and switch to next reel
				if (e.ReelNumber != currentReelNumber) {
                    // store count of current reel (if defect here)
                    if (currentReelNumber != -1) mDefectiveRepeatCount[currentReelNumber] = defectiveRepeatCount;

                    // next reel number
					defectiveRepeatCount = 0;
					currentReelNumber = e.ReelNumber;

					// The first event of a reel always passes the check below, so its first defect
					// is always counted.
					currentRepeatStart = currentDistance;  // store as well for continue calculation
				}

				// if we recognize a defect, calculate reel number and DistanceFromReelEnd to find out the
				// repeat the defect lies in. if there is no defect in a particular repeat, don't count it.
				// we use distance count, because this is definitely more reliable.
                // we also do not consider repeats in which the defect was detected and counted already!
				if ((e.Type == ReportEventType.Defect) && (currentDistance >= currentRepeatStart)) {
					defectiveRepeatCount++;

					// carry on with next repeat
					currentRepeatStart = Math.Ceiling((currentDistance + 1e-6) / repeatHeight) * repeatHeight;
				}
			}// each defect

            // store last one
            if (currentReelNumber != -1) mDefectiveRepeatCount[currentReelNumber] = defectiveRepeatCount;
		}// Analyse
	}// ReportStatistics
}
