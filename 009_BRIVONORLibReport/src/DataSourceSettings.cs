using BRIVONOR.Lib.Configuration;

namespace BRIVONOR.Lib.Report
{
    /// <summary>
    /// Stores data source settings.
    /// </summary>
    public class DataSourceSettings
    {
        /// <summary>
        /// Option (True or False) to show the mark of begin/end of defective range 
        /// in web view.
        /// </summary>
        [StorageComment("Option (True or False) to show the mark of begin/end of defective range in web view.")]
        public bool ShowBeginOrEndDefectRangeinWebView
        {
            get { return mShowBeginOrEndDefectRangeinWebView; }
            set { mShowBeginOrEndDefectRangeinWebView = value; }
        }

        /// <summary>
        /// Minimum distance of consecutive defects in meters 
        /// for the stop signal.
        /// </summary>
        [StorageComment("Minimum distance of consecutive defects in meters for the stop signal.")]
        public double MinConsecutiveDefectStop
        {
            get { return mMinConsecutiveDefectStop; }
            set { mMinConsecutiveDefectStop = value; }
        }

        /// <summary>
        /// Maximum distance between consecutive defects 
        /// which belong to one defective range in meters.
        /// </summary>
        [StorageComment("Maximum distance between consecutive defects which belong to one defective range in meters.")]
        public double MaxDefectDistanceInRange
        {
            get { return mMaxDefectDistanceInRange; }
            set { mMaxDefectDistanceInRange = value; }
        }

        /// <summary>
        /// Maximum number of repeats between consecutive duplicate 
        /// defects that belong to one master.
        /// </summary>
        [StorageComment("Maximum number of repeats between consecutive duplicate defects that belong to one master.")]
        public int MaxDuplicateGap
        {
            get { return mMaxDuplicateGap; }
            set { mMaxDuplicateGap = value; }
        }

        /// <summary>
        /// Minimum count of duplicates (including the master) 
        /// that are subject to reduction.
        /// </summary>
        [StorageComment("Minimum count of duplicates (including the master) that are subject to reduction.")]
        public int MinDuplicateCount
        {
            get { return mMinDuplicateCount; }
            set { mMinDuplicateCount = value; }
        }

        /// <summary>
        /// Maximum count of duplicates (including the master) 
        /// that are reduced to one combined defect.
        /// </summary>
        [StorageComment("Maximum count of duplicates (including the master) that are reduced to one combined defect.")]
        public int MaxDuplicateCount
        {
            get { return mMaxDuplicateCount; }
            set { mMaxDuplicateCount = value; }
        }

        /// <summary>
        /// Maximum cross-web distance of two defects  
        /// that are regarded as duplicates in meters.
        /// </summary>
        [StorageComment("Maximum cross-web distance of two defects that are regarded as duplicates in meters.")]
        public double MaxDuplicatePositionOnWebDistance
        {
            get { return mMaxDuplicatePositionOnWebDistance; }
            set { mMaxDuplicatePositionOnWebDistance = value; }
        }

        /// <summary>
        /// Option (True or False) to flip the lane (first lane on the right) 
        /// when opening report from job start.
        /// </summary>
        [StorageComment("Option (True or False) to flip the lane (first lane on the right) when opening report from job start.")]
        public bool FlipLaneOnJobStart
        {
            get { return mFlipLaneOnJobStart; }
            set { mFlipLaneOnJobStart = value; }
        }

        /// <summary>
        /// Option (True or False) to flip rotate the picture 
        /// when opening report from job start.
        /// </summary>
        [StorageComment("Option (True or False) to flip rotate the picture when opening report from job start.")]
        public bool RotatePictureOnJobStart
        {
            get { return mRotatePictureOnJobStart; }
            set { mRotatePictureOnJobStart = value; }
        }

        /// <summary>
        /// Option (True or False) to flip the lane (first lane on the right) 
        /// when opening report from reel end.
        /// </summary>
        [StorageComment("Option (True or False) to flip the lane (first lane on the right) when opening report from reel end.")]
        public bool FlipLaneOnReelEnd
        {
            get { return mFlipLaneOnReelEnd; }
            set { mFlipLaneOnReelEnd = value; }
        }

        /// <summary>
        /// Option (True or False) to flip rotate the picture 
        /// when opening report from reel end.
        /// </summary>
        [StorageComment("Option (True or False) to flip rotate the picture when opening report from reel end.")]
        public bool RotatePictureOnReelEnd
        {
            get { return mRotatePictureOnReelEnd; }
            set { mRotatePictureOnReelEnd = value; }
        }


        /// <summary>
        /// Defaults are used whenever a stored settings value is not assigned. Distances are in
        /// meters and counts are in repeats or defects, as the StorageComment texts state.
        /// </summary>
        private bool mShowBeginOrEndDefectRangeinWebView;
        /// <summary>
        /// Consecutive defects are treated as a stop only when they are at least 0.15 m apart.
        /// </summary>
        private double mMinConsecutiveDefectStop = 0.15;
        /// <summary>
        /// Defects up to 20 m apart join one defective range.
        /// </summary>
        private double mMaxDefectDistanceInRange = 20.0;
        /// <summary>
        /// Duplicates may be up to 4 repeats apart and still belong to one master.
        /// </summary>
        private int mMaxDuplicateGap = 4;
        /// <summary>
        /// Reduction starts at 3 duplicates, counting the master. This is expected to stay at or
        /// below mMaxDuplicateCount, but nothing here enforces it.
        /// </summary>
        private int mMinDuplicateCount = 3;
        /// <summary>
        /// At most 200 duplicates, counting the master, are merged into one combined defect.
        /// </summary>
        private int mMaxDuplicateCount = 200;
        /// <summary>
        /// Defects whose cross-web offset is at most 0.01 m (10 mm) can count as duplicates.
        /// </summary>
        private double mMaxDuplicatePositionOnWebDistance = 0.01;
        private bool mFlipLaneOnJobStart;
        private bool mRotatePictureOnJobStart;
        private bool mFlipLaneOnReelEnd;
        private bool mRotatePictureOnReelEnd;
    }
}
