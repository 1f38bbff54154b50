/*
 * Holds one recorded event for export: two distances as doubles, a timestamp, a lane number,
 * defect and sensitivity text, and a bitmap. The constructor fills every field at once, and each
 * property reads or replaces one field with no checks.
 */
using System;

using System.Drawing;

namespace BRIVONOR.Lib.Export.Pdf
{
    public class EventInfo
    {
        #region Attributes

        private double mDistanceFromJobStart;
        private double mDistanceFromReelEnd;
        private DateTime mTimestamp;
        private int mLane;
        private string mDefect;
        /// <summary>
        /// Only a reference to the bitmap is kept; nothing here copies or disposes it, so whoever
        /// creates the image remains responsible for its lifetime.
        /// </summary>
        private Bitmap mDefectImage;
        private string mSensitivity;

        #endregion

        #region Properties

        public string Sensitivity
        {
            get { return mSensitivity; }
            set { mSensitivity = value; }
        }

        public Bitmap DefectImage
        {
            get { return mDefectImage; }
            set { mDefectImage = value; }
        }

        public string Defect
        {
            get { return mDefect; }
            set { mDefect = value; }
        }

        public int Lane
        {
            get { return mLane; }
            set { mLane = value; }
        }

        public DateTime Time
        {
            get { return mTimestamp; }
            set { mTimestamp = value; }
        }

        public double DistanceFromReelEnd
        {
            get { return mDistanceFromReelEnd; }
            set { mDistanceFromReelEnd = value; }
        }

        public double DistanceFromJobStart
        {
            get { return mDistanceFromJobStart; }
            set { mDistanceFromJobStart = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Arguments are positional, and sensitivity comes before defectImage here although the
        /// fields are declared the other way round; null strings or a null image are stored as
        /// given.
        /// </summary>
        public EventInfo( double distanceFromJobStart, double distanceFromReelEnd, DateTime timestamp, int lane, string defect, string sensitivity, Bitmap defectImage )
        {
            mDistanceFromJobStart = distanceFromJobStart;
            mDistanceFromReelEnd = distanceFromReelEnd;
            mTimestamp = timestamp;
            mLane = lane;
            mDefect = defect;
            mSensitivity = sensitivity;
            mDefectImage = defectImage;
        }

        #endregion
    }
}
