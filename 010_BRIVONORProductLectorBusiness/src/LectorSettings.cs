/*
 * Holds the application settings as one lazily created object that is filled with defaults, then
 * loaded from settings.xml in the shared application-data folder, and written back by Save. The
 * web sync, barcode reader and machine I/O objects are runtime-only and excluded from storage.
 * Several properties are not plain fields: Language and UnitSystem live in global localization
 * singletons, DialogScaleFactor is clamped and pushed to the message box default, and the encoder
 * settings are mirrored to the attached web sync device, which receives them again whenever it is
 * assigned.
 */
using System.Collections.Generic;
using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Drivers.BarcodeReader;
using BRIVONOR.Lib.MachineIO;
using BRIVONOR.Lib.Basic.Logging;


namespace BRIVONOR.Product.Lector.Business
{
[StorageComment("All physical entities are specified in SI units.")]
public class LectorSettings : BRIVONOR.Lib.Report.IDataSourceSettings
{
	private string mLogFilePath = @"C:\Log Files";
    /// <summary>
    /// This is evaluated when the type is initialized, so the configuration folder is created the
    /// first time the class is used.
    /// </summary>
    private static readonly string SettingsPath = GetConfigPath() + @"\settings.xml";
    private static LectorSettings sInstance = null;

	/// <summary>
	/// Sets the defaults used before loading. mWebSync is null here, so the encoder setters only
	/// store their values. Language changes only if "English" is among the available languages.
	/// </summary>
	protected LectorSettings()
	{
        mDialogScaleFactor = 1.0f;
        mWebSync = null;
        mBarcodeReader = null;
        mBarcodeReaderType = BarcodeReaderType.None;
        mMachineIO = null;
        Language = "English";
        ReportPaths = new List<string>(1);
        ReportPaths.Add(".");
        Synchronization = SynchronizationMode.Disabled;
	    EncoderResolution = 0.0001;
        UseSoftKeyboard = false;
        mDataSourceSettings = new BRIVONOR.Lib.Report.DataSourceSettings();
	}

    public static LectorSettings Instance
    {
        get
        {
            if (sInstance == null)
            {
                 sInstance = new LectorSettings();
                 XmlObjectStorage os = new XmlObjectStorage(false);

                 // Load receives the default-filled object, and its return value becomes the
                 // shared instance.
                 sInstance = (LectorSettings)os.Load( sInstance, SettingsPath);

                 // A stored empty list would leave no report path at all, so "." is put back.
                 if (sInstance.ReportPaths.Count == 0)
                     sInstance.ReportPaths.Add(".");
             }

            return sInstance;
        }
    }

    public static string GetConfigPath()
    {
        // Builds the folder path under the common application-data folder and creates the folder
        // if needed. CreateDirectory does nothing when the folder exists, so this can be called
        // repeatedly.
        string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
        path += @"\BRIVONOR International GmbH\Lector 4000";
        System.IO.Directory.CreateDirectory(path);
        return path;
    }


    public void Save()
    {
        XmlObjectStorage os = new XmlObjectStorage(false);
        // Always saves the shared Instance, even when called on another object.
        os.Save(Instance, SettingsPath, true);
    }

    private BRIVONOR.Lib.MachineIO.IExtendedWebSync mWebSync;
    [ExcludeFromStorage]
    public BRIVONOR.Lib.MachineIO.IExtendedWebSync WebSync
    {
        get
        {
            return mWebSync;
        }
        // Assigning the stored encoder values through their own setters pushes them to the newly
        // attached device. The field must be set first, or the setters would forward to the old
        // device or to null.
        set
        {
            this.mWebSync = value;
            EncoderResolution = mEncoderResolution;
            InverseEncoderDirection = mInverseEncoderDirection;
            SyncMarkMode = mSyncMarkMode;
        }
    }

    private BRIVONOR.Lib.Drivers.BarcodeReader.IBarcodeReader mBarcodeReader;
    [ExcludeFromStorage]
    public BRIVONOR.Lib.Drivers.BarcodeReader.IBarcodeReader BarcodeReader
    {
        get
        {
            return this.mBarcodeReader;
        }
        set
        {
            this.mBarcodeReader = value;
        }
    }

    private BRIVONOR.Lib.MachineIO.IMachineIO mMachineIO;
    [ExcludeFromStorage]
    public BRIVONOR.Lib.MachineIO.IMachineIO MachineIO
    {
        get
        {
            return mMachineIO;
        }
        set
        {
            this.mMachineIO = value;
        }
    }

    private float mDialogScaleFactor;
    public float DialogScaleFactor
    {
        get
        {
            return this.mDialogScaleFactor;
        }
        // Clamps to 0.7 through 1.4, so 2.0 becomes 1.4 and 0.5 becomes 0.7, then makes the result
        // the message box default.
        set
        {
            this.mDialogScaleFactor = value;
            if (mDialogScaleFactor < 0.7f) this.mDialogScaleFactor = 0.7f;
            if (mDialogScaleFactor > 1.4f) this.mDialogScaleFactor = 1.4f;

            BRIVONOR.Lib.Gui.MessageBox.DefaultScaleFactor = mDialogScaleFactor;
        }
    }

            public string Language
    {
        get
        {
                return Lib.Gui.Localization.Language.Instance.SelectedLanguage;
        }
        // A name that is not among the available languages is ignored, and the current selection
        // stays.
        set
        {
            foreach (var lang in Lib.Gui.Localization.Language.Instance.AvailableLanguages)
            {
                if (lang == value)
                {
                    Lib.Gui.Localization.Language.Instance.SelectedLanguage = value;
                    break;
                }
            }
        }
    }

    [StorageComment("UnitSystem can be Metric or Imperial")]
    public BRIVONOR.Lib.Gui.Localization.UnitSystem UnitSystem
    {
        get
        {
            return Lib.Gui.Localization.UnitConverters.Instance.SelectedUnitSystem;
        }
        set
        {
            // The value is held by the global unit converter, so changing it affects every
            // conversion that reads from there.
            Lib.Gui.Localization.UnitConverters.Instance.SelectedUnitSystem = value;
        }
    }


    public System.Collections.Generic.List<string> ReportPaths
    {
        get { return mReportPaths; }
        set { mReportPaths = value; }
    }

    private List<string> mReportPaths;


    public string LogFilePath
    {
        get { return mLogFilePath; }
        set { mLogFilePath = value; }
    }

    private SynchronizationMode mSynchronization;

    [StorageComment("Web Synchronization can be Disabled, Enabled or Simulation")]
    public SynchronizationMode Synchronization
    {
        get { return mSynchronization; }
        set 
        {
            // Simulation is never kept: setting it stores Disabled, so reading the property back
            // gives Disabled.
            if( value == SynchronizationMode.Simulation ) mSynchronization = SynchronizationMode.Disabled;
            else mSynchronization = value;
        }
    }

    private BarcodeReaderType mBarcodeReaderType;

    [StorageComment("Barcode reader type can be None or KeyenceBL130Serial.")]
    public BarcodeReaderType BarcodeReaderType
    {
        get { return mBarcodeReaderType; }
        set { mBarcodeReaderType = value; }
    }

    private bool mInverseEncoderDirection;

    [StorageComment("Inverse encoder direction true/false.")]
    public bool InverseEncoderDirection
    {
        get
        {
            return mInverseEncoderDirection;
        }
        set
        {
            this.mInverseEncoderDirection = value;
            // The value is forwarded only when a device is attached; otherwise the WebSync setter
            // applies it later.
            if (this.mWebSync != null)
            {
                this.mWebSync.InverseEncoderDirection = value;
            }
        }
    }

    private int mSyncMarkMode;

    [StorageComment("Use reset signal in synchronization if true or gear only if false.")]
    public int SyncMarkMode
    {
        get
        {
            return mSyncMarkMode;
        }
        set
        {
            this.mSyncMarkMode = value;
            if (this.mWebSync != null)
            {
                this.mWebSync.SyncMarkMode = value;
            }
        }
    }

    private double mEncoderResolution;

    /// <summary>
    /// The default of 0.0001 set in the constructor means 0.1 mm of travel per encoder edge.
    /// </summary>
    [StorageComment("Encoder resolution in meters per edge.")]
    public double EncoderResolution
    {
        get
        {
            return mEncoderResolution;
        }
        set
        {
            this.mEncoderResolution = value;
            if (this.mWebSync != null)
            {
                this.mWebSync.EncoderResolution = value;
            }
        }
    }

    private bool mUseSoftKeyboard;

    public bool UseSoftKeyboard
    {
        get { return mUseSoftKeyboard; }
        set { mUseSoftKeyboard = value; }
    }

    private BRIVONOR.Lib.Report.DataSourceSettings mDataSourceSettings;
    public BRIVONOR.Lib.Report.DataSourceSettings DataSourceSettings
    {
        get { return mDataSourceSettings; }
        set { mDataSourceSettings = value; }
    }

    /// <summary>
    /// Read-only pass-through to the rewinder settings singleton.
    /// </summary>
    public BRIVONOR.Product.Lector.Business.RewinderControl.RewinderSettings RewinderSettings
    {
        get { return BRIVONOR.Product.Lector.Business.RewinderControl.RewinderSettings.Instance; }
    }
}
}
