using System;
using System.Threading;
namespace BRIVONOR.Lib.MachineIO
{
    #region Low level IO management

    #region Outputs

    /// <summary>
    /// Base for a digital output that tracks nested Set/Reset calls, supports an auto-reset pulse
    /// and an enable flag; derived classes only drive the physical line through SetOutput and
    /// ResetOutput.
    /// </summary>
    public abstract class Output : IOutput
    {
        #region constructor and class members
        private string m_name;
        private bool m_inverted;
        private int m_setCounter;
        private double m_pulseWidth;
        /// <summary>
        /// One-shot timer that ends a pulse by calling ForceReset; it is created stopped (due time
        /// Infinite) and is only armed by SetPulseWidth.
        /// </summary>
        private Timer m_resetTimer;
        /// <summary>
        /// Starts out pointing at SetPulseWidth; Set and SetOnce call it, so a replacement passed
        /// to SetPulseWidthFunction takes over the pulse.
        /// </summary>
        private PulseWidthFunction m_pulseWidthFunction;
        private bool m_enable;
        private bool m_isSet;
        
        protected abstract void SetOutput();
        protected abstract void ResetOutput();
        
        /// <summary>
        /// Guards the set counter, the physical line calls and the pulse width and inversion
        /// values; m_enable, m_isSet and m_name are read without it.
        /// </summary>
        private object m_lock = new object();
        /// <summary>
        /// Caps the nesting depth, so after three or more Sets two Resets are enough to release the
        /// output.
        /// </summary>
        private const int SET_COUNTER_MAX = 2;

        public Output()
        {
            m_name = "Unnamed";
            m_pulseWidth = 0;
            m_inverted = false;
            m_setCounter = 0;
            m_enable = true;
            m_pulseWidthFunction = SetPulseWidth;
            // Config the reset timer
            m_resetTimer = new Timer(ResetTimerCallback, null, Timeout.Infinite, Timeout.Infinite);

        }
        #endregion
        #region set / reset functions

        public virtual void Set()
        {
            // A disabled output ignores Set entirely, including the pulse timer and the counter,
            // but Reset and ForceReset still act.
            if (!m_enable)
            {
                return;
            }

            lock (m_lock)
            {
                SetOutput();
                m_isSet = true;

                // Each Set restarts the one-shot timer, so repeated Sets extend the pulse from the
                // latest call instead of the first.
                if (m_pulseWidth > 0)
                {
                    m_pulseWidthFunction(m_pulseWidth);
                }

                // Example: Set, Set, Set leaves the counter at 2, so Reset, Reset then brings it
                // to 0 and drives the line low.
                if (++m_setCounter > SET_COUNTER_MAX)
                {
                    m_setCounter = SET_COUNTER_MAX;
                }
            }
        }

        public virtual void Reset()
        {
            lock (m_lock)
            {
                // The line is only released when the counter reaches zero; an extra Reset on an
                // idle output clamps the counter back to 0 and calls ResetOutput again.
                if (--m_setCounter <= 0)
                {
                    m_setCounter = 0;
                    ResetOutput();
                    m_isSet = false;
                }
            }
        }

        /// <summary>
        /// Same as Set but leaves the counter unchanged, so one Reset afterwards is enough to
        /// release the output when nothing else holds it.
        /// </summary>
        public void SetOnce()
        {
            if (!m_enable)
            {
                return;
            }

            lock (m_lock)
            {
                SetOutput();
                m_isSet = true;

                if (m_pulseWidth > 0)
                {
                    m_pulseWidthFunction(m_pulseWidth);
                }
            }
        }

        /// <summary>
        /// Clears all nesting at once; the pulse timer calls this, so a pulse end releases the
        /// output even if several Sets are outstanding.
        /// </summary>
        public virtual void ForceReset()
        {
            lock (m_lock)
            {
                m_setCounter = 0;
                ResetOutput();
                m_isSet = false;
            }
        }

        /// <summary>
        /// Not locked; a Set already past its enable check can still complete after Enable(false).
        /// </summary>
        public void Enable(bool enable)
        {
            m_enable = enable;
        }

        public bool isSet()
        {
            return m_isSet;
        }

        #endregion

        public virtual double PulseWidth
        {
            get
            {
                lock (m_lock)
                {
                    return m_pulseWidth;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_pulseWidth = value;
                }
            }
        }

        public virtual bool Inverted
        {
            get
            {
                lock (m_lock)
                {
                    return m_inverted;
                }
            }
            set
            {
                lock (m_lock)
                {
                    m_inverted = value;
                }
            }
        }

        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                m_name = value;
            }
        }

        #region Pulse width management
        /// <summary>
        /// Pulse width function delegate definition. All function that need
        /// to be configured to implement pulse width must have the following
        /// prototype.
        /// </summary>
        /// <param name="pulseWidth">Pulse width in seconds</param>
        protected delegate void PulseWidthFunction(double pulseWidth);

        /// <summary>
        /// This function sets the pulse width function that is used
        /// when the pulse width is activated. This should be used by every instance
        /// derived from this abstract class to define the exact method for pulse width
        /// operation.
        /// </summary>
        /// <param name="newPulseWidthFunction">Reference to the new pulse width function</param>
        /// <returns>a reference to the old pulse width function</returns>
        protected PulseWidthFunction SetPulseWidthFunction(PulseWidthFunction newPulseWidthFunction)
        {
            if(newPulseWidthFunction == null)
            {
                throw new ArgumentNullException("newPulseWidthFunction");
            }
            PulseWidthFunction oldPulseWidthFunction = m_pulseWidthFunction;
            m_pulseWidthFunction = newPulseWidthFunction;
            return oldPulseWidthFunction;
        }

        private void SetPulseWidth(double pulseWidth)
        {
            // Converts seconds to milliseconds; e.g. 0.25 s gives 250 ms, and fractions below 1 ms
            // truncate to 0.
            uint timerTime = (uint)(pulseWidth * 1000);
            // Ensure there is no nul timerTime.
            if (timerTime == 0)
            {
                // A positive width under 1 ms becomes 1 ms, since Set only calls this when the
                // width is above zero and a zero due time would fire the reset at once.
                timerTime = 1;
            }

            // Update the one shot timer (to generate the auto reset)
            m_resetTimer.Change(timerTime, Timeout.Infinite);
        }

        /// <summary>
        /// Callback function for the timer associated with the pulse width.
        /// </summary>
        /// <param name="obj">objet pointer to the link instance</param>
        private void ResetTimerCallback(object obj)
        {
            // Runs on a thread-pool thread, so the ForceReset it calls takes m_lock against
            // concurrent Set and Reset calls.
            ForceReset();
        } 

        #endregion
    }
    #endregion
    #endregion

    #region WebSync management

    /// <summary>
    /// Enum containing all possible synchronization state
    /// </summary>
    public enum SynchronizationStatus
    {
        GearMode,                   //!< Sync by encoder pulses only when is in gear : the sync will be restored 
        NotSynced,                  //!< Sync was NOT done : the web is just stopped or it's too early to have synced the web (not sure)
        InSync,                     //!< Sync is done, we are certain (at reset listing for instance)
        SyncUnsure,                 //!< Sync is mostly done but the electrical signal output is partly restored and can't be sure until (the next reset listing is detected)
        SyncLost             //!< Sync was lost and we run only on encoder pulses, sometimes compensated by the position deviation
    }

    /// <summary>
    /// List of all synchronisation modes
    /// </summary>
    public enum SynchronizationMode
    {
        Disabled = 0,   //!< The synchronisation modle is disabled, the prindoc sequence finished
        Enabled,        //!< The normal sync mode, by ebotron mark and reset 
        Simulation      //!< The sync mode is possiibled by a simulator
    }
    /// <summary>
    /// Snapshot of the synchronisation state passed with DiagnosticInformationChanged; ToString
    /// reports only the direction and the three counters.
    /// </summary>
    public class SyncronisationDiagnostics : EventArgs
    {
        public bool IsBackward;
        public int FeelGoodCounter = 0;
        public int ResetDetected = 0;
        public long GearDetected = 0;
        public long ReelPositionAtLastReset = 0;
        public double WebPosition = 0;
        public double AdjustmentOffset;
        public SynchronizationStatus SyncStatus = SynchronizationStatus.NotSynced;

        public SyncronisationDiagnostics(bool isBackward, int feelGoodCounter, int resetDetected, long gearDetected, long reelPositionAtLastReset, double webPosition, SynchronizationStatus syncStatus, double adjustmentOffset)
        {
            IsBackward = isBackward;
            FeelGoodCounter = feelGoodCounter;
            ResetDetected = resetDetected;
            GearDetected = gearDetected;
            ReelPositionAtLastReset = reelPositionAtLastReset;
            WebPosition = webPosition;
            SyncStatus = syncStatus;
            AdjustmentOffset = adjustmentOffset;
        }
        public override string ToString()
        {
            return string.Format("IsBackward {0} - Feelgood Counter {1} - Reset detection {2} - Gear detection {3}", IsBackward, FeelGoodCounter, ResetDetected, GearDetected);
        }
    }

    /// <summary>
    /// This event is fired by the IWebSync istance when the position of
    /// the web changed or there was an error.
    /// </summary>
    public class WebPositionChangedEventArgs : EventArgs
    {

        #region Constructor and class members
        private double mWebPosition;
        private string mErrorMessage;
        private bool mManualAdjustment;

        /// <summary>
        /// Position, manual flag and error text are fixed at construction and exposed read-only.
        /// </summary>
        public WebPositionChangedEventArgs(double webPosition,
            bool manualAdjustment,
            string errorMessage)
        {
            mWebPosition = webPosition;
            mManualAdjustment = manualAdjustment;
            mErrorMessage = errorMessage;
        }

        #endregion

        /// <summary>
        /// Get the current web position
        /// </summary>
        public double WebPosition
        {
            get { return mWebPosition; }
        }

        /// <summary>
        /// Get the manual adjustment flag. This flag is set
        /// if the web position changed was not a regular update but set
        /// out of sync.
        /// </summary>
        public bool ManualAdjustment
        {
            get { return mManualAdjustment; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage
        {
            get { return mErrorMessage; }
        }
    }
    #endregion
}
