using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;

using BRIVONOR.Lib.Configuration;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Localization;

namespace BRIVONOR.Product.Lector.Business.RewinderControl
{
    /// <summary>
    /// The physical class for the configuration parameters of <see cref="RewinderController"/>
    /// </summary>
    [StorageComment("All physical entities are specified in SI units.")]
    public class RewinderSettings
    {
        #region StaticMembers

        private static readonly string SettingsPath = LectorSettings.GetConfigPath() + "\\rewinderSettings.xml";
		private static readonly string backupSettingsPath = LectorSettings.GetConfigPath() + "\\rewinderSettings.bak";
        private static RewinderSettings sInstance = null;
        private static bool settingsChanged = false;

        // We want a singleton for this class. The user can call the property Instance to access the
        // value of the singleton.
        public static RewinderSettings Instance
        {
            // Loaded lazily on first access and kept for the process lifetime. If the file is
            // missing, the example configuration is used and written out, and any failure while
            // writing is swallowed so the example still stays in use. If loading or validation
            // fails, the user is told, the example replaces the stored settings, and
            // settingsChanged makes the next Save overwrite the rejected file.
            get
            {
                if (sInstance == null)
                {
                    //If there is no settings file available we store the example configuration as default
                    if (!File.Exists(SettingsPath))
                    {
                        try
                        {
                            sInstance = Example;
                            XmlObjectStorage storage = new XmlObjectStorage(true);
                            // Instance already returns the example assigned just above, so this
                            // does not load again.
                            storage.Save(Instance, SettingsPath, true);
                        }
                        catch { }
                    }
                    //Otherwise load stored setting
                    else
                    {
                        sInstance = new RewinderSettings();
                        XmlObjectStorage storage = new XmlObjectStorage(true);
                        try
                        {
                            sInstance = (RewinderSettings)storage.Load(sInstance, SettingsPath);
                            sInstance.Validate();
                        }
                        catch (Exception exc)
                        {
                            string caption = Language.Instance["Rewinder Configuration Error"];
                            string message = exc.Message + "  Rewinder setting will reset to default values.";
                            BRIVONOR.Lib.Gui.MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            // The example is not passed through Validate, so its ramp table stays
                            // empty and DistanceToStop returns 0 until settings are loaded and
                            // validated.
                            sInstance = Example;
                            settingsChanged = true;
                        }
                    }
                }
                return sInstance;
            }
        }

        // Here is an example configuration as default if no configuration file is available.
        // It will be used to generate a new configuration file if the current one is not available.
        public static RewinderSettings Example
        {
            get
            {
                RewinderSettings settings = new RewinderSettings();

                // The example drives four distinct outputs (1 to 4), so it only passes the output
                // check on a machine with at least four outputs.
                RewinderSignal SSignal = new RewinderSignal();
                SSignal.Name = "Start";
                SSignal.Output = 1;
                SSignal.Polarity = SignalPolarity.Positive;
                SSignal.PulseWidth = 0.1;
                SSignal.Pulse = new List<RewindingEvent>();
                SSignal.Pulse.Add(new AtUserButton(RewindingButton.Start));
                settings.Signals.Add(SSignal);

                RewinderSignal JSignal = new RewinderSignal();
                JSignal.Name = "Jog";
                JSignal.Output = 2;
                JSignal.Polarity = SignalPolarity.Positive;
                JSignal.PulseWidth = 0.1;
                JSignal.Pulse = new List<RewindingEvent>();
                JSignal.Pulse.Add(new AtUserButton(RewindingButton.Jog));

                settings.Signals.Add(JSignal);

                // Slow is a level signal. It is set 5 m ahead of a defective range or manual
                // marker and reset at the end of the range or at the marker.
                RewinderSignal slowSignal = new RewinderSignal();
                slowSignal.Name = "Slow";
                slowSignal.Output = 3;
                slowSignal.Polarity = SignalPolarity.Positive;
                slowSignal.PulseWidth = 0.0; // 0.0 defines a level signal.
                slowSignal.Set = new List<RewindingEvent>();
                slowSignal.Set.Add(new AtBeginOfDefectiveRange(5));
				slowSignal.Set.Add(new AtManualMarker(5));
				slowSignal.Reset = new List<RewindingEvent>();
                slowSignal.Reset.Add(new AtEndOfDefectiveRange(0));
				slowSignal.Reset.Add(new AtManualMarker(0));
				settings.Signals.Add(slowSignal);

                // Stop pulses on the Stop button and exactly at range begin, range end, each
                // defect and each manual marker.
                RewinderSignal stopSignal = new RewinderSignal();
                stopSignal.Name = "Stop";
                stopSignal.Output = 4;
                stopSignal.Polarity = SignalPolarity.Positive;
                stopSignal.PulseWidth = 0.1; // defines a pulse signal.
                stopSignal.Pulse = new List<RewindingEvent>();
                stopSignal.Pulse.Add(new AtUserButton(RewindingButton.Stop));
                stopSignal.Pulse.Add(new AtBeginOfDefectiveRange(0));
                stopSignal.Pulse.Add(new AtEndOfDefectiveRange(0));
                stopSignal.Pulse.Add(new AtDefect(0));
				stopSignal.Pulse.Add(new AtManualMarker(0));
				settings.Signals.Add(stopSignal);

                return settings;
            }
        }

        #endregion

        private bool mRewinderSimulation;
        RewinderRamp[] RampTable;
        int rampCount;

        public RewinderSettings()
        {
        }

        /// <summary>
        /// Stores actual configuration data to the rewinder settings file
        /// </summary>
        public void Save()
        {
            XmlObjectStorage storage = new XmlObjectStorage(false);
            // Writes only after validation has flagged a change; otherwise the file on disk is
            // left untouched.
            if (settingsChanged)
            {
				if (File.Exists(SettingsPath))
				{
					// The previous file is kept as the backup before it is overwritten, replacing
					// any older backup. File.Delete does not throw when the backup does not exist
					// yet.
					File.Delete(backupSettingsPath);
					File.Copy(SettingsPath, backupSettingsPath);
				}
				// Saves the singleton, not necessarily this object.
				storage.Save(Instance, SettingsPath, true);
            }
        }

        /// <summary>
        /// If RewinderSimulation is True, rewinder feedback is simulated
        /// by modifying encoder resolution according to the signals named Start, Stop and Jog.
        /// </summary>
        [StorageComment("If RewinderSimulation is True, rewinder feedback is simulated",
                        "by modifying encoder resolution according to the signals named Start, Stop and Jog.")]
        public bool RewinderSimulation
        {
            get { return mRewinderSimulation; }
            set { mRewinderSimulation = value; }
        }

        /// <summary>
        /// Default tolerance of 1 m of backward travel; Validate rejects negative values.
        /// </summary>
        double mRewinderBackwardRunningHysteresis = 1;

        /// <summary>
        /// If the rewinder runs backwards defects which have already been passed must be set again
        /// the next time the rewinder runs in forward direction. Thus Lector has to recalculate all outputs to set each time the rewinder runs backwards.
        /// When the rewinder stops it may happen that it runs slightly backwards before it stops finally.
        /// In that case Lector must not recalculate the outputs because if the rewinder is stopped directly
        /// in front of a defect the stop output for that defect will be set again when the rewinder runs forward again.
        /// Things are get worse if the encoder signal jitters due to vibrations.
        /// To prevent Lector from recalculating the outputs one can set a maximum value (in meter) to allow the encoder
        /// to count backwards before recalculating the outputs.
        /// </summary>
        [StorageComment("If the rewinder runs backwards defects which have already been passed must be set again",
                        "the next time the rewinder runs in forward direction. Thus Lector has to recalculate all outputs",
                        "to set each time the rewinder runs backwards.",
                        "When the rewinder stops it may happen that it runs slightly backwards before it stops finally.",
                        "In that case Lector must not recalculate the outputs because if the rewinder is stopped directly",
                        "in front of a defect the stop output for that defect will be set again when the rewinder runs forward again.",
                        "Things are get worse if the encoder signal jitters due to vibrations.",
                        "To prevent Lector from recalculating the outputs one can set a maximum value (in meter) to allow the encoder",
                        "to count backwards before recalculating the outputs.")]
        public double RewinderBackwardRunningHysteresis
        {
            get { return mRewinderBackwardRunningHysteresis; }
            set { mRewinderBackwardRunningHysteresis = value; }
        }

        List<RewinderSignal> mSignals = new List<RewinderSignal>();

        /// <summary>
        /// Each rewinder signal can be a pulse signal or a level signal.
        /// Pulse defines the conditions when to pulse a pulse signal.
        /// Set and Reset define the conditions when to set and reset a level signal.
        /// The following conditions can be specified:
        ///  <AtUserButton> defines one of the Buttons 'Start', 'Stop' or 'Jog'.
        ///  <AtBeginOfDefectiveRange> defines a distance in meters in front of the begin of a defective range.
        ///  <AtEndOfDefectiveRange> defines a distance in meters before or after the end of a defective range.
        ///  <AtDefect> defines a distance in meters in front of all defects.
        ///  <AtManualMarker> defines a distance in meters in front of a Manual Marker event.
        ///  <AtLaneActivated> defines a distance in meters in front of lane activated event.
        ///  <AtLaneDeactivated> defines a distance in meters in front of lane deactivated event.
        ///  <AtDefectDetectionStart> defines a distance in meters in front of defect detection start event.
        ///  <AtDefectDetectionStop> defines a distance in meters in front of defect detection stop event.
        ///  <AtDefectDetectionPaused> defines a distance in meters in front of defect detection paused event.
        ///  <AtDefectDetectionContinued> defines a distance in meters in front of defect detection continued event.
        ///  <AtControlIntermission_ControlPaused> defines a distance in meters in front of control paused event.
        ///  <AtControlIntermission_ControlContinued> defines a distance in meters in front of control continued event.
        /// Output defines the output number [1..5] of the signal.
        /// Polarity can be Positive or Negative.
        /// PulseWidth specifies the pulse width of pulse signals in seconds.
        /// </summary>
        [StorageComment("Each rewinder signal can be a pulse signal or a level signal.",
                        "Pulse defines the conditions when to pulse a pulse signal.",
                        "Set and Reset define the conditions when to set and reset a level signal.",
                        "The following conditions can be specified:",
                        @"  <AtUserButton> defines one of the Buttons 'Start', 'Stop' or 'Jog'.",
                        @"  <AtBeginOfDefectiveRange> defines a distance in meters in front of the begin of a defective range.",
                        @"  <AtEndOfDefectiveRange> defines a distance in meters before or after the end of a defective range.",
                        @"  <AtDefect> defines a distance in meters in front of all defects.",
						@"  <AtManualMarker> defines a distance in meters in front of a Manual Marker event.",
                        @"  <AtLaneActivated> defines a distance in meters in front of lane activated event.",
                        @"  <AtLaneDeactivated> defines a distance in meters in front of lane deactivated event.",
                        @"  <AtDefectDetectionStart> defines a distance in meters in front of defect detection start event.",
                        @"  <AtDefectDetectionStop> defines a distance in meters in front of defect detection stop event.",
                        @"  <AtDefectDetectionPaused> defines a distance in meters in front of defect detection paused event.",
                        @"  <AtDefectDetectionContinued> defines a distance in meters in front of defect detection continued event.",
                        @"  <AtControlIntermission_ControlPaused> defines a distance in meters in front of control paused event.",
                        @"  <AtControlIntermission_ControlContinued> defines a distance in meters in front of control continued event.",
                        "Output defines the output number [1..5] of the signal.",
                        "Polarity can be Positive or Negative.",
                        "PulseWidth specifies the pulse width of pulse signals in seconds.")]
        public List<RewinderSignal> Signals 
        {
            get { return mSignals; }
            set { mSignals = value; }
        }

        List<RewinderRamp> mRampSignals = new List<RewinderRamp>();
        public List<RewinderRamp> RampSignals
        {
            get { return mRampSignals; }
            set { mRampSignals = value; }
        }

        RewinderGeneralSettings mGeneralSettings = new RewinderGeneralSettings();
        public RewinderGeneralSettings GeneralSettings
        {
            get { return mGeneralSettings; }
            set { mGeneralSettings = value; }
        }

        /// <summary>
        /// Checks run in a fixed order: hysteresis, signal list, each signal, then ramp entries.
        /// The first violation sets settingsChanged and throws an XmlException, which the Instance
        /// getter turns into a reset to the example.
        /// </summary>
        private void Validate()
        {
            Dictionary<int, string> outputTerminals
                = new Dictionary<int, string>();

            // In rare cases the rewinder controller can be used without LectorSettings.
            // Than we have no MachineIO.
            if (LectorSettings.Instance.MachineIO == null)
                return;

            if (RewinderBackwardRunningHysteresis < 0)
			{
				settingsChanged = true;
                throw new XmlException("RewinderBackwardRunningHysteresis must be >= 0.");
			}

            // The output count of the machine IO bounds the allowed output numbers, so the same
            // file can pass on one machine and fail on another with fewer outputs.
            uint maxOutput = LectorSettings.Instance.MachineIO.NumberOfOutputs;

            if (Signals.Count == 0)
            {
				settingsChanged = true;
				throw new XmlException("Signal is not defined in rewinder setting.");
			}

            foreach (RewinderSignal signal in Signals)
            {
                // Label used only in messages: an unnamed signal on output 3 shows as #3, a named
                // one as 'Stop'.
                string signalName = signal.Name == "" ? '#' + signal.Output.ToString() : '\'' + signal.Name + '\'';

                if (signal.Output < 1 || signal.Output > maxOutput)
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                    "Output for signal {0} must be defined between 1 and {1}.",
                    signalName,
                    maxOutput));
				}

                // Each output terminal may drive only one signal; the message names the signal
                // that claimed it first.
                if (outputTerminals.ContainsKey(signal.Output))
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                        "Output terminal for signal {0} is already used for signal {1}.",
                        signalName,
                        outputTerminals[signal.Output]));
				}

                outputTerminals.Add(signal.Output, signalName);


                // A signal needs either Pulse alone or Set and Reset together. Pulse only passes;
                // Set with Reset passes. Pulse with Set and Reset fails the second test, and no
                // section at all fails it too. Set without Reset fails the first test.
                if (((signal.Set == null) != (signal.Reset == null)) 
                    || ((signal.Pulse == null) == (signal.Set == null)))
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                        "Signal {0} must either have a Pulse section \nor a pair of Set and Reset sections.", signalName));
				}

				if (signal.Pulse != null)
				{
					// Pulse signals need a width from 1 ms to 10 s, so the default of 0 is
					// rejected for them.
					if (signal.PulseWidth < 0.001 || signal.PulseWidth > 10)
					{
						settingsChanged = true;
						throw new XmlException(string.Format("PulseWidth for signal {0} must be defined between 0.001 and 10 sec.", signalName));
					}

					ValidateRewindingEvents(signalName, signal.Pulse);
				}
				else
				{
					// A level signal must keep the default width of 0, because a non-zero width is
					// what marks a pulse signal.
					if (signal.PulseWidth != 0)
					{
						settingsChanged = true;
						throw new XmlException(string.Format("Signal {0} may not have a PulseWidth definition.", signalName));
					}

					if (signal.Name != "Slow")
					{
						ValidateRewindingEvents(signalName, signal.Set);
					}
					ValidateRewindingEvents(signalName, signal.Reset);
				}				
            }

            //Ramp signal
            RampTable = new RewinderRamp[RampSignals.Count];
            rampCount = 0;
            foreach (RewinderRamp stopping in RampSignals)
            {
                // Only negative stopping distances are rejected, so zero is accepted.
                if (stopping.DistanceToStop < 0)
				{
					settingsChanged = true;
					throw new XmlException(string.Format(
                    "DistanceToStop at speed {0} must be greater than 0.",
                    stopping.Speed));
				}
                RampTable[rampCount] = stopping;
                rampCount++;
            }

            //Sort the ramp table
            {
                RewinderRamp stopping;
                int i, j;
                for (i = 0; i < rampCount - 1; i++)
                {
                    for (j = i + 1; j < rampCount; j++)
                    {
                        if (RampTable[i].Speed > RampTable[j].Speed)
                        {
                            stopping = RampTable[i];
                            RampTable[i] = RampTable[j];
                            RampTable[j] = stopping;
                        }
                    }
                }
            }

        }

        private void ValidateRewindingEvents(string name, List<RewindingEvent> events)
        {
            // Every lead distance must lie within plus or minus this limit, so negative leads,
            // which place the event after its trigger, are allowed too. Events without a lead
            // distance, such as user buttons, pass unchecked.
            double distance = LectorSettings.Instance.DataSourceSettings.MaxDefectDistanceInRange;

            foreach (RewindingEvent e in events)
            {

                AtBeginOfDefectiveRange cast1 = e as AtBeginOfDefectiveRange;
                if (cast1 != null && Math.Abs(cast1.LeadDistance) > distance)
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                    "AtBeginOfDefectiveRange distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
				}

                AtEndOfDefectiveRange cast2 = e as AtEndOfDefectiveRange;
                if (cast2 != null && Math.Abs(cast2.LeadDistance) > distance)
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                    "AtEndOfDefectiveRange distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
				}

                AtDefect cast3 = e as AtDefect;
                if (cast3 != null && Math.Abs(cast3.LeadDistance) > distance)
                {
					settingsChanged = true;
					throw new XmlException(string.Format(
                    "AtDefects distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
				}

                AtLaneActivated cast4 = e as AtLaneActivated;
                if (cast4 != null && Math.Abs(cast4.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtLaneActivated distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtLaneDeactivated cast5 = e as AtLaneDeactivated;
                if (cast5 != null && Math.Abs(cast5.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtLaneDeactivated distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtDefectDetectionStart cast6 = e as AtDefectDetectionStart;
                if (cast6 != null && Math.Abs(cast6.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtDefectDetectionStart distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtDefectDetectionStop cast7 = e as AtDefectDetectionStop;
                if (cast7 != null && Math.Abs(cast7.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtDefectDetectionStop distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtDefectDetectionPaused cast8 = e as AtDefectDetectionPaused;
                if (cast8 != null && Math.Abs(cast8.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtDefectDetectionPaused distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtDefectDetectionContinued cast9 = e as AtDefectDetectionContinued;
                if (cast9 != null && Math.Abs(cast9.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtDefectDetectionContinued distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtControlIntermission_ControlPaused cast10 = e as AtControlIntermission_ControlPaused;
                if (cast10 != null && Math.Abs(cast10.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtControlPaused distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

                AtControlIntermission_ControlContinued cast11 = e as AtControlIntermission_ControlContinued;
                if (cast11 != null && Math.Abs(cast11.LeadDistance) > distance)
                {
                    settingsChanged = true;
                    throw new XmlException(string.Format(
                    "AtControlContinued distance for signal {0} \nmust be between -{1} and {1} meters.",
                    name,
                    distance));
                }

				AtManualMarker cast12 = e as AtManualMarker;
				if (cast12 != null && Math.Abs(cast12.LeadDistance) > distance)
				{
					settingsChanged = true;
					throw new XmlException(string.Format(
						"AtManualMarker distance for signal {0} \nmust be between -{1} and {1} meters.",
						name,
						distance));
				}
			}
        }

        #region Ramp

        /// <summary>
        /// Returns the stopping distance for a speed by linear interpolation in the sorted ramp
        /// table. Speeds below the first entry or above the last are clamped to the end values, and
        /// an empty table gives 0. Example: entries (1, 0.5) and (3, 2.5) at speed 2 give steepness
        /// 1 and offset -0.5, so the result is 1.5.
        /// </summary>
        public double DistanceToStop(double currentSpeed)
        {
            double distanceToStop = 0;
            if (rampCount < 1)
            {
                return distanceToStop;
            }
            if (currentSpeed <= RampTable[0].Speed)
            {
                distanceToStop = RampTable[0].DistanceToStop;
            }
            else if (currentSpeed >= RampTable[rampCount - 1].Speed)
            {
                distanceToStop = RampTable[rampCount - 1].DistanceToStop;
            }
            else
            {
                int speedInd = 0;
                // Finds the first entry at or above the speed. Because the speed lies strictly
                // above the first entry here, the entry before it is slower, so the divisor below
                // is never zero.
                for (int z = 0; z < rampCount; z++)
                {
                    if (RampTable[z].Speed >= currentSpeed)
                    {
                        speedInd = z;
                        break;
                    }
                }
                if (speedInd > 0)
                {
                    double steepness = (RampTable[speedInd].DistanceToStop - RampTable[speedInd - 1].DistanceToStop) /
                                            (RampTable[speedInd].Speed - RampTable[speedInd - 1].Speed);
                    double offset = RampTable[speedInd].DistanceToStop - steepness * RampTable[speedInd].Speed;

                    distanceToStop = steepness * currentSpeed + offset;
                }
                else
                {
                    distanceToStop = RampTable[0].DistanceToStop;
                }
            }
            return distanceToStop;
        }

        #endregion
    }

    /// <summary>
    /// The physic class to define the Rewinder's slow down speed
    /// </summary>
    public class RewinderRamp
    {
        float mSpeed;
        public float Speed
        {
            get { return mSpeed; }
            set { mSpeed = value; }
        }

        float nDistanceToStop;
        public float DistanceToStop
        {
            get { return nDistanceToStop; }
            set { nDistanceToStop = value; }
        }
    }

    /// <summary>
    /// The physic class to include an extra signal command
    /// </summary>
    public class RampSignals
    {
        int mRampOutput;
        public int Output
        {
            get { return mRampOutput; }
            set { mRampOutput = value; }
        }
    }

    /// <summary>
    /// The physic class for the extra configuration parameters of <see cref="RewinderController"/>
    /// </summary>
    public class RewinderGeneralSettings
    {
        bool mClearSlowOnStartAndJog;
        /// <summary>
        /// <ClearSlowOnStartAndJog> if set to True, always clear Slow signal when user press Start or Jog buttons.
        /// </summary>
        [StorageComment("<ClearSlowOnStartAndJog> if set to True, always clear Slow signal when user press Start or Jog buttons.")]
        public bool ClearSlowOnStartAndJog
        {
            get { return mClearSlowOnStartAndJog; }
            set { mClearSlowOnStartAndJog = value; }
        }
        /// <summary>
        /// Default of 0.2 m of web travel.
        /// </summary>
        double mDefectStayFocus = 0.2;
        /// <summary>
        /// <DefectStayFocus> Amount in meter to stay focus on a defect before displaying next defect.
        /// </summary>
        [StorageComment("<DefectStayFocus> Amount in meter to stay focus on a defect before displaying next defect.")]
        public double DefectStayFocus
        {
            get { return mDefectStayFocus; }
            set { mDefectStayFocus = value; }
        }
    }

    /// <summary>
    /// The physic class for the configuration parameters of <see cref="RewinderSignals"/>
    /// </summary>
    public class RewinderSignal
    {
        string mName = "";
        int mOutput;
        SignalPolarity mPolarity;
        /// <summary>
        /// A width of 0 marks a level signal, so a new signal is a level signal until a width is
        /// set.
        /// </summary>
        double mPulseWidth=0;
        List<RewindingEvent> mPulse;
        List<RewindingEvent> mSet;
        List<RewindingEvent> mReset;

        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        public int Output
        {
            get { return mOutput; }
            set { mOutput = value; }
        }

        public SignalPolarity Polarity
        {
            get { return mPolarity; }
            set { mPolarity = value; }
        }

        public double PulseWidth
        {
            get { return mPulseWidth; }
            set { mPulseWidth = value; }
        }

        public List<RewindingEvent> Pulse
        {
            get { return mPulse; }
            set { mPulse = value; }
        }

        public List<RewindingEvent> Set
        {
            get { return mSet; }
            set { mSet = value; }
        }

        public List<RewindingEvent> Reset
        {
            get { return mReset; }
            set { mReset = value; }
        }
    }



    /// <summary>
    /// The physic base class for a rewinding event
    /// </summary>
    public class RewindingEvent
    {
        RewindingEventType mType;

        /// <summary>
        /// Type
        /// </summary>
        public RewindingEventType Type
        {
            get { return mType; }
            set { mType = value; }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtBeginOfDefectiveRange : RewindingEvent
    {
        double mLeadDistance;
        /// <summary>
        /// The parameterless constructor is the one XML loading can use, and it is where the event
        /// type is fixed. The distance constructor chains to it so both paths set the type.
        /// </summary>
        public AtBeginOfDefectiveRange()
        {
            Type = RewindingEventType.AtBeginOfDefectiveRange;
        }
        public AtBeginOfDefectiveRange(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value;
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtEndOfDefectiveRange : RewindingEvent
    {
        double mLeadDistance;
        public AtEndOfDefectiveRange()
        {
            Type = RewindingEventType.AtEndOfDefectiveRange;
        }
        public AtEndOfDefectiveRange(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value;
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtDefect : RewindingEvent
    {
        double mLeadDistance;
        public AtDefect()
        {
            Type = RewindingEventType.AtDefect;
        }
        public AtDefect(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtLaneActivated : RewindingEvent
    {
        double mLeadDistance;
        public AtLaneActivated()
        {
            Type = RewindingEventType.AtLaneActivated;
        }
        public AtLaneActivated(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtLaneDeactivated : RewindingEvent
    {
        double mLeadDistance;
        public AtLaneDeactivated()
        {
            Type = RewindingEventType.AtLaneDeactivated;
        }
        public AtLaneDeactivated(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtDefectDetectionStart : RewindingEvent
    {
        double mLeadDistance;
        public AtDefectDetectionStart()
        {
            Type = RewindingEventType.AtDefectDetectionStart;
        }
        public AtDefectDetectionStart(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtDefectDetectionStop : RewindingEvent
    {
        double mLeadDistance;
        public AtDefectDetectionStop()
        {
            Type = RewindingEventType.AtDefectDetectionStop;
        }
        public AtDefectDetectionStop(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value;
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtDefectDetectionPaused : RewindingEvent
    {
        double mLeadDistance;
        public AtDefectDetectionPaused()
        {
            Type = RewindingEventType.AtDefectDetectionPaused;
        }
        public AtDefectDetectionPaused(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtDefectDetectionContinued : RewindingEvent
    {
        double mLeadDistance;
        public AtDefectDetectionContinued()
        {
            Type = RewindingEventType.AtDefectDetectionContinued;
        }
        public AtDefectDetectionContinued(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtControlIntermission_ControlPaused : RewindingEvent
    {
        double mLeadDistance;
        public AtControlIntermission_ControlPaused()
        {
            Type = RewindingEventType.AtControlIntermission_ControlPaused;
        }
        public AtControlIntermission_ControlPaused(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

    /// <summary>
    /// The physic class for an rewinding event with lead distance
    /// </summary>
    public class AtControlIntermission_ControlContinued : RewindingEvent
    {
        double mLeadDistance;
        public AtControlIntermission_ControlContinued()
        {
            Type = RewindingEventType.AtControlIntermission_ControlContinued;
        }
        public AtControlIntermission_ControlContinued(double distance)
            : this()
        {
            mLeadDistance = distance;
        }

        [ShortStorageTarget]
        public double LeadDistance
        {
            get { return mLeadDistance; }
            set 
            {
                //sanitize this distance against MaxDefectDistanceInRange (at Validation time)
                mLeadDistance = value; 
            }
        }
    }

	/// <summary>
	/// The physic class for an rewinding event with lead distance
	/// </summary>
	public class AtManualMarker : RewindingEvent
	{
		double mLeadDistance;
		public AtManualMarker()
		{
			Type = RewindingEventType.AtManualMarker;
		}
		public AtManualMarker(double distance)
			: this()
		{
			mLeadDistance = distance;
		}

		[ShortStorageTarget]
		public double LeadDistance
		{
			get { return mLeadDistance; }
			set
			{
				//sanitize this distance against MaxDefectDistanceInRange (at Validation time)
				mLeadDistance = value;
			}
		}
	}


	/// <summary>
    /// The physic class for an rewinding event triggered by user button press
    /// </summary>
    public class AtUserButton : RewindingEvent
    {
        RewindingButton mButton;

        /// <summary>
        /// The parameterless constructor sets the event type for instances created during loading;
        /// the button constructor chains to it.
        /// </summary>
        public AtUserButton()
        {
            Type = RewindingEventType.AtUserButton;
        }

        public AtUserButton(RewindingButton button) : this()
        {
            mButton = button;
        }

        [ShortStorageTarget]
        public RewindingButton Button
        {
            get { return mButton; }
            set { mButton = value; }
        }
    }

}
