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

        public Configuration()
        {
            TcpPort = 8085;
            ComPort = 1;
            WhiteBalanceIterations = 10;
            WhiteBalanceWaitTime = 1.0;
            InitialLedCurrent = 300;
            TargetGain = 200.0;
            TargetGainTolerance = 0.05;
            MaxAllowedGainColor = 0.1;
            MaxAllowedLedCurrent = 900;
            ShadingClipThreshold = 10f;
            ReferenceImageHeight = 64;
            RefFilterRadius = 8;
            MaxAllowedShadingColor = 0.1;
            MinAllowedShadingValue = 40;
        }

        [StorageComment("TCP port of the SMT servers on the PCOs.")]
        public int TcpPort { get; set; }

        [StorageComment("Serial port number of the ICM link on the PCOs.")]
        public int ComPort { get; set; }

        [StorageComment("Maximum number of rounds of the white balance.")]
        public int WhiteBalanceIterations { get; set; }

        [StorageComment("Seconds the white control gets to settle after the LED currents change.")]
        public double WhiteBalanceWaitTime { get; set; }

        [StorageComment("LED current the white balance starts with.")]
        public int InitialLedCurrent { get; set; }

        [StorageComment("Average ICM gain the white balance aims at.")]
        public double TargetGain { get; set; }

        [StorageComment("Allowed relative deviation from the target gain.")]
        public double TargetGainTolerance { get; set; }

        [StorageComment("Maximum coloration of the illumination (0 to 1).")]
        public double MaxAllowedGainColor { get; set; }

        [StorageComment("Maximum LED current the white balance may need.")]
        public int MaxAllowedLedCurrent { get; set; }

        [StorageComment("Level below which shading reference values are clipped.")]
        public float ShadingClipThreshold { get; set; }

        [StorageComment("Lines acquired for a black or shading reference.")]
        public int ReferenceImageHeight { get; set; }

        [StorageComment("Radius in pixels of the reference filter.")]
        public int RefFilterRadius { get; set; }

        [StorageComment("Maximum color loss of a shading reference.")]
        public double MaxAllowedShadingColor { get; set; }

        [StorageComment("Minimum value of a shading reference.")]
        public double MinAllowedShadingValue { get; set; }
    }
}
