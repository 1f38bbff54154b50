/*
 * Holds per-reel figures of a report, identified by ReelNumber: the same kind of lengths, label
 * counts, flaw percentages and times as the report-wide ReportInfo. All members are plain fields
 * with no checks, and only EndDistance is derived.
 */
using System;

namespace BRIVONOR.Lib.Report
{
    public class ReportReel
    {
        /// <summary>
        /// ReportInfo.GetReel matches on this number, so when two reels share a number, the later
        /// one is unreachable there.
        /// </summary>
        private int mReelNumber;
        private double mStartDistance;
        private double mEndDistance;
        private double mTotalLength;
        private double mInspectedLength;
        private double mBCFlawsPercTotal;
        private double mDDFlawsPercTotal;
        private int mQuantLabelTotal;
        private int mQuantLabelGood;
        private int mQuantLabelBad;
        private double mResultsBadPerc;
        /// <summary>
        /// Both times default to DateTime.MinValue until set.
        /// </summary>
        private DateTime mStartTime = new DateTime();
        private DateTime mEndTime = new DateTime();

        /// <summary>
        /// Every value starts at its default, and the caller fills the reel through the setters.
        /// </summary>
        public ReportReel()
        {
        }

        public int ReelNumber
        {
            get { return mReelNumber; }
            set { mReelNumber = value; }
        }

        public double StartDistance
        {
            get { return mStartDistance; }
            set { mStartDistance = value; }
        }

        public double EndDistance
        {
            // Derived, not stored: StartDistance 100 and TotalLength 250 give 350, whatever was
            // last passed to the setter, which only fills mEndDistance.
            get { return StartDistance + TotalLength; }
            set { mEndDistance = value; }
        }

        /// <summary>
        /// TotalLength and InspectedLength are separate values, and nothing here keeps one within
        /// the other.
        /// </summary>
        public double TotalLength
        {
            get { return mTotalLength; }
            set { mTotalLength = value; }
        }

        public double InspectedLength
        {
            get { return mInspectedLength; }
            set { mInspectedLength = value; }
        }

        public double BCFlawsPercTotal
        {
            get { return mBCFlawsPercTotal; }
            set { mBCFlawsPercTotal = value; }
        }

        public double DDFlawsPercTotal
        {
            get { return mDDFlawsPercTotal; }
            set { mDDFlawsPercTotal = value; }
        }

        public int QuantLabelTotal
        {
            get { return mQuantLabelTotal; }
            set { mQuantLabelTotal = value; }
        }

        public int QuantLabelGood
        {
            get { return mQuantLabelGood; }
            set { mQuantLabelGood = value; }
        }

        public int QuantLabelBad
        {
            get { return mQuantLabelBad; }
            set { mQuantLabelBad = value; }
        }

        public double ResultsBadPerc
        {
            get { return mResultsBadPerc; }
            set { mResultsBadPerc = value; }
        }

        public DateTime StartTime
        {
            get { return mStartTime; }
            set { mStartTime = value; }
        }

        public DateTime EndTime
        {
            get { return mEndTime; }
            set { mEndTime = value; }
        }

        public override string ToString()
        {
            // Shows only number and start distance, for example "Reel 2: 350m".
            return string.Format("Reel {0}: {1}m", ReelNumber, StartDistance);
        }
    }
}
