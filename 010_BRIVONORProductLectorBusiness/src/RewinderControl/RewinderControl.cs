/*
 * Turns a loaded inspection report into rewinder output signals that switch machine outputs at web
 * positions, and also drives those outputs directly from operator buttons. The constructor
 * prepares a daily log file and deletes older logs with the same day number. It then reads the
 * rewinder settings into per-event-type lists of output actions and obtains the position
 * scheduler. Assigning DataSource, or a later event-set change, rebuilds the schedule in
 * OnDataSourceEventSetChanged. That rebuild maps each report event through UpdateSignalList,
 * records Position events for position adjust, drops redundant Slow and Stop entries, and hands
 * the rest to ScheduleEvent. OnSync reads the same event list and the slow-signal record that
 * ScheduleEvent fills, so DataSource must be set before a sync is requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BRIVONOR.Lib.MachineIO;
using BRIVONOR.Lib.Report;

namespace BRIVONOR.Product.Lector.Business.RewinderControl
{
    /// <summary>
    /// RewinderControl implements the handling of rewinder signals.
    /// </summary>
    public class RewinderControl
    {
        #region Private Member Variables

        /// <summary>
        /// Scheduler that switches outputs when the web reaches a given position. It is obtained
        /// once in the constructor, and every scheduled set, reset, slow record and position-adjust
        /// point goes through it.
        /// </summary>
        private IWebPositionBasedOutput   m_outputScheduler;
        private IMachineIO                m_machineIo;
        private ReportDataSource          m_dataSource;
        /// <summary>
        /// Full path of today's event log. WriteEventLog appends to it, and it is also handed to
        /// the scheduler as its log target.
        /// </summary>
        private string                    mLogFileName;

        /// <summary>
        /// Output actions fired by report events, one list per event type, filled by
        /// SetRewinderEvent during construction. Each entry is one set or reset action with its own
        /// lead distance, and the same action object can also sit in m_onSlow.
        /// </summary>
        private List<RewinderOutput>      m_onDefectiveRangeBegin;
        private List<RewinderOutput>      m_onDefectiveRangeEnd;
        private List<RewinderOutput>      m_onDefect;
        private List<RewinderOutput>      m_onLaneActivated;
        private List<RewinderOutput>      m_onLaneDeactivated;
        private List<RewinderOutput>      m_onDefectDetectionStart;
        private List<RewinderOutput>      m_onDefectDetectionStop;
        private List<RewinderOutput>      m_onDefectDetectionPaused;
        private List<RewinderOutput>      m_onDefectDetectionContinued;
        private List<RewinderOutput>      m_onControlPaused;
        private List<RewinderOutput>      m_onControlContinued;
        private List<RewinderOutput>      m_onManualMarker;
        /// <summary>
        /// Actions for the Start, Stop and Jog buttons. These are fired immediately by OnStart,
        /// OnStop and OnJog rather than being scheduled by position.
        /// </summary>
        private List<RewinderOutput>      m_onStart;
        private List<RewinderOutput>      m_onStop;
        private List<RewinderOutput>      m_onJog;
        /// <summary>
        /// Every set and reset action of a level (non-pulse) signal whose name is "Slow" in any
        /// letter case, whatever event triggers it. Used to force the slow output on or off
        /// directly.
        /// </summary>
        private List<RewinderOutput>      m_onSlow;
        /// <summary>
        /// Slow set and reset points in the order they were scheduled, using unshifted event
        /// positions. It is cleared and refilled on each rebuild; OnSync replays it up to the sync
        /// start to decide whether slow must be on.
        /// </summary>
        private List<RewinderSlowSignal>  m_RewinderSlowSignalList;
        /// <summary>
        /// First Position event of the last rebuild. While it is null, position adjust is switched
        /// off in both the rebuild and OnSync.
        /// </summary>
        private ReportEvent               m_FirstPositionEvent;
        /// <summary>
        /// Distance of the event chosen by the last OnSync. It stays 0 when no candidate event was
        /// found.
        /// </summary>
        private double                    m_SyncStart;
        /// <summary>
        /// Smallest gap between consecutive Position events, starting from the report's total
        /// length. It is passed to the scheduler when a sync on position starts.
        /// </summary>
        private double                    m_MinPositionInterval;
        private double                    m_PreviousPosition;
        private bool                      m_ioSimulation;
        private bool                      m_EnablePositionAdjust;
        private bool                      m_LogSynchronizationData;
        private bool                      m_LEDInDebugMode;

        #endregion

        #region Internal types

        /// <summary>
        /// One configured output action. The lead distance is subtracted from the event position
        /// when scheduling, and SetOutput chooses between set and reset.
        /// </summary>
        private class RewinderOutput
        {
            public IOutput   Output;
            public double    LeadDistance;
            public bool      SetOutput;
        }

        /// <summary>
        /// One concrete scheduled action for a single report event. A null OutputSignal marks a
        /// Position event that is kept only as a position-adjust point.
        /// </summary>
        private struct RewinderSignalOutput
        {
			internal RewinderOutput OutputSignal;
			internal double         Position;
			internal int            RepeatNumber;
        }

        /// <summary>
        /// Slow output state change at an unshifted event position, as recorded by ScheduleEvent.
        /// </summary>
        private struct RewinderSlowSignal
        {
			internal double Position;
			internal bool   SetOutput;
        }

        #endregion

        #region Constructor

		/// <summary>
		/// RewinderControl constructor.
		/// </summary>
		/// <param name="machineIo">The machine I/O interface.</param>
		/// <param name="ioSimulation">True when the I/O is simulated.</param>
        public RewinderControl(IMachineIO machineIo, bool ioSimulation)
		{
			// All action lists are created before the settings loop, because SetRewinderEvent adds
			// to them by event type.
			m_machineIo = machineIo;
			m_onDefectiveRangeBegin = new List<RewinderOutput>();
			m_onDefectiveRangeEnd = new List<RewinderOutput>();
			m_onDefect = new List<RewinderOutput>();
			m_onLaneActivated = new List<RewinderOutput>();
			m_onLaneDeactivated = new List<RewinderOutput>();
			m_onDefectDetectionStart = new List<RewinderOutput>();
			m_onDefectDetectionStop = new List<RewinderOutput>();
			m_onDefectDetectionPaused = new List<RewinderOutput>();
			m_onDefectDetectionContinued = new List<RewinderOutput>();
			m_onControlPaused = new List<RewinderOutput>();
			m_onControlContinued = new List<RewinderOutput>();
			m_onManualMarker = new List<RewinderOutput>();
			m_onStart = new List<RewinderOutput>();
			m_onStop = new List<RewinderOutput>();
			m_onJog = new List<RewinderOutput>();
			m_onSlow = new List<RewinderOutput>();
			m_RewinderSlowSignalList = new List<RewinderSlowSignal>();
            m_ioSimulation = ioSimulation;

            string errorMsg;

			// Log files for Rewinder events will be stored on the Log files path
            DirectoryInfo dir = new DirectoryInfo(LectorSettings.Instance.LogFilePath);
            // If the configured log folder is missing, creation is attempted. If that throws, the
            // user is shown an error and the log path is switched to a "Log Files" folder under
            // the config path. Creating that fallback folder is not guarded, so a failure there
            // propagates out of the constructor.
            if (!dir.Exists)
            {
                bool autoConfigLogFilePath = false;

                try
                {
                    // Let's try to create it if it does not exists.
                    dir.Create(); // May fail when the disk is read-only
                }
                catch
                {
                    errorMsg = Lib.Gui.Localization.Language.Instance["Cannot create directory"] + " '" +
                        LectorSettings.Instance.LogFilePath + "'";
                    Lib.Gui.MessageBox.Show(errorMsg, Lib.Gui.Localization.Language.Instance["Error"],
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);

                    LectorSettings.Instance.Save();
                    autoConfigLogFilePath = true;
                }
				
                if (autoConfigLogFilePath)
                {
                    LectorSettings.Instance.LogFilePath = LectorSettings.GetConfigPath() +
                        @"\Log Files";

                    // dir is replaced so that the cleanup scan below looks in the fallback folder,
                    // not the missing one.
                    dir = new DirectoryInfo(LectorSettings.Instance.LogFilePath);
					
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                }
            }
			
            // For the file name, instead of "day.txt", use "Rewinder_event_year-month-day.txt".
            string day = DateTime.Now.Day.ToString("D2") + ".txt";
            // Builds "Rewinder_event_YYYY-MM-DD.txt" with four-digit year and two-digit month and
            // day. On day 7 the file ends in "07.txt", and that six-character suffix drives the
            // cleanup below.
            mLogFileName = LectorSettings.Instance.LogFilePath + @"\Rewinder_event_";
            mLogFileName = mLogFileName + DateTime.Now.Year.ToString("D4") + "-";
            mLogFileName = mLogFileName + DateTime.Now.Month.ToString("D2") + "-";
            mLogFileName = mLogFileName + day;

            // Lets search all user log files
            FileInfo[] listOfLogFile = dir.GetFiles("*.txt", 
                                                    SearchOption.TopDirectoryOnly);
            // Every .txt file in the folder whose name ends in the same day suffix is deleted,
            // except today's file. At most one log per day of month survives, and the rule applies
            // to any .txt file there, not only the rewinder logs. Logs of other days stay until
            // their day number comes round again.
            foreach (FileInfo file in listOfLogFile)
            {
                string fileName = file.FullName;

                // Names of six characters or fewer would make Substring throw, so they are
                // skipped.
                if (fileName.Length > 6)
                {
                    string dayPart = fileName.Substring(fileName.Length - 6);

                    if (dayPart == day)
                    {
                        if (!mLogFileName.EndsWith(@"\" + file.Name))
                        { // Delete file of the previous month
                            file.Delete();
                        }
                    }
                }
            }

            // Check rewinder settings and create events.
            RewinderSettings rewinderSettings = LectorSettings.Instance.RewinderSettings;

            // Settings number outputs from 1, while the machine I/O is indexed from 0. Setting 1
            // therefore becomes output 0.
            foreach (RewinderSignal signal in rewinderSettings.Signals)
            {
                uint outputNumber = (uint)(signal.Output - 1);

                // Without a Pulse list the signal is a level signal with separate set and reset
                // triggers. Only such level signals are tracked in m_onSlow. A pulse signal only
                // gets set actions, with the pulse width configured on the output.
                if (signal.Pulse == null)
                {
                    foreach (RewindingEvent rewindingEventSet in signal.Set)
                    {
                        // A fresh action object is created per trigger, so one output can carry
                        // different lead distances for different events. ConfigureOutput resets
                        // the output each time it is reconfigured.
                        RewinderOutput rewinderOutputSet = new RewinderOutput();
                        ConfigureOutput(signal, outputNumber, rewinderOutputSet);
                        rewinderOutputSet.SetOutput = true;
                        SetRewinderEvent(rewinderOutputSet, rewindingEventSet);
                        if (signal.Name.Equals("Slow", StringComparison.OrdinalIgnoreCase))
                        {
                            m_onSlow.Add(rewinderOutputSet);
                        }
                    }
                    foreach (RewindingEvent rewindingEventReset in signal.Reset)
                    {
                        RewinderOutput rewinderOutputReset = new RewinderOutput();
                        ConfigureOutput(signal, outputNumber, rewinderOutputReset);
                        rewinderOutputReset.SetOutput = false;
                        SetRewinderEvent(rewinderOutputReset, rewindingEventReset);
                        if (signal.Name.Equals("Slow", StringComparison.OrdinalIgnoreCase))
                        {
                            m_onSlow.Add(rewinderOutputReset);
                        }
                    }
                }
                else
                {
                    foreach (RewindingEvent rewindingEventPulse in signal.Pulse)
                    {
                        RewinderOutput rewinderOutputPulse = new RewinderOutput();
                        ConfigureOutput(signal, outputNumber, rewinderOutputPulse);
                        rewinderOutputPulse.SetOutput = true;
                        SetRewinderEvent(rewinderOutputPulse, rewindingEventPulse);
                    }
                }
            }

            // Configure and start scheduler.
            if (!m_ioSimulation)
            {
                m_outputScheduler = WebPositionBasedOutput.GetInstance(LectorSettings.Instance.WebSync, null);
            }
            else
            {
                m_outputScheduler = WebPositionBasedOutput.GetInstance(LectorSettings.Instance.WebSync, 
                    delegate(IOutput output) {
                        IWebSyncSimulation webSimul = LectorSettings.Instance.WebSync as IWebSyncSimulation;
                        if (webSimul != null)
                        {
                            switch (output.Name) { 
                                case "Start":
                                    webSimul.SimulationStart();
                                    break;
                                case "Stop":
                                    webSimul.SimulationStop();
                                    break;
                                case "Jog":
                                    webSimul.SimulationJog();
                                    break;
                            }
                        }
                });
            }
            // Initial configuration uses today's log, with synchronization logging and LED debug
            // off. OnSync reconfigures the scheduler with the current flag values before starting
            // a sync on position.
            m_outputScheduler.SetConfiguration(mLogFileName, false, false, false, true);
            m_outputScheduler.SetEncoderResolution(LectorSettings.Instance.EncoderResolution);
            m_outputScheduler.SetBackwardRunningHysteresis(rewinderSettings.RewinderBackwardRunningHysteresis);
        }
		
		#endregion

        #region Public Properties

        /// <summary>
        /// Sets the report data source for which rewinding is performed.
        /// </summary>
        public ReportDataSource DataSource
        {
            set
            {
                // The handler is detached from the old source first, so a replaced source no
                // longer triggers rebuilds. A full rebuild with clearSignals true then runs,
                // resetting slow and stop outputs.
                if (m_dataSource != null)
                {
                    m_dataSource.EventSetChanged -= EH_DataSource_EventSetChanged;
                }

                m_dataSource = value;

                if (m_dataSource != null)
                {
                    m_dataSource.EventSetChanged += EH_DataSource_EventSetChanged;
                }
                OnDataSourceEventSetChanged(true);
            }
            get
            {
                return m_dataSource;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Performs a synchronization action on the rewinder.
        /// </summary>
        /// <param name="inSyncMode">
        /// If you want to perform a synchronization, pass true. 
        /// If you want to disable synchronization mode, pass false.
        /// </param>
        /// <param name="marksPerRepeat">
        /// Sync marks per repeat
        /// </param>
        /// <returns>
        /// The event that serves as the base for synchronization.
        /// </returns>
        public ReportEvent OnSync(bool inSyncMode, int marksPerRepeat)
        {
            // Stays null when inSyncMode is false or when no marker or set defect event exists
            // within the report length of the web position.
            ReportEvent syncReportEvent = null;

            // First attempt to disable mode, regardless of the value of inSyncMode.
            m_outputScheduler.InSyncMode(false, 0);

            // If we are requested to execute a synchronization, do it.
            if (inSyncMode)
            {
                // Write to log file
                WriteEventLog("Sync button is pressed.");

                // Starts at the report's total length, so only events closer than that to the
                // current web position can be chosen. The strict comparison keeps the earlier
                // event on ties.
                double minDistance = m_dataSource.Report.TotalLength;
                int syncIndex = 0;
                bool slowStatus = false;

                // Find events at which synchronization is possible.
                ReportEventSet eventSet = m_dataSource.GetReducedEventSet();
                ReportEvent[] events;

                // Builds the event list the same way as OnDataSourceEventSetChanged. This keeps
                // syncIndex pointing into the same sequence in which Position events were found.
                if (!m_dataSource.RemoveDuplicateDefects)
                {
                    ReportEventSet unreducedEventSet = m_dataSource.GetUnreducedEventSet();
                    events = unreducedEventSet.InsertRangeEvents(eventSet);
                }
                else
                {
                    events = eventSet.Events;
                }

                int repeatNumber = 0;
                int eventIndex = 0;
                m_SyncStart = 0;

                // Only flaggers, automatic markers and set defects are sync candidates. With the
                // web at 120.0, a marker at 118.5 (offset 1.5) loses to a defect at 121.0 (offset
                // 1.0), which sets m_SyncStart to 121.0.
                foreach (ReportEvent reportEvent in events)
                {
                    if (reportEvent.Type == ReportEventType.ManualFlagger ||
                        reportEvent.Type == ReportEventType.AutomaticTimedMarker ||
                        reportEvent.Type == ReportEventType.AutomaticLengthMarker ||
                        reportEvent.Type == ReportEventType.AutomaticDefectMarker ||
                        (reportEvent.Type == ReportEventType.Defect && 
                          reportEvent.State == ReportEventState.Set))
                    {
                        double position = m_dataSource.GetDistance(reportEvent);
                        double offset = Math.Abs(position - 
                            LectorSettings.Instance.WebSync.WebPosition);

                        if (minDistance > offset)
                        {
                            syncReportEvent = reportEvent;
                            minDistance = offset;
                            m_SyncStart = position;
                            // A negative RepeatNumber means the event has no repeat, and its row
                            // number is used instead, as in UpdateSignalList.
                            if (reportEvent.RepeatNumber >= 0)
                            {
                                repeatNumber = reportEvent.RepeatNumber;
                            }
                            else
                            {
                                repeatNumber = reportEvent.RowNumber;
                            }
                            syncIndex = eventIndex;
                            // Walks the slow record in list order and stops at the first point
                            // past the sync start, so slowStatus ends as the state of the last
                            // point at or before it. With a set at 50, a reset at 80, a set at 150
                            // and a sync at 121, the last point read is the reset, giving false.
                            foreach (RewinderSlowSignal slowSignal in m_RewinderSlowSignalList)
                            {
                                if (slowSignal.Position > m_SyncStart)
                                {
                                    break;
                                }
                                if (slowSignal.SetOutput)
                                {
                                    slowStatus = true;
                                }
                                else
                                {
                                    slowStatus = false;
                                }
                            }
                        }
                    }
                    eventIndex++;
                }

                // Slow outputs are turned on when the web is resynchronized inside a slow section.
                // Nothing is reset when slowStatus is false.
                if (slowStatus)
                {
                    foreach (RewinderOutput output in m_onSlow)
                    {
                        output.Output.SetOnce();
                    }
                }

                // No Position event was found in the last rebuild, so position adjust is switched
                // off both here and in the scheduler.
                if (m_FirstPositionEvent == null)
                {
                    m_outputScheduler.EnablePositionAdjust(false);
                    m_EnablePositionAdjust = false;
                }

                // Looks for the first Position event at or after the chosen sync event. If no
                // candidate was chosen, syncIndex is 0 and the search starts from the beginning.
                if (m_EnablePositionAdjust && m_FirstPositionEvent != null)
                {
                    m_FirstPositionEvent = null;

                    // If no later position event exists, m_FirstPositionEvent stays null and no
                    // sync on a position is started.
                    for (int i = syncIndex; i < events.Length; ++i)
                    {
                        if (events[i].Type == 
                            ReportEventType.Position)
                        {
                            m_FirstPositionEvent = events[i];
                            break;
                        }
                    }

                    if (m_FirstPositionEvent != null)
                    {
                        // Reapplies the current logging and LED debug flags, which may have
                        // changed since construction, before starting the sync on position.
                        m_outputScheduler.SetConfiguration(mLogFileName,
                           m_LogSynchronizationData, m_LEDInDebugMode, false, true);
                        double position = m_dataSource.GetDistance(m_FirstPositionEvent);
                        // Hands the scheduler the repeat number of the sync event, the first
                        // Position event distance, the sync start, the smallest Position interval
                        // and the report repeat height.
                        m_outputScheduler.InitiateSyncOnPosition(repeatNumber, position, 
                            m_SyncStart, m_MinPositionInterval, m_dataSource.Report.RepeatHeight,
                            marksPerRepeat);
                    }
                }

                // Apply the configured encoder resolution.
                m_outputScheduler.SetEncoderResolution(LectorSettings.Instance.EncoderResolution);

                // Perform synchronization action.
                m_outputScheduler.InSyncMode(inSyncMode, m_SyncStart);
                // The web position is set to the sync start, so the web counter jumps to the
                // chosen event. It is set to 0 when no candidate was found.
                LectorSettings.Instance.WebSync.WebPosition = m_SyncStart;
            }
            else
            {
                // Leaving sync mode only reapplies the encoder resolution after the disable call
                // at the top.
                m_outputScheduler.SetEncoderResolution(LectorSettings.Instance.EncoderResolution);
            }

            return syncReportEvent;
        }

        /// <summary>
        /// Outputs start signal.
        /// </summary>
        public void OnStart()
        {
            // With ClearSlowOnStartAndJog set, slow outputs are reset first. A start action that
            // sets slow still takes effect because it runs afterwards.
            if (LectorSettings.Instance.RewinderSettings.GeneralSettings.ClearSlowOnStartAndJog)
            {
                foreach (RewinderOutput output in m_onSlow)
                {
                    output.Output.Reset();
                }
            }

            // Each configured start action either fires once or resets its output, as read from
            // the settings.
            foreach (RewinderOutput output in m_onStart)
            {
                if (output.SetOutput)
                {
                    output.Output.SetOnce();
                }
                else
                {
                    output.Output.Reset();
                }
            }

            // for simulation (if any)
            if (m_ioSimulation)
            {
                // Also drives the simulated web, in addition to the simulation callback given to
                // the scheduler.
                IWebSyncSimulation webSyncSimulation =
                   LectorSettings.Instance.WebSync as IWebSyncSimulation;
                if (webSyncSimulation != null)
                {
                    webSyncSimulation.SimulationStart();
                }
            }

            // Write to log file
            WriteEventLog("Start button is pressed.");
        }

        /// <summary>
        /// Outputs stop signal.
        /// </summary>
        public void OnStop()
        {
            // Unlike start and jog, stopping never clears the slow outputs.
            foreach (RewinderOutput output in m_onStop)
            {
                if (output.SetOutput)
                {
                    output.Output.SetOnce();
                }
                else
                {
                    output.Output.Reset();
                }
            }

            // for simulation (if any)
            if (m_ioSimulation)
            {
                IWebSyncSimulation webSyncSimulation =
                   LectorSettings.Instance.WebSync as IWebSyncSimulation;
                if (webSyncSimulation != null)
                {
                    webSyncSimulation.SimulationStop();
                }
            }

            // Write to log file
            WriteEventLog("Stop button is pressed.");
        }

        /// <summary>
        /// Outputs jog signal.
        /// </summary>
        public void OnJog()
        {
            // Same slow clearing as OnStart, done before the jog actions fire.
            if (LectorSettings.Instance.RewinderSettings.GeneralSettings.ClearSlowOnStartAndJog)
            {
                foreach (RewinderOutput output in m_onSlow)
                {
                    output.Output.Reset();
                }
            }

            foreach (RewinderOutput output in m_onJog)
            {
                if (output.SetOutput)
                {
                    output.Output.SetOnce();
                }
                else
                {
                    output.Output.Reset();
                }
            }

            // for simulation (if any)
            if (m_ioSimulation)
            {
                IWebSyncSimulation webSyncSimulation =
                   LectorSettings.Instance.WebSync as IWebSyncSimulation;
                if (webSyncSimulation != null)
                {
                    webSyncSimulation.SimulationJog();
                }
            }

            // Write to log file
            WriteEventLog("Jog button is pressed.");
        }
		
           /// <summary>
        /// Allows the Front-End Operator indicate whether the 
        /// "Slow" output is to be active (set) or inactive 
        /// (reset) when the direction is changed.
        /// </summary>
        public void EnableSlowSignal(bool enable)
        {
            // enabled becomes true only when at least one slow action exists, so without a Slow
            // signal nothing changes at all. Disabling resets each slow output before disabling it
            // and then also resets all stop outputs. Enabling leaves stop outputs untouched.
            bool enabled = false;
            foreach (RewinderOutput output in m_onSlow)
            {
                if (!enable)
                {
                    output.Output.Reset();
                }
                output.Output.Enable(enable);
                enabled = true;
            }
            if (enabled)
            {
                foreach (RewinderOutput output in m_onStop)
                {
                    if (!enable)
                    {
                        output.Output.Reset();
                    }
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Updates the signal list when the data source event set has changed.
        /// </summary>
        private void EH_DataSource_EventSetChanged(object sender, EventArgs e)
        {
            // Event-set changes rebuild the schedule without forcing the slow and stop outputs
            // off.
            OnDataSourceEventSetChanged(false);
        }

        /// <summary>
        /// Updates the signal list from a report event.
        /// </summary>
        private void UpdateSignalList(ReportEvent reportEvent,         
            List<RewinderOutput> outputSettings,
            ref List<RewinderSignalOutput> rewinderOutputList)
        {
            // Event distance along the web, as computed by the data source. The repeat number
            // falls back to the row number when it is negative.
            double position = m_dataSource.GetDistance(reportEvent);
            int repeatNumber;

            if (reportEvent.RepeatNumber >= 0)
            {
                repeatNumber = reportEvent.RepeatNumber;
            }
            else
            {
				repeatNumber = reportEvent.RowNumber;
            }
            
            UpdateSignalList(repeatNumber, position, outputSettings,
                  ref rewinderOutputList);
        }

        /// <summary>
        /// Updates the signal list directly from parameters.
        /// </summary>
        private void UpdateSignalList(int repeatNumber, double eventPosition,
            List<RewinderOutput> outputSettings,
            ref List<RewinderSignalOutput> rewinderOutputList)
        {
            // Adds one entry per configured action, all sharing the event position and repeat
            // number. An empty list adds nothing, so events without configured actions disappear.
            // A null list adds a single placeholder entry for position adjust.
            RewinderSignalOutput rewinderOutput;

            rewinderOutput.Position     = eventPosition;
            rewinderOutput.RepeatNumber = repeatNumber;

            // Only produce signal outputs if the report event
            // was configured as signal output generating.
            if (outputSettings != null)
            {
                foreach (RewinderOutput output in outputSettings)
                {
                    rewinderOutput.OutputSignal = output;
                    rewinderOutputList.Add(rewinderOutput);
                }
            }
            else
            {
                // Else output a Zero, but keep repeat number and position for
                // position adjust purpose.
                rewinderOutput.OutputSignal = null;
                rewinderOutputList.Add(rewinderOutput);
            }
        }

        /// <summary>
        /// Updates the signal list when the data source event set has changed.
        /// </summary>
        private void OnDataSourceEventSetChanged(bool clearSignals)
        {
            // When duplicate defects are kept, range events from the reduced set are merged into
            // the unreduced events; otherwise only the reduced events are used.
            ReportEventSet eventSet = m_dataSource.GetReducedEventSet();
            ReportEvent[] events;
            
            if (!m_dataSource.RemoveDuplicateDefects)
            {
                ReportEventSet unreducedEventSet = m_dataSource.GetUnreducedEventSet();
                events = unreducedEventSet.InsertRangeEvents(eventSet);
            }
            else
            {
                events = eventSet.Events;
            }
			
            // Returning here leaves the previous schedule and position-adjust state in the
            // scheduler untouched.
            if (events == null)
            {
                return;
            }

            List<RewinderSignalOutput> rewinderOutputList = new List<RewinderSignalOutput>();

            // Write to the event log that the rewinder is being prepared.
            WriteEventLog("----------------------------------------------------------------");
            string message = "Setting rewinding events of: " +
                m_dataSource.Report.ReportPath;
            WriteEventLog(message);
            WriteEventLog("----------------------------------------------------------------");

            // Remove all outputs first
            m_outputScheduler.RemoveAllOutputs();
            // Position adjust is switched on for any non-zero sync mark mode. It may be switched
            // off again below when no Position event exists.
            m_EnablePositionAdjust = LectorSettings.Instance.SyncMarkMode == 0 ? false : true;
            m_outputScheduler.EnablePositionAdjust(m_EnablePositionAdjust);
            m_FirstPositionEvent = null;

            // Only an assigned data source forces the slow and stop outputs off before
            // rescheduling.
            if (clearSignals)
            {
                // Execute all reset events first.
                EnableSlowSignal(false);
            }

            message = "Total Events in Report: " + events.Length;
            WriteEventLog(message);

            // Starts at the report's total length, so the first real interval between Position
            // events replaces it.
            m_MinPositionInterval = m_dataSource.Report.TotalLength;

            // Loop through all events and update signals.
            {
                // Local flag marking whether the first Position event is still to come; the field
                // of the same meaning is set from it.
                bool firstPositionEvent = true;
                foreach (ReportEvent reportEvent in events)
                {
                    bool isFirstPositionEvent = false;

                    // Only events in Set state fire output actions. Position events count in any
                    // state. Types not listed in the switch add nothing.
                    if (reportEvent.State == ReportEventState.Set)
                    {                    
                        switch (reportEvent.Type)
                        {
                           case ReportEventType.DefectiveRangeBegin:
                                UpdateSignalList(
                                    reportEvent, m_onDefectiveRangeBegin, ref rewinderOutputList);
                                break;
                            case ReportEventType.DefectiveRangeEnd:
                                UpdateSignalList(
                                    reportEvent, m_onDefectiveRangeEnd, ref rewinderOutputList);
                                break;
                            case ReportEventType.Defect:
                                UpdateSignalList(reportEvent, m_onDefect,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.LaneOn:
                                UpdateSignalList(reportEvent, m_onLaneActivated,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.LaneOff:
                                UpdateSignalList(reportEvent, m_onLaneDeactivated,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.FrontDetectionEnabled:
                                UpdateSignalList(reportEvent, m_onDefectDetectionStart,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.FrontDetectionDisabled:
                                 UpdateSignalList(reportEvent, m_onDefectDetectionStop,
                                   ref rewinderOutputList);
                                break;
                            case ReportEventType.FrontDetectionPausedAfterStop: // fall through
                            case ReportEventType.FrontDetectionPausedSilent: // fall through
                                 UpdateSignalList(reportEvent, m_onDefectDetectionPaused,
                                   ref rewinderOutputList);
                                break;
                            case ReportEventType.FrontDetectionReleasedAfterStop: // fall through
                            case ReportEventType.FrontDetectionReleasedSilent: // fall through
                                 UpdateSignalList(reportEvent, m_onDefectDetectionContinued,
                                    ref rewinderOutputList);
                                break;
                            // All intermission starts and stop reasons share the control-paused
                            // actions, and the matching starts below share the control-continued
                            // actions.
                            case ReportEventType.ControlIntermissionBegin: // fall through
                            case ReportEventType.ManualStop: // fall through
                            case ReportEventType.ManualServerContactStop: // fall through
                            case ReportEventType.AutomaticStopOnServerContactError: // fall through
                            case ReportEventType.AutomaticStopOnFilmSplice: // fall through
                            case ReportEventType.AutomaticStopOnRunOut: // fall through
                            case ReportEventType.AutomaticStopOn2DCodeMissingRetriesExceeded: // fall through
                                 UpdateSignalList(reportEvent, m_onControlPaused,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.ControlIntermissionEnd: // fall through
                            case ReportEventType.ManualStart: // fall through
                            case ReportEventType.ManualStartAfterServerContactStop: // fall through
                            case ReportEventType.AutomaticStartOnFilmSpliceEnd: // fall through
                            case ReportEventType.AutomaticStartOnRunOutEnd: // fall through
                            case ReportEventType.AutomaticStartOn2DCodeAvailable: // fall through
                                 UpdateSignalList(reportEvent, m_onControlContinued,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.ManualFlagger: // fall through
                            case ReportEventType.AutomaticTimedMarker: // fall through
                            case ReportEventType.AutomaticLengthMarker: // fall through
                            case ReportEventType.AutomaticDefectMarker:
                                 UpdateSignalList(reportEvent, m_onManualMarker,
                                    ref rewinderOutputList);
                                break;
                            case ReportEventType.Position:
                                isFirstPositionEvent = true;
                                break;
                        }
                    }
                    else if (reportEvent.Type == ReportEventType.Position)
                    {
                        isFirstPositionEvent = true;
                    }

                    // isFirstPositionEvent is true for every Position event, not only the first.
                    if (isFirstPositionEvent)
                    {
                        double position = m_dataSource.GetDistance(reportEvent);
                        
                        if (firstPositionEvent)
                        {
                             m_FirstPositionEvent = reportEvent;
                             m_PreviousPosition = position;
                             firstPositionEvent = false;
                        }
                        else
                        {
                            // With Position events at 10.0, 10.5 and 11.2, the intervals are 0.5
                            // and 0.7, so m_MinPositionInterval ends as 0.5.
                            double positionInterval = position - m_PreviousPosition;
                            if (m_MinPositionInterval > positionInterval)
                            {
                                m_MinPositionInterval = positionInterval;
                            }
                        }
                        m_PreviousPosition = position;

                        int repeatNumber;
                        if (reportEvent.RepeatNumber >= 0)
                        {
                            repeatNumber = reportEvent.RepeatNumber;
                        }
                        else
                        {
                            repeatNumber = reportEvent.RowNumber;
                        }
                        
                        // A null action list adds a placeholder that ScheduleEvent turns into a
                        // position-adjust point.
                        UpdateSignalList(repeatNumber, position, null,
                            ref rewinderOutputList);
                        if (m_LogSynchronizationData)
                        {
                            message = "Position event at: " + position.ToString("f4");
                            WriteEventLog(message);
                        }
                    }
                }
                
                // No Position event in the report, so position adjust stays off regardless of sync
                // mark mode.
                if (m_FirstPositionEvent == null)
                {
                    m_outputScheduler.EnablePositionAdjust(false);
                    m_EnablePositionAdjust = false;
                }
 
                // Logs the gaps between consecutive placeholder positions. previousEvent starts at
                // -1, so the first placeholder only sets the baseline.
                if (m_LogSynchronizationData)
                {
                    message = "---------------------------------------------------";
                    WriteEventLog(message);
                    message = "Interval between Position events";
                    WriteEventLog(message);
                    message = "---------------------------------------------------";
                    WriteEventLog(message);
                    double previousEvent = -1;
                    foreach (RewinderSignalOutput rewinderOutput in rewinderOutputList)
                    {
                        if (rewinderOutput.OutputSignal == null)
                        {
                            if (previousEvent > 0)
                            {
                                double interval = rewinderOutput.Position - previousEvent;
                                message = "Interval: (" + rewinderOutput.Position.ToString("f4") +
                                          " - " + previousEvent.ToString("f4") +
                                          ") = " + interval.ToString("f4");
                                WriteEventLog(message);
                            }
                            previousEvent = rewinderOutput.Position;
                        }
                    }
                }
                
                // Remove Alternate Start and Dual Speed 
                RewinderSignalOutput alternateStart;
                // Holds the last Slow reset that closed all open sets. A Position of 0 means no
                // reset is pending, so a reset at position 0 can never be paired.
                alternateStart.Position     = 0;
                alternateStart.OutputSignal = null;
                alternateStart.RepeatNumber = 0;
                {
                    double previousStop = 0;
                    const double uncertainty = 0.001;
                    double minConsecutiveDefectStop = 
                        LectorSettings.Instance.DataSourceSettings.MinConsecutiveDefectStop;
                    int setCounter = 0;
                    // One flag per entry in rewinderOutputList, all kept by default. The second
                    // pass copies only entries still flagged.
                    bool[] keepSignal = new bool[rewinderOutputList.Count];
                    int slowIndex = 0;
                    int slowSetIndex = 0;

                    for (int i = 0; i < keepSignal.Length; i++)
                    {
                        keepSignal[i] = true;
                    }
                    // Level Slow entries are paired like brackets. A set inside an open set is
                    // dropped along with its own reset. A reset followed by a set closer than the
                    // sum of both lead distances is dropped together with that set. With a set at
                    // 100, a reset at 110 and a set at 112, all with lead 2, 112 - 110 = 2 is
                    // under 4, so slow stays on from 100 until the next reset.
                    foreach (RewinderSignalOutput rewinderSignal in rewinderOutputList)
                    {
                        if (rewinderSignal.OutputSignal != null)
                        {
                            if (rewinderSignal.OutputSignal.Output.Name == "Slow")
                            {
                                // Pulsed Slow outputs are excluded from pairing, but they still
                                // update previousStop below.
                                if (rewinderSignal.OutputSignal.Output.PulseWidth == 0)
                                {
                                    if (rewinderSignal.OutputSignal.SetOutput)
                                    {
                                        // A set while another set is already open is dropped,
                                        // because the output is already on; it is still counted,
                                        // so its own reset is dropped too.
                                        if (setCounter > 0)
                                        {
                                            keepSignal[slowIndex] = false;
                                            setCounter++;
                                        }
                                        else if (alternateStart.Position > 0)
                                        {
                                            double distance = Math.Abs(alternateStart.OutputSignal.LeadDistance) +
                                                              Math.Abs(rewinderSignal.OutputSignal.LeadDistance);
                                            if ((rewinderSignal.Position - alternateStart.Position) < distance)
                                            {
                                                keepSignal[slowIndex] = false;
                                                keepSignal[slowSetIndex] = false;

                                                alternateStart.Position     = 0;
                                                alternateStart.OutputSignal = null;
                                            }
                                            setCounter++;
                                        }
                                        else
                                        {
                                            setCounter++;
                                        }
                                    }
                                    else
                                    {
                                        // A reset that leaves sets open belongs to a dropped inner
                                        // set. A reset that closes the last set becomes the
                                        // candidate for merging with the next set.
                                        setCounter--;
                                        if (setCounter > 0)
                                        {
                                            keepSignal[slowIndex] = false;
                                        }
                                        else
                                        {
                                            alternateStart  = rewinderSignal;
                                            slowSetIndex    = slowIndex;
                                        }
                                    }
                                }
                                // With a minimum of 0.5, a Slow entry at 100.0 puts previousStop
                                // at 99.499. A Stop at 100.0 gives 0.501, which is not below 0.5,
                                // so it is kept.
                                previousStop = rewinderSignal.Position - (minConsecutiveDefectStop + uncertainty); // 1mm uncertainty (from 1m/s at 1ms)
                            }
                            else if(rewinderSignal.OutputSignal.Output.Name == "Stop")
                            {
                                // A Stop closer than the minimum to the last kept Stop is dropped,
                                // and previousStop stays at that kept Stop. With the minimum 0.5
                                // and a kept Stop at 100.0, a Stop at 100.3 is dropped and one at
                                // 100.6 is kept. Because previousStop starts at 0, the first Stop
                                // is always kept.
                                if ((previousStop > 0) &&
                                    (rewinderSignal.Position - previousStop < minConsecutiveDefectStop))
                                {
                                    keepSignal[slowIndex] = false;
                                }
                                else
                                {
                                    previousStop = rewinderSignal.Position;
                                }
                            }
                        }
                        // slowIndex counts every entry, not only Slow ones, so it is always the
                        // index of the current entry in keepSignal.
                        slowIndex++;
                    }
                    // Despite its name, removedSignalList collects the entries that are kept.
                    List<RewinderSignalOutput> removedSignalList = new List<RewinderSignalOutput>();
                    int counter = 0;
                    foreach (RewinderSignalOutput rewinderSignal in rewinderOutputList)
                    {
                        if (keepSignal[counter])
                        {
                            removedSignalList.Add(rewinderSignal);
                        }
                        counter++;
                    }
                    // The slow record is cleared so ScheduleEvent refills it with only the kept
                    // Slow points, in list order.
                    m_RewinderSlowSignalList.Clear();
                    
                    foreach (RewinderSignalOutput rewinderSignal in removedSignalList)
                    {
                        ScheduleEvent(rewinderSignal);
                    }
                }
            }
        }

        /// <summary>
        /// Enable Position Adjust
        /// </summary>
        public bool EnablePositionAdjust
        { 
            set
            {  
                // Changes take effect in the scheduler immediately. The next rebuild overwrites
                // the flag from the sync mark mode.
                m_outputScheduler.EnablePositionAdjust(value);
                m_EnablePositionAdjust = value;
            }
        }

        /// <summary>
        /// Log Synchronization Data
        /// </summary>
        public bool LogSynchronizationData
        { 
            set
            {  
                // Only read by later rebuilds and by OnSync; nothing already logged or scheduled
                // changes.
                m_LogSynchronizationData = value;
            }
        }

        /// <summary>
        /// Configures LED in debug mode.
        /// </summary>
        public bool LEDInDebugMode
        {
            set
            {
                // Applied to the scheduler now and stored, so OnSync can reapply it when it
                // reconfigures the scheduler.
                m_outputScheduler.LEDInDebugMode(value);
                m_LEDInDebugMode = value;
            }
        }

        /// <summary>
        /// Configures an rewinder output.
        /// </summary>
        /// <param name="signal">The rewinder signal configuration.</param>
        /// <param name="outputNumber">The output number.</param>
        private void ConfigureOutput(RewinderSignal signal, uint outputNumber,
            RewinderOutput rewinderOutput)
        {
			// Negative polarity inverts the output. The final Reset puts the output into its
			// inactive state before anything is scheduled.
			rewinderOutput.Output = m_machineIo.GetOutput(outputNumber);
			rewinderOutput.Output.Inverted = signal.Polarity == SignalPolarity.Negative;
            rewinderOutput.Output.PulseWidth = signal.PulseWidth;
            rewinderOutput.Output.Name = signal.Name;
            rewinderOutput.Output.Reset();
        }
        
        /// <summary>
        /// Sets a rewinder event on a rewinder output.
        /// </summary>
        /// <param name="rewinderOutput">The rewinder output.</param>
        /// <param name="rewindingEvent">The rewinder event.</param>
        private void SetRewinderEvent(RewinderOutput rewinderOutput, RewindingEvent rewindingEvent)
        {
            // Copies the lead distance from the trigger's concrete type and files the action under
            // its event list. Button triggers keep a lead distance of 0. Slow button triggers and
            // unmatched types are filed nowhere, although m_onSlow may still hold them by signal
            // name.
            switch (rewindingEvent.Type)
            {
                case RewindingEventType.AtBeginOfDefectiveRange:
                    rewinderOutput.LeadDistance = ((AtBeginOfDefectiveRange)rewindingEvent).LeadDistance;
					m_onDefectiveRangeBegin.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtEndOfDefectiveRange:
                    rewinderOutput.LeadDistance = ((AtEndOfDefectiveRange)rewindingEvent).LeadDistance;
					m_onDefectiveRangeEnd.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtDefect:
                    rewinderOutput.LeadDistance = ((AtDefect)rewindingEvent).LeadDistance;
					m_onDefect.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtLaneActivated:
                    rewinderOutput.LeadDistance = ((AtLaneActivated)rewindingEvent).LeadDistance;
					m_onLaneActivated.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtLaneDeactivated:
                    rewinderOutput.LeadDistance = ((AtLaneDeactivated)rewindingEvent).LeadDistance;
					m_onLaneDeactivated.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtDefectDetectionStart:
                    rewinderOutput.LeadDistance = ((AtDefectDetectionStart)rewindingEvent).LeadDistance;
					m_onDefectDetectionStart.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtDefectDetectionStop:
                    rewinderOutput.LeadDistance = ((AtDefectDetectionStop)rewindingEvent).LeadDistance;
					m_onDefectDetectionStop.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtDefectDetectionPaused:
                    rewinderOutput.LeadDistance = ((AtDefectDetectionPaused)rewindingEvent).LeadDistance;
					m_onDefectDetectionPaused.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtDefectDetectionContinued:
                    rewinderOutput.LeadDistance = ((AtDefectDetectionContinued)rewindingEvent).LeadDistance;
					m_onDefectDetectionContinued.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtControlIntermission_ControlPaused:
                    rewinderOutput.LeadDistance = ((AtControlIntermission_ControlPaused)rewindingEvent).LeadDistance;
					m_onControlPaused.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtControlIntermission_ControlContinued:
                    rewinderOutput.LeadDistance = ((AtControlIntermission_ControlContinued)rewindingEvent).LeadDistance;
					m_onControlContinued.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtManualMarker:
                    rewinderOutput.LeadDistance = ((AtManualMarker)rewindingEvent).LeadDistance;
					m_onManualMarker.Add(rewinderOutput);
                    break;
                case RewindingEventType.AtUserButton:
                    switch (((AtUserButton)rewindingEvent).Button)
                    {
                        case RewindingButton.Start:
                            m_onStart.Add(rewinderOutput);
                            break;
                        case RewindingButton.Stop:
                            m_onStop.Add(rewinderOutput);
                            break;
                        case RewindingButton.Jog:
                            m_onJog.Add(rewinderOutput);
                            break;
                        case RewindingButton.Slow:
                            break;
                    }
                    break;
            }
        }   
     
        /// <summary>
        /// Schedules an event within the rewinder controller.
        /// </summary>
        /// <param name="rewinderSignal">The rewinder signal.</param>
        private void ScheduleEvent(RewinderSignalOutput rewinderSignal)
        {
            // The switch point is the event position minus the lead distance. A defect at 250.0
            // with lead 3.0 switches at 247.0, and a negative lead switches after the event.
            if (rewinderSignal.OutputSignal != null)
            {
                double position = rewinderSignal.Position -
                    rewinderSignal.OutputSignal.LeadDistance;

                if (rewinderSignal.OutputSignal.SetOutput)
                {
                    m_outputScheduler.SetOutputAtPosition(
                        position,
                        0,
                        rewinderSignal.RepeatNumber,
                        rewinderSignal.OutputSignal.Output);
                }
                else
                {
                    m_outputScheduler.ResetOutputAtPosition(position, 0,
                        rewinderSignal.RepeatNumber,
                        rewinderSignal.OutputSignal.Output);
                }

                // Position adjust considers slow signal status.
                if ((rewinderSignal.OutputSignal.Output.Name == "Slow") &&
                    (rewinderSignal.OutputSignal.Output.PulseWidth == 0))
                {
                    // The slow record keeps the unshifted event position, which is what OnSync
                    // compares against the sync start, while the scheduler gets the shifted
                    // position.
                    RewinderSlowSignal slowSignal;
                    slowSignal.Position = rewinderSignal.Position;
                    slowSignal.SetOutput = rewinderSignal.OutputSignal.SetOutput;
                    m_RewinderSlowSignalList.Add(slowSignal);
                
                    m_outputScheduler.SlowSignalAtPosition(
                        position, slowSignal.SetOutput);
                }
            }
            else if (m_EnablePositionAdjust)
            {
                // Placeholders become adjust points only while position adjust is on; otherwise
                // they are ignored.
                m_outputScheduler.SetAdjustOnPositionEvent(
                    rewinderSignal.Position,
                    rewinderSignal.RepeatNumber);
            }
        }
        #endregion

        #region Logging Functions
        private void WriteEventLog(string message)
        {
            string log;

            // Prefixes each line with the short date and time in the current culture's format.
            log = DateTime.Now.ToShortDateString() + " " +
                DateTime.Now.ToShortTimeString() + " - ";
            log += message;

            // Opens the file in append mode for every message, creating it if missing, and closes
            // it again. An empty file name skips writing.
            if (mLogFileName.Length > 0)
            {
                using (StreamWriter writer = new StreamWriter(
                    mLogFileName, true))
                {
                    writer.WriteLine(log);
                }
            }
        }
        #endregion
    }
}
