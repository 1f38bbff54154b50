/*
 * Holds client settings as plain read/write properties with no validation, defaults or change
 * notification; each property just stores or returns its field.
 */
namespace BRIVONOR.Smt.Client
{
    public class GuiParams
    {
        private string[] mServerIPs;
        private int[] mSelectedServers;

        /// <summary>
        /// Each entry's ToString returns its title, so the array can be bound to a list showing
        /// test names.
        /// </summary>
        private DiagnosticTest[] mDiagnosticTests;

        private string mFileName;
        private IlluminationType mIlluminationType;
        private int mDesiredLevel;
        private int mImageHeight;
        private int mLedCurrentPercent;

        private bool mContinuesGrab;
        private bool mUseEncoder;
        private bool mBlackCorrection;
        private bool mShadingCorrection;
        private bool mSequentialMode;
        private bool mFilterReference;

        /// <summary>
        /// Returns and stores the array reference itself, so changes made through it are visible to
        /// every holder; the same holds for SelectedServers and DiagnosticTests.
        /// </summary>
        public string[] ServerIPs
        {
            get { return mServerIPs; }
            set { mServerIPs = value; }
        }

        /// <summary>
        /// Stores integer positions; nothing here checks them against ServerIPs or any other array.
        /// </summary>
        public int[] SelectedServers
        {
            get { return mSelectedServers; }
            set { mSelectedServers = value; }
        }

        public DiagnosticTest[] DiagnosticTests
        {
            get { return mDiagnosticTests; }
            set { mDiagnosticTests = value; }
        }

        public string FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        public IlluminationType IlluminationType
        {
            get { return mIlluminationType; }
            set { mIlluminationType = value; }
        }

        public int DesiredLevel
        {
            get { return mDesiredLevel; }
            set { mDesiredLevel = value; }
        }

        public int ImageHeight
        {
            get { return mImageHeight; }
            set { mImageHeight = value; }
        }

        public int LedCurrentPercent
        {
            get { return mLedCurrentPercent; }
            set { mLedCurrentPercent = value; }
        }

        /// <summary>
        /// Unset bool properties default to false and unset ints to 0, since fields are never
        /// initialized here.
        /// </summary>
        public bool ContinuesGrab
        {
            get { return mContinuesGrab; }
            set { mContinuesGrab = value; }
        }

        public bool UseEncoder
        {
            get { return mUseEncoder; }
            set { mUseEncoder = value; }
        }

        public bool BlackCorrection
        {
            get { return mBlackCorrection; }
            set { mBlackCorrection = value; }
        }

        public bool ShadingCorrection
        {
            get { return mShadingCorrection; }
            set { mShadingCorrection = value; }
        }

        public bool SequentialMode
        {
            get { return mSequentialMode; }
            set { mSequentialMode = value; }
        }

        public bool FilterReference
        {
            get { return mFilterReference; }
            set { mFilterReference = value; }
        }
    }
}
