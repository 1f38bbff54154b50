/*
 * Carries the defect-specific data of a report event whose base type is fixed to Defect. Type,
 * dimension, tolerance level, size, contrast, run sensitivity and image path go through setters
 * that store a value only when it differs and then call OnEventContentsChanged on the inherited
 * mDataSource, if one is set. TotalFlaws, Duplicate and DuplicateCount are plain fields that
 * change with no such notification.
 */
namespace BRIVONOR.Lib.Report
{
    public class ReportDefect : ReportEvent
    {
        private ReportDefectType mDefectType;
        private ReportDefectDimension mDimension;
        private ReportDefectToleranceLevel mToleranceLevel;
        private int mRunSensitivity;
        private bool mRunSensitivityInPerc;
        private double mDefectSize;
        private int mDefectContrast;
        private string mDefectImagePath;
        /// <summary>
        /// Starts at -1, not 0, and keeps that value until TotalFlaws is set.
        /// </summary>
        private int mTotalFlaws = -1;
        /// <summary>
        /// Links to another ReportEvent. It is paired with mDuplicateCount, but both are set freely
        /// through their properties and neither is checked against the other.
        /// </summary>
        private ReportEvent mDuplicate;
        private int mDuplicateCount;

        /// <summary>
        /// Internal, so only code in this assembly creates defects, and the base is always built
        /// with ReportEventType.Defect.
        /// </summary>
        internal ReportDefect()
            : base(ReportEventType.Defect)
        {
        }

        public virtual ReportDefectType DefectType
        {
            get { return mDefectType; }
            set
            {
                // Comparing first means that assigning the current value again sends no
                // notification. With a null mDataSource the new value is stored silently. The same
                // pattern repeats in each notifying setter below.
                if (mDefectType != value)
                {
                    mDefectType = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual ReportDefectDimension Dimension
        {
            get { return mDimension; }
            set
            {
                if (mDimension != value)
                {
                    mDimension = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual ReportDefectToleranceLevel ToleranceLevel
        {
            get { return mToleranceLevel; }
            set
            {
                if (mToleranceLevel != value)
                {
                    mToleranceLevel = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual double DefectSize
        {
            get { return mDefectSize; }
            set
            {
                if (mDefectSize != value)
                {
                    mDefectSize = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual int DefectContrast
        {
            get { return mDefectContrast; }
            set
            {
                if (mDefectContrast != value)
                {
                    mDefectContrast = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual int RunSensitivity
        {
            get { return mRunSensitivity; }
            set
            {
                if (mRunSensitivity != value)
                {
                    mRunSensitivity = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        public virtual bool RunSensitivityInPerc
        {
            get { return mRunSensitivityInPerc; }
            set
            {
                if (mRunSensitivityInPerc != value)
                {
                    mRunSensitivityInPerc = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        internal virtual string DefectImagePath
        {
            get { return mDefectImagePath; }
            set
            {
                // String != compares text, not references, so assigning an equal string held in a
                // different instance does not notify.
                if (mDefectImagePath != value)
                {
                    mDefectImagePath = value;
                    if (mDataSource != null)
                        mDataSource.OnEventContentsChanged(this);
                }
            }
        }

        /// <summary>
        /// Unlike the setters above, this one and the two duplicate properties below never call
        /// OnEventContentsChanged.
        /// </summary>
        public virtual int TotalFlaws
        {
            get { return mTotalFlaws;  }
            set { mTotalFlaws = value; }
        }

        public ReportEvent Duplicate
        {
            get { return mDuplicate; }
            set { mDuplicate = value; }
        }

        public int DuplicateCount
        {
            get { return mDuplicateCount; }
            set { mDuplicateCount = value; }
        }
        

        public override string ToString()
        {
            // Appends lane and type to the base text; for example, lane 3 with type Barcode adds "
            // L3 Barcode".
            return base.ToString() + string.Format(" L{0} {1}", LaneNumber, DefectType);
        }
    }
}
