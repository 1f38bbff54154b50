using System;

namespace BRIVONOR.Lib.MachineIO
{
    /// <summary>
    /// Defines a standard form for machine outputs via signals
    /// </summary>
    public interface IMachineIO
    {
        /// <summary>
        /// Retrieve an instance for a specific output
        /// </summary>
        /// <param name="outputNumber">Number of the output to be created in the range 0 to
        /// NumberOfOutputs -1</param>
        /// <returns>an IOutput instance of the desired output</returns>
        IOutput GetOutput(uint outputNumber);

        /// <summary>
        /// Get the maximum number of outputs supported.
        /// </summary>
        uint NumberOfOutputs { get; }
    }

    #region Simulation

    /// <summary>
    /// Delegate for simulation functions(externally defined)
    /// </summary>
    /// <param name="output">output the simulation output</param>
    public delegate void IOSimulationFunction(IOutput output);
    /// <summary>
    /// Describes the simulation functions (to be implemented in the real
    /// IOInterface)
    /// </summary>
    public interface IWebSyncSimulation
    {
        /// <summary>
        /// Starts the simulated web movement used in place of real encoder input.
        /// </summary>
        void SimulationStart();

        void SimulationStop();

        void SimulationJog();

        /// <summary>
        /// Divider applied to the jog speed; being unsigned it cannot be negative.
        /// </summary>
        uint JogSpeedDivider { get; set; } 
    }
    #endregion
    /// <summary>
    /// Defines a standard form for Machine outputs via signals
    /// </summary>
    public interface IOutput
    {

        /// <summary>
        /// Asserts the output (will use the pulse width if specified)
        /// </summary>
        void Set();

        /// <summary>
        /// Ressets the output if set, does nothing if not active
        /// </summary>
        void Reset();

        /// <summary>
        /// Asserts the output once (will use the pulse width if specified).
        /// this is a quick way to use an output as if it was asserted by the head
        /// disabling future assertion until the output is asserted
        /// once again
        /// </summary>
        void SetOnce();

        /// <summary>
        /// Resets the output even if asserted (pulsewidth will NOT be considered). Removes
        /// status registration.
        /// </summary>
        void ForceReset();

        /// <summary>
        /// Enables or disables an output. All subsequent set events are ignored
        /// until the output is enabled.
        /// </summary>
        /// <param name="enable">true to enable, false to disable</param>
        void Enable(bool enable);

        /// <summary>
        /// Get the status of the current output and informs 
        /// if it is set or not.
        /// </summary>
        /// <returns>true if the output is set</returns>
        bool isSet();

        /// <summary>
        /// Gets or sets the output pulse width in seconds. When a pulse width is 
        /// specified, the output will be automatically 
        /// reset again after the pulse width expiration. The default
        /// value for the output pulse width is 0.
        /// </summary>
        double PulseWidth { get; set; }

        /// <summary>
        /// inverts the signal on the output
        /// </summary>
        bool Inverted { get; set; }

        /// <summary>
        /// a user to specify a string to identify the output
        /// </summary>
        string Name { get; set; }
    }

    /// <summary>
    /// Defines events to act on web positions to be implemented by classes.
    /// 
    /// I know what you are saying, why doesn't it let you specify a repeat for the
    /// set methods and have a deductive SetOutputAtPosition() method that doesn't
    /// specify an expires after or the repeat?  In fact this was done on the original
    /// design.
    /// 
    /// Unfortunately I recently discovered by testing that when using a default
    /// repeat the WebSync object had no idea how to handle it and thus assumed the
    /// repeat was for every print repeat.  this is unacceptable as it causes positioned
    /// events to only ever be called once on the first repeat under variable length 
    /// print repeats. 
    /// 
    /// The correct aproach is for the calling code to identify the repeat number for
    /// each method. 
    /// </summary>
    public interface IWebPositionBasedOutput
    {
        /// <summary>
        /// Sets the output at a position on the web. This event will be set after the second
        /// reset is detected within time on the web. This event will expire after the next
        /// two reset points. This event presents a set, then reset at the set webPosition.
        /// </summary>
        /// <param name="webPosition">the position on the web</param>
        /// <param name="repeatNumber">the repeat including the one just begun</param>
        /// <param name="output">the signal to trigger</param>
        void SetOutputAtPosition(double webPosition, int repeatNumber, IOutput output);

        /// <summary>
        /// Sets the output at a position on the web. This event will be set after the second
        /// reset is detected within time on the web. This event will expire after the next
        /// second reset point or the expires after time (roughly) if no reset points or less than 20s.
        /// This event presents a set, then reset at the set webPosition
        /// </summary>
        /// <param name="webPosition">the position on the web</param>
        /// <param name="expiresAfter">the Time in ms from the original move of when this
        /// event should disable</param>
        /// <param name="repeatNumber">the repeat including the one just begun</param>
        /// <param name="output">the signal to trigger</param>
        void SetOutputAtPosition(double webPosition, double expiresAfter,
            int repeatNumber, IOutput output);

        /// <summary>
        /// Resets the output at a position on the web. This event will be set after the second
        /// reset is detected within time on the web. This event will expire after the next
        /// two reset points. This event presents a reset, then set at the reset webPosition
        /// </summary>
        /// <param name="webPosition">the position on the web</param>
        /// <param name="repeatNumber">the repeat including the one just begun</param>
        /// <param name="output">the signal to trigger</param>
        void ResetOutputAtPosition(double webPosition, int repeatNumber, IOutput output);

        /// <summary>
        /// Resets the output at a position on the web. This event will be set after the second
        /// reset is detected within time on the web. This event will expire after the next
        /// second reset point or the expires after time (roughly) if no reset points or less than 20s.
        /// This event presents a reset, then set at the reset webPosition.
        /// </summary>
        /// <param name="webPosition">the position on the web</param>
        /// <param name="expiresAfter">the Time in ms from the original move of when this
        /// event should disable</param>
        /// <param name="repeatNumber">the repeat including the one just begun</param>
        /// <param name="output">the signal to trigger</param>
        void ResetOutputAtPosition(double webPosition, double expiresAfter,
            int repeatNumber, IOutput output);

        /// <summary>
        /// Enable position adjusting. When disabled, the machine is in
        /// gear mode and the position update functiionalities are disabled. sets the
        /// encoder value to position.
        /// </summary>
        /// <param name="enable">When true, the position output updata is working (default).
        /// When false, the machine is in gear and the position update stays blocked until
        /// enable is set again to true.</param>
        void EnablePositionAdjust(bool enable);

        /// <summary>
        /// Sets for debugging only the LED to by synchronized with the IO.
        /// </summary>
        /// <param name="enable">true to enable the debug mode, false to disable it</param>
        void LEDInDebugMode(bool enable);

        /// <summary>
        /// The configuration settings of WebSync
        /// </summary>
        /// <param name="logFileName">The logfile wher to log to</param>
        /// <param name="logSynchronizationData">flag, if the information should be logged</param>
        /// <param name="LEDInDebugMode">flag, if the LED is in debug mode</param>
        /// <param name="enableCalibration">if true, the calibration is enabled</param>
        /// <param name="enableGearOffset">if true, the gear offset is enabled</param>
        void SetConfiguration(string logFileName,bool logSynchronizationData,
            bool LEDInDebugMode, bool enableCalibration,bool enableGearOffset);

        /// <summary>
        /// Sets the encoder resolution in pulses per degree of rotation of sensed roller
        /// </summary>
        /// <param name="encoderResolution">the pulses per degree</param>
        void SetEncoderResolution(double encoderResolution);

        /// <summary>
        /// Sets the initial position to the definition written in the .prndoc file. This method will also start
        /// the sync position calculations.
        /// </summary>
        /// <param name="reportRepeatCount">the number of repeat to read, set by [tbl::tbl_position_to_report::speed_ctrl_cnt]</param>
        /// <param name="firstPosition">the position of the first sync position [tbl::tbl_position_to_report::first_pos_report]</param>
        /// <param name="syncStart">the position where the syncronisation should be fixed [tbl::tbl_position_to_report::lp_sync_start]</param>
        /// <param name="minPositionInterval">the minimum interval between two pos reports [tbl::tbl_position_to_report::min_pos_report]</param>
        /// <param name="repeatLength">repeat length default [tbl_machines::repeatlength]</param>
        /// <param name="marksPerRepeat">Marks per repeats (1 or 2)</param>
        void InitiateSyncOnPosition(int reportRepeatCount, double firstPosition,
            double syncStart, double minPositionInterval, double repeatLength, int marksPerRepeat);


        /// <summary>
        /// Sets the position at which the sync should be adjusted. The value specified in repeatNumber determines
        /// the repeat in which the adjustment should be made
        /// </summary>
        /// <param name="webPosition">the adjust position in mm</param>
        /// <param name="repeatNumber">the repeat where the repeat should take effect (ie. "2" is the second repeat</param>
        void SetAdjustOnPositionEvent(double webPosition, int repeatNumber);

        /// <summary>
        /// Sets the output to slow down the signal once passing the configured signal (reporting action
        /// for engravure removal).
        /// </summary>
        /// <param name="webPosition">The position were to slow down the output</param>
        /// <param name="setOutput">true: set the output, false: reset the output</param>
        void SlowSignalAtPosition(double webPosition, bool setOutput);

        /// <summary>
        /// Sets the output to synchronisation mode (so it sets the synchronisation to
        /// the given rotation position.
        /// </summary>
        /// <param name="inSyncMode">true to enter synchronisation mode</param>
        /// <param name="syncPosition">the synchronisation position</param>
        void InSyncMode(bool inSyncMode, double syncPosition);

        /// <summary>
        /// Remove all output events currently held by the sync object. This is useful
        /// to handle error conditions or normal shutdown operations.
        /// </summary>
        void RemoveAllOutputs();

        /// <summary>
        /// This method sets the offset between the electronic signal and the counter
        /// easurements used to trigger electronic output signals. The hysteresis helps to
        /// calculate the middle position of the mark if we go backwerd and pass it more
        /// than one time.
        /// </summary>
        /// <param name="backwardRunningHysteresis">the backward running hysteresis</param>
        void SetBackwardRunningHysteresis( double backwardRunningHysteresis);
    }
}
