/*
 * Schedules output actions and position corrections at web positions and drives them from encoder
 * diagnostics raised by the sync object. Callers register set, reset and correction entries, which
 * are kept in a list sorted by web position. Each diagnostic event, under a shared lock, copies
 * the gear, reset and position values and pushes any pending correction into the sync object's web
 * position. It then walks the sorted list forward or backward from a saved index, depending on
 * whether the gear count rose or fell. Correction entries call OnPositionEvent, which compares the
 * distance since the last reset with a fixed offset that InitiateSyncOnPosition must compute
 * first. The same handler also switches a slow output from a list of positions and, over a run of
 * resets, recalibrates the encoder resolution and rewinder speed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace BRIVONOR.Lib.MachineIO
{
    public class WebPositionBasedOutput : IWebPositionBasedOutput
    {
        #region Defines and nested classes

        /// <summary>
        /// Number of resets between the calibration start point and the point where encoder
        /// resolution and rewinder speed are recomputed. The start point is the second reset after
        /// counting begins, so the recompute happens at the twelfth.
        /// </summary>
        private const int NumRepeatsForCalibration = 10;

        /// <summary>
        /// Size of the ring of recent adjustment offsets; the running sum divided by this gives the
        /// average shown in the detailed log.
        /// </summary>
        private const int NumAdjustmentOffsetForAverage = 5;

        /// <summary>
        /// When set, OnPositionEvent also flags lost sync when report-repeat and reset-count
        /// differences do not cancel out over successive corrections.
        /// </summary>
        private bool m_LEDInDebugMode;

        /// <summary>
        /// Sticky flag raised when sync is lost. While it is set, forward corrections report
        /// SyncUnsure instead of InSync. Only InitiateSyncOnPosition clears it.
        /// </summary>
        private bool m_ErrorCondition;
        /// <summary>
        /// Gear count seen at the previous diagnostic event; a current count at or above it selects
        /// the forward scan, a lower one the backward scan.
        /// </summary>
        private long m_LastGearPosition;
        /// <summary>
        /// Highest web position seen since the last backward step. Starting at double.MinValue
        /// means the first event only records a value and never triggers a recalculation.
        /// </summary>
        private double m_lastForwardWebPosition;
        /// <summary>
        /// Index into m_outputs where the next forward scan resumes.
        /// </summary>
        private int m_lastWebPositionIndex;
        /// <summary>
        /// Index where the next backward scan resumes; it is copied from the forward index when a
        /// reset arrives after forward running.
        /// </summary>
        private int m_lastRevWebPositionIndex;
        /// <summary>
        /// Distance the web may fall below its forward maximum before outputs are recalculated; at
        /// zero, any decrease counts.
        /// </summary>
        private double m_backwardRunningHysteresis;
        #endregion

        #region Member variables

        /// <summary>
        /// Shared instance handed out by GetInstance; once it exists, later calls return it and
        /// ignore their arguments.
        /// </summary>
        private static WebPositionBasedOutput m_instance;

        private IExtendedWebSync m_webSync;

        /// <summary>
        /// Guards the output and slow-signal lists and the sync state that callers and the
        /// diagnostic event handler share.
        /// </summary>
        private object m_lock;

        private bool m_EnablePositionAdjust;
        private bool m_EnableCalibration;
        private bool m_EnableGearOffset;

        private bool m_LogSynchronizationData;
        private string m_LogFileName;

        /// <summary>
        /// Web position recorded by InitiateSyncOnPosition; OnPositionEvent does nothing while the
        /// current position still equals it.
        /// </summary>
        private double m_PositionAtSyncStart;
        /// <summary>
        /// Length of one mark interval in meters: the report repeat length divided by marks per
        /// repeat.
        /// </summary>
        private double m_RepeatLength;
        /// <summary>
        /// The mark interval in gear counts, truncated. Half of it separates real reset events from
        /// close repeats, and a whole one shifts the last-reset count when that reset lies ahead.
        /// </summary>
        private long m_RepeatLengthInGear;
        /// <summary>
        /// Web distance from the last reset to the sync start position, computed once per
        /// InitiateSyncOnPosition.
        /// </summary>
        private double m_SyncStartToLastReset;
        /// <summary>
        /// A quarter of the interval passed to InitiateSyncOnPosition. It spaces accepted
        /// corrections when it is shorter than the mark interval.
        /// </summary>
        private double m_MinPositionInterval;
        /// <summary>
        /// Position the web must pass (above it running forward, below it running backward) before
        /// OnPositionEvent computes a correction.
        /// </summary>
        private double m_NextAdjustAfterPos = 0.0;

        /// <summary>
        /// Correction computed by OnPositionEvent. The next diagnostic event adds it to the sync
        /// object's web position and then zeroes it, so each correction is applied once.
        /// </summary>
        private double m_AdjustmentOffset;

        /// <summary>
        /// Slot in m_LastAdjustmentOffset that the next offset overwrites; it wraps to zero after
        /// the last slot.
        /// </summary>
        private int m_LastAdjustmentOffsetIndex;
        private double[] m_LastAdjustmentOffset = new double[NumAdjustmentOffsetForAverage];

        /// <summary>
        /// Becomes true once the ring has been filled completely, so the average covers real values
        /// rather than initial zeros.
        /// </summary>
        private bool m_SumAdjustmentOffsetAvail;
        private double m_SumAdjustmentOffset;

        /// <summary>
        /// Gear count at the last reset as reported by the diagnostics; it may lie ahead of the
        /// current count.
        /// </summary>
        private long m_ReelPositionAtLastReset;
        /// <summary>
        /// Total resets from the diagnostics; dividing by marks per repeat gives whole report
        /// repeats.
        /// </summary>
        private int m_ResetCounter = 0;
        private double m_WebPosition = 0.0;

        /// <summary>
        /// Web position at the last standstill check. Checks run once per second, and movement
        /// below 0.1 in that time counts as standing still.
        /// </summary>
        private double m_lastWebPositionCheck;
        /// <summary>
        /// Corrections processed since InitiateSyncOnPosition; lost-sync checks start only once two
        /// have passed.
        /// </summary>
        private int m_PositionEventCounter = 0;

        /// <summary>
        /// Resets still to pass after a direction change before corrections are accepted again in
        /// the new direction.
        /// </summary>
        private int m_ResetCountDown = 0;
        /// <summary>
        /// Corrections still to pass after a direction change before lost-sync checks resume.
        /// </summary>
        private int m_PosEventCountDown = 0;
        /// <summary>
        /// Gear count at the last change of the reset counter. A new reset only counts as a reset
        /// event when the gear has moved more than half a mark interval since then.
        /// </summary>
        private long m_LastGearCheck = 0;
        /// <summary>
        /// Running sum of report-repeat minus reset-count differences that have not yet cancelled
        /// out, used for the lost-sync test.
        /// </summary>
        private long m_PrevRepeatNumberCountDiff = 0;

        /// <summary>
        /// True from InitiateSyncOnPosition until the first scan of outputs has run. During that
        /// scan, position adjustment is switched off.
        /// </summary>
        private bool m_FirstRunAfterInSync = true;

        public enum SyncRunningDirection
        {
            Backward,
            Forward,
            Unknown
        }

        /// <summary>
        /// Direction recorded at the last reset event. Unknown after InitiateSyncOnPosition, so the
        /// first reset in either direction starts no countdown.
        /// </summary>
        private SyncRunningDirection m_LastSyncRunningDir;

        /// <summary>
        /// Previous values and deltas kept only to print the change of each delta in the detailed
        /// log.
        /// </summary>
        private double m_LastSyncPos;
        private double m_LastSyncPosDelta;
        private double m_LastSyncLastReset;
        private double m_LastSyncLastResetDelta;
        private int m_LastSyncRepeatNumber;
        private int m_LastSyncRepeatNumberDelta;
        private int m_LastSyncRepeatCount;
        private int m_LastSyncRepeatCountDelta;

        /// <summary>
        /// Meters of web per gear count; the log shows it times 1000 as millimeters.
        /// SetEncoderResolution and the calibration replace it.
        /// </summary>
        private double m_EncoderResolution = 0.000062;

        /// <summary>
        /// Gear count from the latest diagnostic event.
        /// </summary>
        private long m_GearCounter;

        /// <summary>
        /// Last-reset gear count at which the calibration measurement began.
        /// </summary>
        private long m_GearCountAtStartMeasure;
        /// <summary>
        /// Expected distance from the last reset to a report position when running forward, within
        /// [0, mark interval). m_FixPositionOffsetRev is its complement, used when running
        /// backward.
        /// </summary>
        private double m_FixPositionOffset;
        private double m_FixPositionOffsetRev;

        /// <summary>
        /// Distance from the sync start position to the next mark boundary of the report.
        /// </summary>
        private double m_SyncPositionInRepeat;

        /// <summary>
        /// Web speed in m/min from the last calibration run, shown in the detailed log.
        /// </summary>
        private double m_RewinderSpeed = 0.0;

        /// <summary>
        /// Reset count at which calibration counting began; -1 means the next reset event starts
        /// counting.
        /// </summary>
        private int m_ResetStartCount = -1;

        private bool m_InSyncMode = false;
        
        private int m_MarksPerRepeat = 1;
        private DateTime m_StartTime;

        private delegate void TriggerFunction(IOutput output);

        /// <summary>
        /// Actions registered for the output named "Slow". CheckSlowSignal and a backward reset
        /// drive them apart from the position scan.
        /// </summary>
        private WebPositionBasedOutput.ExtendedOutput m_SlowOutputReset = new WebPositionBasedOutput.ExtendedOutput();
        private WebPositionBasedOutput.ExtendedOutput m_SlowOutputSet = new WebPositionBasedOutput.ExtendedOutput();

        /// <summary>
        /// Start of the current one-second standstill window.
        /// </summary>
        private DateTime m_StopCheckStartTime;
        /// <summary>
        /// Time of the last slow-signal check, used to throttle CheckSlowSignal.
        /// </summary>
        private DateTime m_SlowCheckStartTime;
        /// <summary>
        /// Scheduled entries keyed by web position in ascending order, with all entries for one
        /// position in a single list. Entries without a trigger are correction points.
        /// </summary>
        private SortedList<double, IList<ExtendedOutput>> m_outputs;

        /// <summary>
        /// Optional callback that receives each output right after its trigger has fired.
        /// </summary>
        private IOSimulationFunction m_ioSimulationFunction;

        /// <summary>
        /// Switching positions for the slow output, in the order they were added.
        /// </summary>
        private List<RewinderSlowSignal> m_SlowSignalList;

        #endregion

        /// <summary>
        /// Returns the shared instance and creates it on the first call only, so the sync object
        /// and simulation callback of later calls are not used.
        /// </summary>
        public static WebPositionBasedOutput GetInstance(IExtendedWebSync webSync, IOSimulationFunction ioSimulationFunction)

        {
            if (m_instance == null)
            {
                m_instance = new WebPositionBasedOutput(webSync, ioSimulationFunction);
            }
            return m_instance;
        }

        /// <summary>
        /// One scheduled entry. A null trigger marks a correction point that carries the report
        /// repeat number and report position for OnPositionEvent.
        /// </summary>
        private class ExtendedOutput
        {
            public IOutput Output;
            public double ExpiresAfter;
            public int RepeatNumber;
            public double ReportWebPosition;
            public TriggerFunction OutputTriggerFunction;
        }

        /// <summary>
        /// A position at which the slow output should become set (SetOutput true) or reset.
        /// </summary>
        private struct RewinderSlowSignal
        {
            internal double Position;
            internal bool SetOutput;
        }

        /// <summary>
        /// Only GetInstance creates the object. Subscribing to the diagnostics here means every
        /// later encoder update runs EH_DiagnosticInformationChanged.
        /// </summary>
        protected WebPositionBasedOutput(IExtendedWebSync webSync, IOSimulationFunction ioSimulationFunction)
        {
            m_webSync = webSync;
            m_LastGearPosition = 0;
            m_LastGearCheck = 0;
            // Any real position exceeds double.MinValue, so the first event simply records the
            // forward maximum.
            m_lastForwardWebPosition = double.MinValue;
            m_lastWebPositionIndex = 0;
            m_lastRevWebPositionIndex = 0;
            m_backwardRunningHysteresis = 0.0;

            m_lock = new object();
            m_outputs = new SortedList<double, IList<ExtendedOutput>>();
            m_SlowSignalList = new List<RewinderSlowSignal>();

            // register for the diagnostic information
            m_webSync.DiagnosticInformationChanged += new EventHandler<SyncronisationDiagnostics>(EH_DiagnosticInformationChanged);

            m_ioSimulationFunction = ioSimulationFunction;
        }

        /// <summary>
        /// Set an output at the specified location on the web.
        /// </summary>
        /// <param name="webPosition">Web Position in meters where the output should be set.</param>
        /// <param name="output">The output to control.</param>
        /// <remarks>
        /// The specified output will be set (<see cref="IOutput.Set">IOutput.Set</see>) as soon 
        /// as the web position exceeds the specified web position.
        /// </remarks>
        public void SetOutputAtPosition(double webPosition, int repeatNumber, IOutput output)
        {
            // An expiry of zero means the action fires whenever a forward scan passes its
            // position, however far past it the web already is.
            AddToOutputList(
                delegate(IOutput outputObj)
                {
                    outputObj.Set();
                },
                webPosition, 0, repeatNumber, output);
        }

        /// <summary>
        /// Set an output at the specified location on the web.
        /// </summary>
        /// <param name="webPosition">Web Position in meters where the output should be set.</param>
        /// <param name="output">The output to control.</param>
        /// <remarks>
        /// The specified output will be set (<see cref="IOutput.Set">IOutput.Set</see>) as soon 
        /// as the web position exceeds the specified web position.
        /// </remarks>
        public void SetOutputAtPosition(double webPosition, double expiresAfter, int repeatNumber, IOutput output)
        {
            TriggerFunction outputTriggerFunction = delegate(IOutput outputObj)
                {
                    outputObj.Set();
                };

            // An output named "Slow" also becomes the slow set action that CheckSlowSignal drives,
            // while still being scheduled by position like any other.
            if (output.Name == "Slow")
            {
                m_SlowOutputSet.OutputTriggerFunction = outputTriggerFunction;
                m_SlowOutputSet.Output = output;
            }

            // The same delegate instance is stored in the slow slot and in the list.
            AddToOutputList(
                outputTriggerFunction,
                webPosition, expiresAfter, repeatNumber, output);
        }

        /// <summary>
        /// Reset an output at the specified location on the web.
        /// </summary>
        /// <param name="webPosition">Web Position in meters where the output should be reset.</param>
        /// <param name="output">The output to control.</param>
        /// <remarks>
        /// The specified output will be reset (<see cref="IOutput.Reset">IOutput.Reset</see>) as soon 
        /// as the web position exceeds the specified web position.
        /// </remarks>
        public void ResetOutputAtPosition(double webPosition, int repeatNumber, IOutput output)
        {
            // An expiry of zero lets the reset fire however far the web has run past the position.
            AddToOutputList(
                delegate(IOutput outputObj)
                {
                    outputObj.Reset();
                },
                webPosition, 0, repeatNumber, output);
        }

        /// <summary>
        /// Reset an output at the specified location on the web.
        /// </summary>
        /// <param name="webPosition">Web Position in meters where the output should be reset.</param>
        /// <param name="output">The output to control.</param>
        /// <remarks>
        /// The specified output will be reset (<see cref="IOutput.Reset">IOutput.Reset</see>) as soon 
        /// as the web position exceeds the specified web position.
        /// </remarks>
        public void ResetOutputAtPosition(double webPosition, double expiresAfter, int repeatNumber, IOutput output)
        {
            TriggerFunction outputTriggerFunction = delegate(IOutput outputObj)
            {
                outputObj.Reset();
            };

            // An output named "Slow" also becomes the slow reset action, used by CheckSlowSignal
            // and when a reset is seen while running backward.
            if (output.Name == "Slow")
            {
                m_SlowOutputReset.OutputTriggerFunction = outputTriggerFunction;
                m_SlowOutputReset.Output = output;
            }

            AddToOutputList(
                outputTriggerFunction,
                webPosition, expiresAfter, repeatNumber, output);
        }

        /// <summary>
        /// Turning adjustment off reports GearMode on the sync object. Turning it on leaves the
        /// status for InSyncMode and OnPositionEvent to set.
        /// </summary>
        public void EnablePositionAdjust(bool enable)
        {
            lock (m_lock)
            {
                if (!enable)
                {
                    m_webSync.SyncStatus = SynchronizationStatus.GearMode;
                }
                m_EnablePositionAdjust = enable;
            }
        }

        public void LEDInDebugMode(bool enable)
        {
            lock (m_lock)
            {
                // Clearing the accumulated difference lets the new mode start with no carried-over
                // imbalance.
                m_PrevRepeatNumberCountDiff = 0;
                m_LEDInDebugMode = enable;
            }
        }

        /// <summary>
        /// Stores logging, debug, calibration and gear-offset switches together under the lock so
        /// the event handler sees a consistent set.
        /// </summary>
        public void SetConfiguration(string logFileName, bool logSynchronizationData, bool LEDInDebugMode, bool enableCalibration, bool enableGearOffset)
        {
            lock (m_lock)
            {
                m_LogSynchronizationData = logSynchronizationData;
                m_LogFileName = logFileName;
                m_LEDInDebugMode = LEDInDebugMode;
                m_EnableCalibration = enableCalibration;
                m_EnableGearOffset = enableGearOffset;
            }
        }

        /// <summary>
        /// Entries are appended in call order, and SlowSignalInRange stops at the first entry ahead
        /// of the web, so positions are expected in ascending order.
        /// </summary>
        public void SlowSignalAtPosition(double webPosition, bool setOutput)
        {
            RewinderSlowSignal rewinderSlowSignal = new RewinderSlowSignal();
            rewinderSlowSignal.Position = webPosition;
            rewinderSlowSignal.SetOutput = setOutput;

            lock (m_lock)
            {
                m_SlowSignalList.Add(rewinderSlowSignal);
            }
        }

        /// <summary>
        /// Both copies are kept in step so that this class and the sync object convert gear counts
        /// to meters alike.
        /// </summary>
        public void SetEncoderResolution(double encoderResolution)
        {
            lock (m_lock)
            {
                m_EncoderResolution = encoderResolution;
                m_webSync.EncoderResolution = encoderResolution;
            }
        }

        /// <summary>
        /// Signal repeater works on the assumption that th reset event occurs midway along the length of an 
        /// adhesive supplier repeat. So for time critical machinery actuations e.g. transfer rollers 
        /// (where the arrival @ 0.5 of the repeat length is assumed), in order to achieve accurate actuations 
        /// we need to calibrate the position/length incrementation with respect to the position at which the 
        /// reset event occurs and adjust the position increment value accordingly.
        /// </summary>
        public void InitiateSyncOnPosition(int reportRepeatNumber, double firstPosition, double syncStart, double minPositionInterval, double reportRepeatLength, int marksPerRepeat)
	    {
            lock (m_lock)
            {
                // Works per mark: a report repeat of 1.0 m with 2 marks gives 0.5 m. A
                // marksPerRepeat of zero would divide by zero.
                m_RepeatLength = reportRepeatLength / marksPerRepeat;

                double firstPosDistFromSync;
                double positionInCurrentRepeat;
                int currentRepeatCount;
                long gearCountAndOffset;

                double syncPositionInRepeat;

                long offset = 0;

                double lastResetPos;

                // Example with a 0.5 m interval, syncStart 10.0 and firstPosition 11.2: the
                // distance is 1.2, the count truncates to 2, the remainder is 0.2, and
                // syncPositionInRepeat becomes 0.3.
                firstPosDistFromSync = firstPosition - syncStart;
                currentRepeatCount = (int)(firstPosDistFromSync / m_RepeatLength);
                positionInCurrentRepeat = firstPosDistFromSync - (currentRepeatCount * m_RepeatLength);

                syncPositionInRepeat = m_RepeatLength - positionInCurrentRepeat;

                m_PositionAtSyncStart = syncStart;
                m_RepeatLengthInGear = (long)(m_RepeatLength / m_EncoderResolution);
                m_MarksPerRepeat = marksPerRepeat;

                m_SyncPositionInRepeat = syncPositionInRepeat;

                // When the last reset lies ahead of the current gear count, it is moved back one
                // interval so the count difference below stays positive.
                if (m_ReelPositionAtLastReset > m_GearCounter)
                {
                    m_ReelPositionAtLastReset -= (int)(m_RepeatLength / m_EncoderResolution);
                }

                // diff counts gear steps since the last reset. diff2 converts syncStart to gear
                // counts and steps back by diff, so lastResetPos works out to syncStart minus diff
                // times resolution.
                long diff = m_GearCounter - m_ReelPositionAtLastReset;
                long diff2 = (long)(syncStart / m_EncoderResolution) - diff;

                offset = diff2 - m_ReelPositionAtLastReset;

                // Example with resolution 0.0001, a last reset at 5000 and gear 7000, syncStart
                // 10: diff is 2000, diff2 is 98000, lastResetPos is 9.8, and
                // m_SyncStartToLastReset is 0.2.
                lastResetPos = (m_ReelPositionAtLastReset + offset) * m_EncoderResolution;

                m_SyncStartToLastReset = m_PositionAtSyncStart - lastResetPos;

                // A quarter of the given interval. For example, 2.0 m gives 0.5 m between accepted
                // corrections.
                m_MinPositionInterval = minPositionInterval / 4.0;
                m_AdjustmentOffset = 0;

                // Takes (distance since reset minus sync position in interval) modulo the
                // interval. With 0.3 and 0.2 from the examples, the else branch gives 0.5 - (0.3 -
                // 0.2) = 0.4, and the reverse offset is 0.1.
                if (m_SyncPositionInRepeat <= m_SyncStartToLastReset)
                {
                    m_FixPositionOffset = m_SyncStartToLastReset - m_SyncPositionInRepeat;
                }
                else
                {
                    m_FixPositionOffset = m_RepeatLength - (m_SyncPositionInRepeat - m_SyncStartToLastReset);
                }

                m_FixPositionOffsetRev = m_RepeatLength - m_FixPositionOffset;

                // Corrections are not accepted until the web has moved a quarter interval beyond
                // the sync start.
                m_NextAdjustAfterPos = m_PositionAtSyncStart + m_MinPositionInterval;

                // Clears the direction-change countdowns and anchors reset detection at the
                // current gear count, so the next reset is judged from here.
                m_ResetCountDown = 0;
                m_PosEventCountDown = 0;
                m_LastGearCheck = m_GearCounter;

                // The first scan after this point runs with adjustment switched off.
                m_FirstRunAfterInSync = true;

                // A new sync clears any earlier lost-sync condition.
                m_ErrorCondition = false;

                int resetCount = m_ResetCounter / m_MarksPerRepeat;
                m_PrevRepeatNumberCountDiff = 0;

                // Restarts both one-second windows and the standstill reference.
                m_StopCheckStartTime = DateTime.Now;
                m_SlowCheckStartTime = DateTime.Now;
                m_lastWebPositionCheck = m_WebPosition;

                m_PositionEventCounter = 0;

                m_LastSyncPos = syncStart;
                m_LastSyncPosDelta = 0.0;

                m_LastSyncLastReset = lastResetPos;
                m_LastSyncLastResetDelta = 0.0;

                m_LastSyncRepeatNumber = reportRepeatNumber;
                m_LastSyncRepeatNumberDelta = 0;

                m_LastSyncRepeatCount = resetCount;
                m_LastSyncRepeatCountDelta = 0;

                m_LastSyncRunningDir = SyncRunningDirection.Unknown;

                // Empties the ring of adjustment offsets so the average starts fresh.
                for (int i = 0; i < NumAdjustmentOffsetForAverage; i++)
                {
                    m_LastAdjustmentOffset[i] = 0;
                }

                m_SumAdjustmentOffset = 0;
                m_LastAdjustmentOffsetIndex = 0;
                m_SumAdjustmentOffsetAvail = false;
            }

            // Write sync info to event log
            if (m_LogSynchronizationData)
            {
                double encoderResolutionCalc = m_EncoderResolution * 1000;

                string str = "---------------------------------------------------";
                WriteEventLog(str);
                str = "Encoder resolution    = " + encoderResolutionCalc.ToString("f9") + "mm";
                WriteEventLog(str);
                str = "Report Repeat length  = " + reportRepeatLength.ToString("f4") + "m";
                WriteEventLog(str);
                str = "Num marks per repeat  = " + marksPerRepeat.ToString();
                WriteEventLog(str);
                str = "Current web position  = " + m_PositionAtSyncStart.ToString("f4") + "m";
                WriteEventLog(str);
                str = "  Gear count          = " + m_GearCounter.ToString();
                WriteEventLog(str);
                str = "  Repeat count        = " + (m_ResetCounter / m_MarksPerRepeat).ToString();
                WriteEventLog(str);
                str = "  Report Repeat count = " + reportRepeatNumber.ToString();
                WriteEventLog(str);
                str = "Last Reset position   = " + m_LastSyncLastReset.ToString("f4") + "m";
                WriteEventLog(str);
                str = "  Gear count          = " + m_ReelPositionAtLastReset.ToString();
                WriteEventLog(str);
                str = "  Reset count         = " + m_ResetCounter.ToString();
                WriteEventLog(str);
                str = "syncStartToLastReset (d) = " + m_SyncStartToLastReset.ToString("f4") + "m";
                WriteEventLog(str);
                str = "fixPositionOffset    (e) = " + m_FixPositionOffset.ToString("f4") + "m";
                WriteEventLog(str);
                str = "fixPositionOffset  (rev) = " + m_FixPositionOffsetRev.ToString("f4") + "m";
                WriteEventLog(str);
                str = "---------------------------------------------------";
                WriteEventLog(str);
            }
        }

        /// <summary>
        /// A null trigger and output mark a correction point. A second one at the same position is
        /// dropped by the duplicate check in AddToOutputList.
        /// </summary>
        public void SetAdjustOnPositionEvent(double webPosition, int repeatNumber)
        {
            AddToOutputList(null, webPosition, 0, repeatNumber, null);
        }

        /// <summary>
        /// Determine if we are in sync mode. We are in sync mode after we recalibrated the postion.
        /// We go back to free running mode, when the encoder speed dropps below a threshold.
        /// We can then recalibrate the position at the next rollover.
        /// </summary>
        public void InSyncMode(bool inSyncMode, double syncPosition)
        {
            lock (m_lock)
            {
                // Any running calibration measurement restarts at the next reset.
                m_ResetStartCount = -1;

                m_InSyncMode = inSyncMode;
                // Status is only reported while adjustment is enabled.
                if (m_EnablePositionAdjust)
                {
                    if (inSyncMode)
                    {
                        m_webSync.SyncStatus = SynchronizationStatus.InSync;
                    }
                    else
                    {
                        m_webSync.SyncStatus = SynchronizationStatus.NotSynced;
                    }
                }

                // Entering sync moves the forward index to the first entry past the sync position,
                // so entries at or behind it do not fire on the next scan.
                if (m_InSyncMode)
                {
                    UpdateIndexAtSync(syncPosition);
                }
            }
        }

        /// <summary>
        /// Called from the scan inside EH_DiagnosticInformationChanged while the lock is held. It
        /// computes a correction into m_AdjustmentOffset, which the next diagnostic event applies,
        /// and sets the sync status.
        /// </summary>
        public void OnPositionEvent(int reportRepeatNumber, double webPosition, bool forward, long lastResetAdjustment, bool sameDirection)
        {
            // Don't correct when we just started, because we still don't know how far we are from
            // the report location.
            if (!m_EnablePositionAdjust || m_WebPosition == m_PositionAtSyncStart)
            {
                return;
            }

            // Running forward, the event is skipped until the web is beyond m_NextAdjustAfterPos.
            // Running backward, it is skipped until the web is below it.
            bool firstEvent = true;
            if (forward)
            {
                if (m_WebPosition > m_NextAdjustAfterPos)
                {
                    firstEvent = false;
                }
            }
            else
            {
                if (m_WebPosition < m_NextAdjustAfterPos)
                {
                    firstEvent = false;
                }
            }

            if (m_InSyncMode && !firstEvent)
            {
                long gearOffset;
                // The offset is the distance the web has run past the report position, in counts.
                // Subtracting it gives the gear count at the report position. For example, 0.01 m
                // past at resolution 0.0001 is 100 counts.
                if (m_EnableGearOffset)
                {
                    gearOffset = (long)((m_WebPosition - webPosition) / m_EncoderResolution);
                }
                else
                {
                    gearOffset = 0;
                }

                long currentPosition = m_GearCounter - gearOffset;
                // lastResetAdjustment shifts the last reset by one interval in counts when it lies
                // on the far side of the current count.
                long lastResetPosition = m_ReelPositionAtLastReset + lastResetAdjustment;

                double distSinceLastReset;
                double fixPositionOffset;
                double oldAdjustmentOffsetAvg = 0;

                // Forward example: a fixed offset of 0.4 and 0.45 m since the last reset give
                // +0.05, so the web position moves 0.05 forward on the next event.
                if (forward)
                {
                    distSinceLastReset = (currentPosition - lastResetPosition) * m_EncoderResolution;
                    fixPositionOffset = m_FixPositionOffset;
                    m_AdjustmentOffset = distSinceLastReset - fixPositionOffset;
                }
                else
                {
                    // Backward, the reverse offset is measured against the distance still to the
                    // last reset, so the sign is flipped.
                    distSinceLastReset = (lastResetPosition - currentPosition) * m_EncoderResolution;
                    fixPositionOffset = m_FixPositionOffsetRev;
                    m_AdjustmentOffset = fixPositionOffset - distSinceLastReset;
                }

                double rawAdjustmentOffset = m_AdjustmentOffset;

                // Whole intervals are stripped toward zero, so 1.3 with a 0.5 interval becomes 0.3
                // and is not folded further. Smaller values fold into ±half an interval, so 0.3
                // becomes -0.2.
                if (Math.Abs(m_AdjustmentOffset) >= m_RepeatLength)
                {
                    if (m_AdjustmentOffset < 0)
                    {
                        m_AdjustmentOffset += ((int)(-m_AdjustmentOffset / m_RepeatLength)) * m_RepeatLength;
                    }
                    else
                    {
                        m_AdjustmentOffset -= ((int)(m_AdjustmentOffset / m_RepeatLength)) * m_RepeatLength;
                    }
                }
                else
                {
                    // Recalculate the adjustment offset
                    if (m_AdjustmentOffset < -(m_RepeatLength / 2.0))
                    {
                        m_AdjustmentOffset += m_RepeatLength;
                    }

                    if (m_AdjustmentOffset > (m_RepeatLength / 2.0))
                    {
                        m_AdjustmentOffset -= m_RepeatLength;
                    }
                }

                // Differences of the report repeat number and of the reset-based repeat count
                // since the previous correction. Both references are updated whether or not the
                // direction matched.
                int reportRepeatCountDiff = Math.Abs(reportRepeatNumber - m_LastSyncRepeatNumber);
                m_LastSyncRepeatNumber = reportRepeatNumber;

                int resetCount = m_ResetCounter / m_MarksPerRepeat;
                int resetCountDiff = Math.Abs(resetCount - m_LastSyncRepeatCount);
                m_LastSyncRepeatCount = resetCount;

                // ignore direction change...
                if (sameDirection)
                {
                    if (m_SumAdjustmentOffsetAvail)
                    {
                        // This average is taken before the new offset enters the ring, so the log
                        // shows the average of the previous five.
                        oldAdjustmentOffsetAvg = m_SumAdjustmentOffset / NumAdjustmentOffsetForAverage;
                    }

                    // Running sum update: subtract the value in the slot being overwritten, then
                    // add the new one.
                    m_SumAdjustmentOffset -= m_LastAdjustmentOffset[m_LastAdjustmentOffsetIndex];
                    m_SumAdjustmentOffset += m_AdjustmentOffset;
                    m_LastAdjustmentOffset[m_LastAdjustmentOffsetIndex] = m_AdjustmentOffset;
                    m_LastAdjustmentOffsetIndex++;

                    if (m_LastAdjustmentOffsetIndex >= NumAdjustmentOffsetForAverage)
                    {
                        m_SumAdjustmentOffsetAvail = true;
                        m_LastAdjustmentOffsetIndex = 0;
                    }

                    bool lostSync = false;

                    // Checks run only after two corrections and after the post-reversal countdown.
                    if (m_PositionEventCounter >= 2 && m_PosEventCountDown <= 0)
                    {
                        // Example: the report advanced 3 repeats while resets advanced 1, giving
                        // 2, which is more than 1 and means lost sync.
                        int repeatCountDiff = reportRepeatCountDiff - resetCountDiff;

                        if (repeatCountDiff > 1)
                        {
                            m_PrevRepeatNumberCountDiff += repeatCountDiff;
                            lostSync = true;
                        }
                        else if (m_LEDInDebugMode)
                        {
                            // In debug mode, a difference of 1 is carried forward. Sync counts as
                            // lost unless a later difference brings the sum back to zero, for
                            // example +1 followed by -1.
                            if (m_PrevRepeatNumberCountDiff != 0)
                            {
                                if ((m_PrevRepeatNumberCountDiff + repeatCountDiff) != 0)
                                {
                                    lostSync = true;
                                }
                                m_PrevRepeatNumberCountDiff += repeatCountDiff;
                            }
                            else if (repeatCountDiff != 0)
                            {
                                m_PrevRepeatNumberCountDiff = repeatCountDiff;
                            }
                        }
                    }

                    // SyncLost also raises the sticky error flag, which keeps later forward
                    // corrections at SyncUnsure.
                    if (lostSync)
                    {
                        m_webSync.SyncStatus = SynchronizationStatus.SyncLost;
                        m_ErrorCondition = true;
                    }
                    else if (forward)
                    {
                        if (!m_ErrorCondition)
                        {
                            // A nonzero lastResetAdjustment means the last reset had to be shifted
                            // by an interval, so the result is reported as unsure.
                            if (lastResetAdjustment == 0)
                            {
                                m_webSync.SyncStatus = SynchronizationStatus.InSync;
                            }
                            else
                            {
                                m_webSync.SyncStatus = SynchronizationStatus.SyncUnsure;
                            }
                        }
                        else
                        {
                            m_webSync.SyncStatus = SynchronizationStatus.SyncUnsure;
                        }
                    }
                    else
                    {
                        m_webSync.SyncStatus = SynchronizationStatus.SyncUnsure;
                    }

                    // Each correction in the same direction uses up one step of the post-reversal
                    // countdown.
                    if (m_PosEventCountDown > 0)
                    {
                        m_PosEventCountDown--;
                    }
                }
                else
                {
                    // In a direction change window, the ring is cleared and the offset zeroed, so
                    // no correction is applied.
                    for (int i = 0; i < NumAdjustmentOffsetForAverage; i++)
                    {
                        m_LastAdjustmentOffset[i] = 0.0;
                    }
                    m_SumAdjustmentOffsetAvail = false;
                    m_SumAdjustmentOffset = 0;
                    m_LastAdjustmentOffsetIndex = 0;
                    m_AdjustmentOffset = 0;

                    m_webSync.SyncStatus = SynchronizationStatus.SyncUnsure;
                }

                // Write sync info to event log
                if (m_LogSynchronizationData)
                {
                    double lastResetPositionWeb;
                    if (forward)
                    {
                        // Reconstructs the web position of the last reset from the count distance,
                        // for the log only.
                        lastResetPositionWeb = m_WebPosition - ((m_GearCounter - lastResetPosition) * m_EncoderResolution);
                    }
                    else
                    {
                        lastResetPositionWeb = m_WebPosition - ((lastResetPosition - m_GearCounter) * m_EncoderResolution);
                    }

                    // Each delta is logged together with how much it changed since the previous
                    // correction.
                    double positionDelta = m_WebPosition - m_LastSyncPos;
                    m_LastSyncPos = m_WebPosition;
                    double posDeltaChange = positionDelta - m_LastSyncPosDelta;
                    m_LastSyncPosDelta = positionDelta;

                    double lastResetPosDelta = lastResetPositionWeb - m_LastSyncLastReset;
                    m_LastSyncLastReset = lastResetPositionWeb;
                    double lastResetPosDeltaChange = lastResetPosDelta - m_LastSyncLastResetDelta;
                    m_LastSyncLastResetDelta = lastResetPosDelta;

                    int repeatNumberChange = reportRepeatCountDiff - m_LastSyncRepeatNumberDelta;
                    m_LastSyncRepeatNumberDelta = reportRepeatCountDiff;

                    int repeatCountChange = resetCountDiff - m_LastSyncRepeatCountDelta;
                    m_LastSyncRepeatCountDelta = resetCountDiff;

                    string str = "";

                    str = "Position # " + m_PositionEventCounter.ToString();
                    if (forward)
                    {
                        str += " [forward]";
                    }
                    else
                    {
                        str += " [reverse]";
                    }
                    WriteEventLog(str);

                    str = "Rewinder speed           = " + m_RewinderSpeed.ToString("f2") + " m/min";
                    WriteEventLog(str);

                    str = "Report web position      = " + webPosition.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "Current web position     = " + m_WebPosition.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "  Gear count 1           = " + m_GearCounter.ToString();
                    WriteEventLog(str);

                    str = "  Gear count 1 - offset1 = " + currentPosition.ToString();
                    WriteEventLog(str);

                    str = "  Repeat count           = " + resetCount.ToString();
                    WriteEventLog(str);

                    str = "  Report Repeat count    = " + reportRepeatNumber.ToString();
                    WriteEventLog(str);

                    str = "AMI Last reset position  = " + lastResetPositionWeb.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "  Gear count 2           = " + m_ReelPositionAtLastReset.ToString();
                    WriteEventLog(str);

                    str = "  Gear count 2 + offset2 = " + lastResetPosition.ToString();
                    WriteEventLog(str);

                    str = "  Reset count            = " + m_ResetCounter.ToString();
                    WriteEventLog(str);

                    str = "Delta web position       = " + positionDelta.ToString("f4") + "m";
                    str += "  -> change = " + posDeltaChange.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "Delta last reset pos     = " + lastResetPosDelta.ToString("f4") + "m";
                    str += "  -> change = " + lastResetPosDeltaChange.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "Delta repeat number      = " + reportRepeatCountDiff.ToString();
                    str += "     -> change = " + repeatNumberChange.ToString();
                    WriteEventLog(str);

                    str = "Delta reset count        = " + resetCountDiff.ToString();
                    str += "     -> change = " + repeatCountChange.ToString();
                    WriteEventLog(str);

                    WriteEventLog(" ");

                    str = "fixpositionOffset (e)    = " + fixPositionOffset.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "positioningOffset (f)    = " + distSinceLastReset.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "adjustmentOffset         = " + m_AdjustmentOffset.ToString("f4") + "m";
                    if (rawAdjustmentOffset != m_AdjustmentOffset)
                    {
                        str += " (raw = " + rawAdjustmentOffset.ToString("f4") + "m)";
                    }
                    if (m_SumAdjustmentOffsetAvail)
                    {
                        str += " (avg = " + oldAdjustmentOffsetAvg.ToString("f4") + "m)";
                    }
                    WriteEventLog(str);

                    double newWebPosition = m_WebPosition + m_AdjustmentOffset;
                    str = "New web position         = " + newWebPosition.ToString("f4") + "m";
                    WriteEventLog(str);

                    str = "---------------------------------------------------";
                    WriteEventLog(str);
                }
                else
                {
                    // Without detailed logging, a one-line summary is still appended to the log
                    // file.
                    string str = "at " + webPosition.ToString("f4") + "m";
                    str += "\tadjustmentOffset      = " + m_AdjustmentOffset.ToString("f4") + "m";
                    WriteEventLog(str);
                }

                // Counts processed corrections; the lost-sync check needs at least two.
                m_PositionEventCounter++;
            }
        }

        /// <summary>
        /// This empties the lists under the lock. The stored slow outputs stay, but their
        /// triggers are cleared, so they are no longer driven.
        /// </summary>
        public void RemoveAllOutputs()
        {
            lock (m_lock)
            {
                m_outputs.Clear();
                m_SlowSignalList.Clear();

                m_SlowOutputReset.OutputTriggerFunction = null;
                m_SlowOutputSet.OutputTriggerFunction = null;
            }
        }

        public void SetBackwardRunningHysteresis(double backwardRunningHysteresis)
        {
            lock (m_lock)
            {
                m_backwardRunningHysteresis = backwardRunningHysteresis;
            }
        }

        /// <summary>
        /// Runs for each diagnostic update under the lock. It updates the copied state, applies the
        /// pending correction, handles backward steps, fires or adjusts scheduled entries, and
        /// drives the calibration.
        /// </summary>
        private void EH_DiagnosticInformationChanged(object sender, SyncronisationDiagnostics e)
        {
            lock (m_lock)
            {
                // Nothing to do here if the position didn't change!
                if (m_GearCounter == e.GearDetected)
                {
                    // With no gear movement, only the slow signal is checked.
                    CheckSlowSignal(e.WebPosition, 1.0);
                    return;
                }

                bool wasResetEvent = false;
                // A change of the reset counter is a reset event only if the gear has moved more
                // than half an interval since the last change. With 8000 counts per interval, the
                // threshold is 4000.
                if (e.ResetDetected != m_ResetCounter)
                {
                    if (Math.Abs(e.GearDetected - m_LastGearCheck) > (m_RepeatLengthInGear / 2))
                    {
                        wasResetEvent = true;
                    }

                    m_LastGearCheck = e.GearDetected;
                }

                if (!wasResetEvent)
                {
                    // Once per second without a reset, movement below 0.1 counts as standstill,
                    // and the slow signal is rechecked.
                    DateTime timeNow = DateTime.Now;
                    TimeSpan span = timeNow.Subtract(m_StopCheckStartTime);
                    if (span.TotalSeconds >= 1.0)
                    {
                        if (Math.Abs(e.WebPosition - m_lastWebPositionCheck) < 0.100)
                        {
                            CheckSlowSignal(e.WebPosition, 1.0);
                        }
                        m_lastWebPositionCheck = e.WebPosition;
                        m_StopCheckStartTime = DateTime.Now;
                    }
                }

                // These copies are what OnPositionEvent and the scan read during this event.
                m_ReelPositionAtLastReset = e.ReelPositionAtLastReset;
                m_ResetCounter = e.ResetDetected;
                m_GearCounter = e.GearDetected;
                m_WebPosition = e.WebPosition;

                // The pending correction is added to the sync object's position. m_WebPosition
                // keeps the unadjusted value for the rest of this event.
                if (m_AdjustmentOffset != 0.0)
                {
                    // Adjust web position
                    m_webSync.WebPosition += m_AdjustmentOffset;
                    m_webSync.AdjustmentOffset = m_AdjustmentOffset;
                    m_AdjustmentOffset = 0.0;
                }

				// On direction change, set counter for position backwards. Backward counter is the same 
				// as the forward counter, so no need to set it.

				if (m_WebPosition < m_lastForwardWebPosition - m_backwardRunningHysteresis)
				{
					// The web has dropped more than the hysteresis below its forward maximum, so
					// the forward index is moved back and the maximum restarts here.
					RecalculateOutputs();
					m_lastForwardWebPosition = m_WebPosition;
				}
				else if (m_WebPosition > m_lastForwardWebPosition)
				{
					m_lastForwardWebPosition = m_WebPosition;
				}

                // Scheduled entries are processed only in sync mode.
                if (m_outputs.Count > 0 && m_InSyncMode)
                {
                    bool enableAdjustAfterDirectionChange = false;
                    long reelPosDiff = 0;
                    bool enablePositionAdjust = m_EnablePositionAdjust;

                    // On the first scan after sync starts, adjustment is switched off so that
                    // OnPositionEvent returns at once. The saved value is restored after the scan.
                    if (m_FirstRunAfterInSync)
                    {
                        m_EnablePositionAdjust = false;
                    }

                    //we only assume a forward running web if the current position is greater than the last known 
                    //position where forward web speed was detected
                    if (m_GearCounter >= m_LastGearPosition)
                    {
                        // Forward scan, taken when the gear count did not fall since the previous
                        // event.
                        int outputIndex = m_lastWebPositionIndex;

                        if (wasResetEvent)
                        {
                            if (m_LastSyncRunningDir == SyncRunningDirection.Backward)
                            {
                                // A reset after backward running starts a countdown of marks/2+1
                                // resets, at least 2. For example, 1 mark gives 2 and 4 marks give
                                // 3. It also pushes the next correction a whole interval ahead.
                                m_ResetCountDown = (m_MarksPerRepeat / 2) + 1;
                                if (m_ResetCountDown < 2)
                                {
                                    m_ResetCountDown = 2;
                                }
                                m_NextAdjustAfterPos = m_WebPosition + m_RepeatLength;
                                m_PosEventCountDown = 2;
                            }
                            else if (m_LastSyncRunningDir == SyncRunningDirection.Forward)
                            {
                                if (m_ResetCountDown > 0)
                                {
                                    m_ResetCountDown--;
                                }
                            }
                            CheckSlowSignal(m_WebPosition, 1.0);
                            m_LastSyncRunningDir = SyncRunningDirection.Forward;
                        }

                        // Corrections are treated as same-direction only once the countdown has
                        // run out.
                        if (m_ResetCountDown <= 0)
                        {
                            enableAdjustAfterDirectionChange = true;
                        }

                        // If the last reset lies ahead of the gear count, OnPositionEvent must
                        // step it back one interval.
                        if (m_ReelPositionAtLastReset > m_GearCounter)
                        {
                            reelPosDiff = -m_RepeatLengthInGear; //last reset is approaching
                        }

                        if (outputIndex < 0)
                        {
                            outputIndex = 0;
                        }

                        // Walks positions the web has reached or passed, firing unexpired actions
                        // and handling correction points, and stops at the first position still
                        // ahead.
                        for (; outputIndex < m_outputs.Count; outputIndex++)
                        {
                            //the web position where the next output should occur has been passed
                            if (m_outputs.Keys[outputIndex] <= m_WebPosition)
                            {
                                // Check all outputs at this position
                                foreach (ExtendedOutput extOutput in m_outputs.Values[outputIndex])
                                {
                                    // An entry fires if it has no expiry, or if the web is no
                                    // further past its position than its expiry.
                                    if (extOutput.OutputTriggerFunction != null)
                                    {
                                        // set output
                                        if (extOutput.ExpiresAfter <= 0 || (m_outputs.Keys[outputIndex] + extOutput.ExpiresAfter) >= m_WebPosition)
                                        {
                                            extOutput.OutputTriggerFunction(extOutput.Output);

                                            if (m_ioSimulationFunction != null)
                                            {
                                                m_ioSimulationFunction(extOutput.Output);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // adjust position
                                        OnPositionEvent(extOutput.RepeatNumber, extOutput.ReportWebPosition, true, reelPosDiff, enableAdjustAfterDirectionChange);

                                        // The next correction waits for the shorter of the min
                                        // interval and the interval after this report position.
                                        if (m_MinPositionInterval < m_RepeatLength)
                                        {
                                            m_NextAdjustAfterPos = extOutput.ReportWebPosition + m_MinPositionInterval;
                                        }
                                        else
                                        {
                                            m_NextAdjustAfterPos = extOutput.ReportWebPosition + m_RepeatLength;
                                        }
                                    }
                                }

                                if (outputIndex > (m_outputs.Count - 1))
                                {
                                    outputIndex = m_outputs.Count - 1;
                                }
                            }
                            else
                            {
                                break;
                            }
                        }

                        // The scan resumes here next time, so fired positions are not repeated
                        // while running forward.
                        m_lastWebPositionIndex = outputIndex;
                    }
                    else
                    {
                        //Web is being rewound
                        if (wasResetEvent)
                        {
                            // reset on reset detection
                            if (m_SlowOutputReset.OutputTriggerFunction != null && m_SlowOutputReset.Output.isSet())
                            {
                                // A reset seen while running backward clears the slow output if it
                                // is set.
                                m_SlowOutputReset.OutputTriggerFunction(m_SlowOutputReset.Output);
                            }

                            if (m_LastSyncRunningDir == SyncRunningDirection.Forward)
                            {
                                // A reset after forward running starts the same countdown and sets
                                // the backward scan to resume from the forward index.
                                m_ResetCountDown = (m_MarksPerRepeat / 2) + 1;
                                if (m_ResetCountDown < 2)
                                {
                                    m_ResetCountDown = 2;
                                }
                                m_NextAdjustAfterPos = m_WebPosition - m_RepeatLength;
                                m_lastRevWebPositionIndex = m_lastWebPositionIndex;
                                m_PosEventCountDown = 2;
                            }
                            else if (m_LastSyncRunningDir == SyncRunningDirection.Backward)
                            {
                                if (m_ResetCountDown > 0)
                                {
                                    m_ResetCountDown--;
                                }
                            }

                            m_LastSyncRunningDir = SyncRunningDirection.Backward;
                        }

                        if (m_ResetCountDown <= 0)
                        {
                            enableAdjustAfterDirectionChange = true;
                        }

                        // If the last reset lies behind the gear count, running backward makes it
                        // the next one ahead, so it is shifted by one interval.
                        if (m_ReelPositionAtLastReset < m_GearCounter)
                        {
                            reelPosDiff = m_RepeatLengthInGear; //last reset is approaching
                        }

                        // The backward index is clamped into range before walking down.
                        int outputIndex = m_lastRevWebPositionIndex;

                        if (outputIndex > (m_outputs.Count - 1))
                        {
                            outputIndex = m_outputs.Count - 1;
                        }

                        for (; outputIndex >= 0; outputIndex--)
                        {
                            //the web position where the next output should occur has been passed
                            if (m_outputs.Keys[outputIndex] >= m_WebPosition)
                            {
                                // Check all outputs at this position
                                foreach (ExtendedOutput extOutput in m_outputs.Values[outputIndex])
                                {
                                    // Running backward, only correction points are handled; set
                                    // and reset actions do not fire.
                                    if (extOutput.OutputTriggerFunction == null)
                                    {
                                        // adjust position
                                        OnPositionEvent(extOutput.RepeatNumber, extOutput.ReportWebPosition, false, reelPosDiff, enableAdjustAfterDirectionChange);

                                        if (m_MinPositionInterval < m_RepeatLength)
                                        {
                                            m_NextAdjustAfterPos = extOutput.ReportWebPosition - m_MinPositionInterval;
                                        }
                                        else
                                        {
                                            m_NextAdjustAfterPos = extOutput.ReportWebPosition - m_RepeatLength;
                                        }
                                    }
                                }
                            }

                            else
                            {
                                break;
                            }
                        }

                        // If every position was passed, the index ends at -1 and is clamped to 0.
                        if (outputIndex < 0)
                        {
                            outputIndex = 0;
                        }

                        m_lastRevWebPositionIndex = outputIndex;
                    }

                    // Restores the adjustment switch that was held off for the first scan.
                    if (m_FirstRunAfterInSync)
                    {
                        m_EnablePositionAdjust = enablePositionAdjust;
                        m_FirstRunAfterInSync = false;
                    }
                }

                // Reference for the direction test on the next event.
                m_LastGearPosition = m_GearCounter;

                if (m_EnablePositionAdjust && m_InSyncMode)
                {
                    if (wasResetEvent == false)
                    {
                        // no need for calibrating encoder
                    }
                    else
                    {
                        // Calibration counts reset events while adjustment and sync are on. The
                        // first one records the start count.
                        if (m_ResetStartCount < 0)
                        {
                            m_ResetStartCount = m_ResetCounter;
                        }
                        else
                        {
                            int countResCounter = m_ResetCounter - m_ResetStartCount;
                            if (countResCounter > 0)
                            {
                                // Initiate the start count
                                if (countResCounter == 2)
                                {
                                    // Measurement starts at the second reset after the start
                                    // count, which uses a full interval since a known reset.
                                    m_GearCountAtStartMeasure = e.ReelPositionAtLastReset;
                                    m_StartTime = DateTime.Now;
                                }
                                else if (countResCounter >= (NumRepeatsForCalibration + 2))
                                {
                                    if (m_EnableCalibration)
                                    {
                                        // Calibrate the encoder resolution
                                        double newEncResolution = (m_RepeatLength * NumRepeatsForCalibration) /
                                                                    (e.ReelPositionAtLastReset - m_GearCountAtStartMeasure);

                                        // Example: a 0.5 m interval over 10 resets is 5 m. 80000
                                        // counts give 0.0000625. This is accepted if it is within
                                        // 2% of the current value; 0.000063 differs by about 0.8%.
                                        if ((newEncResolution != m_EncoderResolution)
                                            && Math.Abs(newEncResolution - m_EncoderResolution) / m_EncoderResolution < 0.02)
                                        {
                                            m_EncoderResolution = newEncResolution;
                                            m_webSync.EncoderResolution = m_EncoderResolution;

                                            if (m_LogSynchronizationData)
                                            {
                                                double encoderResolutionCalc = m_EncoderResolution * 1000;

                                                string str = "New enc resolution = " + encoderResolutionCalc.ToString("f9") + "mm";
                                                WriteEventLog(str);
                                            }
                                        }
                                    }

                                    // Speed is 10 intervals over the elapsed minutes. For example,
                                    // 5 m in 30 s gives 10 m/min.
                                    TimeSpan diff = DateTime.Now.Subtract(m_StartTime);

                                    m_RewinderSpeed = (m_RepeatLength * NumRepeatsForCalibration)
                                                    / ((double)diff.TotalMilliseconds / 60000.0);

                                    // Counting restarts at the next reset event.
                                    m_ResetStartCount = -1;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets or resets the slow output according to the switching list, only in sync mode and at
        /// most once per minTimeSpan seconds.
        /// </summary>
        private void CheckSlowSignal(double webPosition, double minTimeSpan)
        {
            // Wait a while before setting using pneumatic actuator
            if (!m_InSyncMode)
            {
                return;
            }

            DateTime timeNow = DateTime.Now;
            TimeSpan span = timeNow.Subtract(m_SlowCheckStartTime);
            if (span.TotalSeconds >= minTimeSpan)
            {
                m_SlowCheckStartTime = DateTime.Now;

                //Check if we need to change the condition of the slow signal
                if (SlowSignalInRange(webPosition))
                {
                    // Acts only on a state change: the output is set if it is not set yet, and
                    // reset only if it is set.
                    if (m_SlowOutputSet.OutputTriggerFunction != null && !m_SlowOutputSet.Output.isSet())
                    {
                        m_SlowOutputSet.OutputTriggerFunction(m_SlowOutputSet.Output);
                    }
                }
                else
                {
                    if (m_SlowOutputReset.OutputTriggerFunction != null && m_SlowOutputReset.Output.isSet())
                    {
                        m_SlowOutputReset.OutputTriggerFunction(m_SlowOutputReset.Output);
                    }
                }
            }
        }

        /// <summary>
        /// Called under the lock when the web runs backward. It moves the forward index back so
        /// that entries the web falls behind can fire again once it moves forward past them.
        /// </summary>
        private void RecalculateOutputs()
        {
            if (m_outputs.Values.Count < 1 || m_outputs.Keys.Count < 1)
            {
                m_lastWebPositionIndex = 0;
                return;
            }

            // Example: keys 1.0, 2.0 and 3.0 with no expiry, web at 2.5, and the index at 3
            // clamped to 2. Key 3.0 is not behind, key 2.0 is, so the index becomes 2 and key 3.0
            // fires next.
            int outputIndex = m_lastWebPositionIndex;

            if (outputIndex > (m_outputs.Count - 1))
            {
                outputIndex = m_outputs.Count - 1;
            }

            // Find the latest output position whose outputs all lie behind the current web position.
            //(so that we don't skip an out put when the web is running backward)         
            for (; outputIndex >= 0; outputIndex--)
            {
                if (outputIndex < m_outputs.Keys.Count)
                {
                    bool update = true;
                    foreach (ExtendedOutput extOutput in m_outputs.Values[outputIndex])
                    {
                        // An entry counts as behind only when its position plus its expiry is
                        // below the web.
                        if ((m_outputs.Keys[outputIndex] + extOutput.ExpiresAfter) >= m_WebPosition)
                        {
                            update = false;
                            break;
                        }
                    }
                    if (update)
                    {
                        break;
                    }
                }
            }
            // The forward scan goes on after the outputs found behind the web, so none of them
            // fires again.
            m_lastWebPositionIndex = outputIndex + 1;
        }

        /// <summary>
        /// Moves the forward index to the first key more than 0.0001 past the sync position. If no
        /// key is past it, the index stays unchanged.
        /// </summary>
        private void UpdateIndexAtSync(double syncPosition)
        {
            bool found = false;
            int outputIndex = m_lastWebPositionIndex;

            if (outputIndex > (m_outputs.Count - 1))
            {
                outputIndex = m_outputs.Count - 1;
            }

            if (outputIndex < 0)
            {
                outputIndex = 0;
            }

            for (; outputIndex < m_outputs.Count; outputIndex++)
            {
                // The float literal widens to double, so the margin is about 0.0001 rather than
                // exactly that.
                if ((m_outputs.Keys[outputIndex] - syncPosition) > 0.0001f)
                {
                    found = true;
                    break;
                }

                if (outputIndex > (m_outputs.Count - 1))
                {
                    outputIndex = m_outputs.Count - 1;
                }
            }

            if (found)
            {
                m_lastWebPositionIndex = outputIndex;
            }
        }

        /// <summary>
        /// The last entry at or behind the web decides the result. The walk stops at the first
        /// entry ahead, and no such entry means not in range.
        /// </summary>
        private bool SlowSignalInRange(double webPosition)
        {
            bool isInRange = false;

            foreach (RewinderSlowSignal slowSignal in m_SlowSignalList)
            {
                if (slowSignal.Position <= webPosition)
                {
                    if (slowSignal.SetOutput)
                    {
                        isInRange = true;
                    }
                    else
                    {
                        isInRange = false;
                    }
                }
                else break;
            }

            return isInRange;
        }

        /// <summary>
        /// Adds an entry under the lock. Negative positions are clamped to 0, and the clamped value
        /// is also stored as the report position.
        /// </summary>
        private void AddToOutputList(TriggerFunction outputTriggerFunction, double webPosition, double expiresAfter, int repeatNumber, IOutput output)
        {
            lock (m_lock)
            {
                if (webPosition < 0)
                {
                    webPosition = 0;
                }

                IList<ExtendedOutput> outputList = null;
                // Entries at the same position share one list under one key of the sorted list.
                m_outputs.TryGetValue(webPosition, out outputList);

                if (outputList == null)
                {
                    outputList = new List<ExtendedOutput>();
                    m_outputs[webPosition] = outputList;
                }
                else
                {
                    // An entry with the same output, expiry and trigger delegate at this position
                    // is not added again; the repeat number plays no part in this check.
                    foreach (ExtendedOutput extOutput in outputList)
                    {
                        if (extOutput.Output == output && extOutput.ExpiresAfter == expiresAfter && extOutput.OutputTriggerFunction == outputTriggerFunction)
                        {
                            return;
                        }
                    }
                }

                ExtendedOutput extendedOutput = new ExtendedOutput();
                extendedOutput.Output = output;
                extendedOutput.ExpiresAfter = expiresAfter;
                extendedOutput.OutputTriggerFunction = outputTriggerFunction;
                extendedOutput.RepeatNumber = repeatNumber;
                extendedOutput.ReportWebPosition = webPosition;
                outputList.Add(extendedOutput);
            }
        }

        /// <summary>
        /// Prefixes each line with the date and time and opens the file in append mode for every
        /// line, so each message is on disk when this returns.
        /// </summary>
        private void WriteEventLog(string message)
        {
            String message2 = "";

            DateTime time = DateTime.Now;
            message2 = time.ToShortDateString() + " " + DateTime.Now.ToShortTimeString() + " - ";
            message2 += message;

            using (StreamWriter writer = new StreamWriter(m_LogFileName, true))
            {
                writer.WriteLine(message2);
            }
        }
    }
}
