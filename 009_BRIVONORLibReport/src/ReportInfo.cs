/*
 * Holds the header and summary of an opened report: job and product text, repeat geometry and
 * resolution, lengths, label and flaw totals, times, and the reels and lanes it contains. Most
 * members are plain get/set pairs with no checks. GetReel and GetReportPath look up reel-specific
 * data. GetReportPath uses paths stored by SetReportPath and falls back to the single ReportPath
 * when none were stored. EndDistance is computed from StartDistance and TotalLength rather than
 * read back.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Report
{
    public class ReportInfo
    {
        private string mReportPath;
        /// <summary>
        /// Null until SetReportPath runs. While it is null, GetReportPath ignores its argument and
        /// returns mReportPath.
        /// </summary>
        private string[] mReelReportPath;
        /// <summary>
        /// Text fields start as empty strings, not null, but their setters accept null.
        /// </summary>
        private string mReportVersion = "";
        private string mRepeatImagePath = "";
        private string mProductManufacturer = "";
        private string mProductName = "";
        private string mProductVersion = "";
        private string mJobName = "";
        private string mJobNumber = "";
        private string mJobDescription = "";
        private string mCustomer = "";
        private string mMachine = "";
        private string mOperator = "";
        /// <summary>
        /// Starts as an empty list; the setter replaces it wholesale and may set null.
        /// </summary>
        private List<Dictionary<string, string>> mTolerances = new List<Dictionary<string, string>>();
        private double mRepeatWidth;
        private double mRepeatHeight;
        /// <summary>
        /// Both resolutions default to 1; every other number defaults to 0.
        /// </summary>
        private double mResolutionX = 1;
        private double mResolutionY = 1;
        private double mStartDistance;
        private double mEndDistance;
        private double mTotalLength;
        private double mInspectedlength;
        private double mBCFlawsPercTotal;
        private double mDDFlawsPercTotal;
        private int mQuantLabelTotal;
        private int mQuantLabelGood;
        private int mQuantLabelBad;
        /// <summary>
        /// new DateTime() equals DateTime.MinValue, which the three time fields keep until set.
        /// </summary>
        private DateTime mReportSaveTime = new DateTime();
        private int mTotalReels;
        private int mCurrentReel;
        private DateTime mStartTime = new DateTime();
        private DateTime mEndTime = new DateTime();
        private double mResultsBadPerc;
        private bool mIsRowNumber;
        private int mMaxRowOrRepeatNumber;
        private double mDefectClassificationSmallLimit;
        private double mDefectClassificationMediumLimit;

        private Collection<ReportReel> mReels;
        private Collection<ReportLane> mLanes;


        /// <summary>
        /// Only the path is taken; reels and lanes start as empty collections filled through Reels
        /// and Lanes.
        /// </summary>
        public ReportInfo(string path)
        {
            mReportPath = path;
            mReels = new Collection<ReportReel>();
            mLanes = new Collection<ReportLane>();
        }


        public string ReportPath
        {
            get { return mReportPath; }
            set { mReportPath = value; }
        }

        public string ReportVersion
        {
            get { return mReportVersion; }
            set { mReportVersion = value; }
        }

        public string RepeatImagePath
        {
            get { return mRepeatImagePath; }
            set { mRepeatImagePath = value; }
        }

        public string ProductManufacturer
        {
            get { return mProductManufacturer; }
            set { mProductManufacturer = value; }
        }

        public string ProductName
        {
            get { return mProductName; }
            set { mProductName = value; }
        }

        public string ProductVersion
        {
            get { return mProductVersion; }
            set { mProductVersion = value; }
        }

        public string JobName
        {
            get { return mJobName; }
            set { mJobName = value; }
        }

        public string JobNumber
        {
            get { return mJobNumber; }
            set { mJobNumber = value; }
        }

        public string JobDescription
        {
            get { return mJobDescription; }
            set { mJobDescription = value; }
        }

        public string Customer
        {
            get { return mCustomer; }
            set { mCustomer = value; }
        }

        public string Machine
        {
            get { return mMachine; }
            set { mMachine = value; }
        }

        public string Operator
        {
            get { return mOperator; }
            set { mOperator = value; }
        }

        public List<Dictionary<string, string>> Tolerances
        {
            get { return mTolerances; }
            set { mTolerances = value; }
        }

        public double RepeatWidth
        {
            get { return mRepeatWidth; }
            set { mRepeatWidth = value; }
        }

        public double RepeatHeight
        {
            get { return mRepeatHeight; }
            set { mRepeatHeight = value; }
        }

        public double StartDistance
        {
            get { return mStartDistance; }
            set { mStartDistance=value; }
        }

        public double EndDistance
        {
            // Returns StartDistance plus TotalLength, for example 120 + 480 = 600. A value given
            // to the setter is stored in mEndDistance and does not change what this returns.
            get { return mStartDistance+mTotalLength; }
            set { mEndDistance = value; }
        }

        public double TotalLength
        {
            get { return mTotalLength; }
            set { mTotalLength=value; }
        }

        public double InspectedLength
        {
            get { return mInspectedlength; }
            set { mInspectedlength=value; }
        }

        public double BCFlawsPercTotal
        {
            get { return mBCFlawsPercTotal; }
            set { mBCFlawsPercTotal=value; }
        }

        public double DDFlawsPercTotal
        {
            get { return mDDFlawsPercTotal; }
            set { mDDFlawsPercTotal=value; }
        }

        public int QuantLabelTotal
        {
            get { return mQuantLabelTotal; }
            set { mQuantLabelTotal=value; }
        }

        public int QuantLabelGood
        {
            get { return mQuantLabelGood; }
            set { mQuantLabelGood =value; }
        }

        public int QuantLabelBad
        {
            get { return mQuantLabelBad; }
            set { mQuantLabelBad =value; }
        }

        public double ResultsBadPerc
        {
            get { return mResultsBadPerc; }
            set { mResultsBadPerc=value; }
        }

        public double ResolutionX
        {
            get { return mResolutionX; }
            set { mResolutionX = value; }
        }

        public double ResolutionY
        {
            get { return mResolutionY; }
            set { mResolutionY = value; }
        }

        public DateTime ReportSaveTime
        {
            get { return mReportSaveTime; }
            set { mReportSaveTime = value; }
        }

        public int TotalReels
        {
            get { return mTotalReels; }
            set { mTotalReels=value; }
        }

        public int CurrentReel
        {
            get { return mCurrentReel; }
            set { mCurrentReel=value; }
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

        public bool IsRowNumber
        {
            get { return mIsRowNumber; }
            set { mIsRowNumber = value; }
        }

        public int MaxRowOrRepeatNumber
        {
            get { return mMaxRowOrRepeatNumber; }
            set { mMaxRowOrRepeatNumber = value; }
        }

        public double DefectClassificationSmallLimit
        {
            get { return mDefectClassificationSmallLimit; }
            set { mDefectClassificationSmallLimit = value; }
        }

        public double DefectClassificationMediumLimit
        {
            get { return mDefectClassificationMediumLimit; }
            set { mDefectClassificationMediumLimit = value; }
        }

        /// <summary>
        /// Exposed as ICollection, so callers add and remove reels directly on the live collection.
        /// </summary>
        public ICollection<ReportReel> Reels
        {
            get { return mReels; }
        }

        public ICollection<ReportLane> Lanes
        {
            get { return mLanes; }
        }

        /// <summary>
        /// A linear search returns the first reel with the number; any later reels with the same
        /// number are never reached.
        /// </summary>
        public ReportReel GetReel(int reelNumber)
        {
            foreach (ReportReel reel in Reels)
            {
                if (reel.ReelNumber == reelNumber)
                    return reel;
            }

            // The single-string constructor of ArgumentOutOfRangeException takes a parameter name,
            // so this text ends up in ParamName.
            throw new ArgumentOutOfRangeException("Reel number does not exist in report.");
        }

        /// <summary>
        /// Chooses the file for one reel. With no per-reel paths it returns ReportPath. A number of
        /// 0 or less, or a single stored path, gives the first entry. Otherwise it looks for the
        /// entry whose name carries that reel number.
        /// </summary>
        public string GetReportPath(int reelNumber)
        {
            if (mReelReportPath != null)
            {
                if (reelNumber > 0)
                {
                    // With exactly one stored path no parsing happens, so any positive reel number
                    // maps to it.
                    if (mReelReportPath.Length == 1)
                    {
                        return mReelReportPath[0];
                    }
                    else
                    {
                        for (int i =0; i < mReelReportPath.Length; i++)
                        {
                            try
                            {
                                // Reads the three characters just before the last four:
                                // "156959_005.rep" has length 14, so Substring(7, 3) is "005",
                                // which converts to 5.
                                int reelNum = Convert.ToInt32(mReelReportPath[i].Substring(mReelReportPath[i].Length - 7, 3)); //156959_005.rep
                                if (reelNumber == reelNum)
                                {
                                    return mReelReportPath[i];
                                }
                            }
                            catch (Exception ) // Non intelligent parsing of oldread job number
                            {
                                // Any parse failure, such as a name under seven characters,
                                // non-digit text or a null entry, returns the first path at once
                                // without checking later entries.
                                return mReelReportPath[0];
                            }
                        }
                        // If no entry matched, this falls back to the first path rather than
                        // throwing.
                        return mReelReportPath[0];
                    }
                }
                else
                {
                    return mReelReportPath[0];
                }
            }
            return mReportPath;
        }

        /// <summary>
        /// Copies the first numReels entries into a new array, replacing any earlier set. A
        /// numReels above the source length throws IndexOutOfRangeException. A numReels of 0 leaves
        /// an empty array, on which GetReportPath's [0] reads throw.
        /// </summary>
        public void SetReportPath(string[] reelReportPath, int numReels)
        {
            mReelReportPath = new string[numReels];
            for (int i = 0; i < numReels; i++)
            {
                mReelReportPath[i] = reelReportPath[i];
            }
        }

        public override string ToString()
        {
            // Uses only job name and number, for example "Report: Label-1234".
            return string.Format("Report: {0}-{1}", JobName, JobNumber);
        }
    }
}
