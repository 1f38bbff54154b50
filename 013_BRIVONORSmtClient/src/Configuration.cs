using System;
using System.IO;
using BRIVONOR.Lib.Configuration;

namespace BRIVONOR.Smt.Client
{
    /// <summary>
    /// The settings of the service tool, read once from smtcfg.xml in the tool's folder.
    /// Values missing from the file keep their defaults.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// The tool's folder, with a trailing separator: smtcfg.xml, the DHCP server configuration
        /// and the files the jobs write lie here.
        /// </summary>
        public static readonly string FilePath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/') + Path.DirectorySeparatorChar;

        private static Configuration sInstance;

        public static Configuration Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = (Configuration)new XmlObjectStorage(false).Load(new Configuration(), FilePath + "smtcfg.xml");
                }
                return sInstance;
            }
        }

        private int mTcpPort = 8085;
        private int mComPort = 1;
        private int mWhiteBalanceIterations = 10;
        private double mWhiteBalanceWaitTime = 1.0;
        private int mInitialLedCurrent = 300;
        private double mTargetGain = 200.0;
        private double mTargetGainTolerance = 0.05;
        private double mMaxAllowedGainColor = 0.1;
        private int mMaxAllowedLedCurrent = 900;
        private float mShadingClipThreshold = 10f;
        private int mReferenceImageHeight = 64;
        private int mRefFilterRadius = 8;
        private double mMaxAllowedShadingColor = 0.1;
        private double mMinAllowedShadingValue = 40;

        [StorageComment("TCP port of the SMT servers on the PCOs.")]
        public int TcpPort
        {
            get { return mTcpPort; }
            set { mTcpPort = value; }
        }

        [StorageComment("Serial port number of the ICM link on the PCOs.")]
        public int ComPort
        {
            get { return mComPort; }
            set { mComPort = value; }
        }

        [StorageComment("Maximum number of rounds of the white balance.")]
        public int WhiteBalanceIterations
        {
            get { return mWhiteBalanceIterations; }
            set { mWhiteBalanceIterations = value; }
        }

        [StorageComment("Seconds the white control gets to settle after the LED currents change.")]
        public double WhiteBalanceWaitTime
        {
            get { return mWhiteBalanceWaitTime; }
            set { mWhiteBalanceWaitTime = value; }
        }

        [StorageComment("LED current the white balance starts with.")]
        public int InitialLedCurrent
        {
            get { return mInitialLedCurrent; }
            set { mInitialLedCurrent = value; }
        }

        [StorageComment("Average ICM gain the white balance aims at.")]
        public double TargetGain
        {
            get { return mTargetGain; }
            set { mTargetGain = value; }
        }

        [StorageComment("Allowed relative deviation from the target gain.")]
        public double TargetGainTolerance
        {
            get { return mTargetGainTolerance; }
            set { mTargetGainTolerance = value; }
        }

        [StorageComment("Maximum coloration of the illumination (0 to 1).")]
        public double MaxAllowedGainColor
        {
            get { return mMaxAllowedGainColor; }
            set { mMaxAllowedGainColor = value; }
        }

        [StorageComment("Maximum LED current the white balance may need.")]
        public int MaxAllowedLedCurrent
        {
            get { return mMaxAllowedLedCurrent; }
            set { mMaxAllowedLedCurrent = value; }
        }

        [StorageComment("Level below which shading reference values are clipped.")]
        public float ShadingClipThreshold
        {
            get { return mShadingClipThreshold; }
            set { mShadingClipThreshold = value; }
        }

        [StorageComment("Lines acquired for a black or shading reference.")]
        public int ReferenceImageHeight
        {
            get { return mReferenceImageHeight; }
            set { mReferenceImageHeight = value; }
        }

        [StorageComment("Radius in pixels of the reference filter.")]
        public int RefFilterRadius
        {
            get { return mRefFilterRadius; }
            set { mRefFilterRadius = value; }
        }

        [StorageComment("Maximum color loss of a shading reference.")]
        public double MaxAllowedShadingColor
        {
            get { return mMaxAllowedShadingColor; }
            set { mMaxAllowedShadingColor = value; }
        }

        [StorageComment("Minimum value of a shading reference.")]
        public double MinAllowedShadingValue
        {
            get { return mMinAllowedShadingValue; }
            set { mMinAllowedShadingValue = value; }
        }
    }
}
