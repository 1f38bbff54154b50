/*
 * Defines two tolerance-level types: an internal layout holding a width/height pair for each
 * setting label, value and level entry together with overall totals, and a public settings object
 * holding seven text values for structure and splash ranges, hazing tone, and streak tone and
 * dimension. Both are plain containers with no logic of their own.
 */
#region Imports


using PdfSharp.Drawing;

#endregion

namespace BRIVONOR.Lib.Export.Pdf
{
    /// <summary>
    /// XSize fields start as a zero size, so any entry that is never assigned reads back with width
    /// and height 0.
    /// </summary>
    internal class ToleranceLevelSettingsLayout
    {
        #region Attributes

        public XSize StructureSize;
        public XSize SplashSize;
        public XSize HazingSize;
        public XSize ColourSize;
        public XSize StreaksSize;

        public XSize StructureMinSize;
        public XSize StructureMaxSize;
        public XSize SplashMinSize;
        public XSize SplashMaxSize;
        public XSize HazingDiffSize;
        public XSize DeltaESize;
        public XSize StreaksDiffSize;
        public XSize StreaksDimensionSize;

        public XSize LevelSize;
        public XSize LevelLowSize;
        public XSize LevelMediumSize;
        public XSize LevelHighSize;
        
        /// <summary>
        /// TotalWidth and TotalHeight are stored separately and are not computed from the sizes
        /// above; they change only when assigned.
        /// </summary>
        public double TotalWidth;
        public double TotalHeight;
        
        #endregion
    }

    /// <summary>
    /// holds tolerance level settings
    /// </summary>
    public class ToleranceLevelSetting
    {
        #region Attributes

        private string mStructureMin;
        private string mStructureMax;
        private string mSplashMin;
        private string mSplashMax;
        private string mHazingDiffTone;
        private string mStreakDiffTone;
        private string mStreakDiffDimension;
        
        #endregion

        /// <summary>
        /// Starts every value as an empty string rather than null, so callers can read any property
        /// without a null check; the setters can still store null.
        /// </summary>
        public ToleranceLevelSetting()
        {
            mStructureMin = "";
            mStructureMax = "";
            mSplashMin = "";
            mSplashMax = "";
            mHazingDiffTone = "";
            mStreakDiffTone = "";
            mStreakDiffDimension = "";
        }

        #region Properties

        public string StructureMin
        {
            get { return mStructureMin; }
            set { mStructureMin = value; }
        }

        public string StructureMax
        {
            get { return mStructureMax; }
            set { mStructureMax = value; }
        }

        public string SplashMin
        {
            get { return mSplashMin; }
            set { mSplashMin = value; }
        }

        public string SplashMax
        {
            get { return mSplashMax; }
            set { mSplashMax = value; }
        }

        public string HazingDiffTone
        {
            get { return mHazingDiffTone; }
            set { mHazingDiffTone = value; }
        }

        public string StreaksDiffTone
        {
            get { return mStreakDiffTone; }
            set { mStreakDiffTone = value; }
        }

        public string StreaksDiffDimension
        {
            get { return mStreakDiffDimension; }
            set { mStreakDiffDimension = value; }
        }

        #endregion
    }
}
