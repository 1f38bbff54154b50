/*
 * Drives a measurement board with 9513-style counters: Init configures three counters and an
 * output port, the other members read or write that board under a lock, and a format measurement
 * collects encoder-count differences from an external interrupt callback. Counter 3 counts
 * terminal counts of counter 2, so the pair reads as one 32-bit value. StartFormatMeasurement
 * zeroes the counters and enables the callback, OnFormatPulse fills the shared array, and
 * StopFormatMeasurement trims it to the entries filled. Until Init succeeds, every member is a
 * no-op or returns 0.
 */
using System;
using System.Text;
using MccDaq;

namespace BRIVONOR.Smt.Client
{
    public static class CounterBoard
    {
        /// <summary>
        /// Stays null until Init finishes without error, so other members can test it to see
        /// whether the board is usable; it is also the lock object shared with the interrupt
        /// callback.
        /// </summary>
        static MccBoard sBoard = null;
        const int LINE_VALID_CTR = 2;
        const int ENCODER_CTR = 3;
        const int LINE_CTR = 5;

        /// <summary>
        /// Held in a static field so the delegate passed to EnableEvent is not collected while the
        /// driver can still call it.
        /// </summary>
        static EventCallback sFormatPulseCallback = new EventCallback(OnFormatPulse);
        static int sIndex = 0;
        static int[] sFormatLenEncClk = null;
        static int sLastEncoderCount = 0;
        static int sLastInterruptCount = 0;

        public static void Init(int boardnum)
        {
            sBoard = null;
            // Makes driver calls return their error instead of printing or stopping; Check turns
            // each error into an exception.
            MccService.ErrHandling(ErrorReporting.DontPrint, ErrorHandling.DontStop);

            MccBoard board = new MccBoard(boardnum);
            Check(board.C9513Init(1, 0, CounterSource.CtrInput1, 0, 0, 0));
            Check(board.DConfigPort(DigitalPortType.FirstPortA, DigitalPortDirection.DigitalOut));
            Check(board.DOut(DigitalPortType.FirstPortA, 0));

            // Counter 2 counts input 2 edges and recycles, acting as the low 16 bits of the pair
            // read by ReadCounterLong.
            Check(board.C9513Config(LINE_VALID_CTR, GateControl.AlLGate, CountEdge.PositiveEdge, CounterSource.CtrInput2, OptionState.Disabled, Reload.LoadReg, RecycleMode.Recycle, BCDMode.Disabled, CountDirection.CountUp, C9513OutputControl.AlwaysLow));
            // Counter 3 has no gate and counts terminal counts of counter 2, so it becomes the
            // high word.
            Check(board.C9513Config(ENCODER_CTR, GateControl.NoGate, CountEdge.PositiveEdge, CounterSource.TcPrevCtr, OptionState.Disabled, Reload.LoadReg, RecycleMode.Recycle, BCDMode.Disabled, CountDirection.CountUp, C9513OutputControl.AlwaysLow));
            Check(board.C9513Config(LINE_CTR, GateControl.AlLGate, CountEdge.PositiveEdge, CounterSource.CtrInput5, OptionState.Disabled, Reload.LoadReg, RecycleMode.Recycle, BCDMode.Disabled, CountDirection.CountUp, C9513OutputControl.AlwaysLow));
            
            // Assigned only after every call succeeded; a throw above leaves sBoard null.
            sBoard = board;
        }

        /// <summary>
        /// Encoder clock counts measured per format.
        /// </summary>
        public static int[] FormatLenEncClk { get { return sFormatLenEncClk; } }

        public static bool FrameCounterReset
        {
            set
            {
                // Setting this before Init silently does nothing.
                if (sBoard == null)
                { return; }

                lock (sBoard)
                {
                    Check(sBoard.DBitOut(DigitalPortType.FirstPortA, 0, value ? DigitalLogicState.High : DigitalLogicState.Low));
                }
            }
        }

        public static int DigitalInput
        {
            get
            {
                if (sBoard == null) { return 0; }
                ushort value;
                lock (sBoard)
                {
                    Check(sBoard.DIn(DigitalPortType.AuxPort, out value));
                    return value;
                }
            }
        }

        public static int FindBoard(string name)
        {
            // Scans board numbers 0 to 99 and returns the first whose name equals name exactly, or
            // -1.
            for (int i = 0; i < 100; ++i)
            {
                string text = string.Empty;
                MccService.GetBoardName(i, ref text);
                if (text.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        #region Low level methods

        public static int ReadCounter(int counter)
        {
            if (sBoard == null) { return 0; }
            int value;
            lock (sBoard)
            {
                Check(sBoard.CIn32(counter, out value));
                return value;
            }
        }

        /// <summary>
        /// Reads counter and counter+1 as one 32-bit value, with counter+1 as the high word.
        /// </summary>
        public static int ReadCounterLong(int counter)
        {
            if (sBoard == null) { return 0; }
            int lo, hi1, hi2;
            lock (sBoard)
            {
                Check(sBoard.CIn32(counter + 1, out hi1)); // read high word first
                Check(sBoard.CIn32(counter, out lo));      // read low word
                Check(sBoard.CIn32(counter + 1, out hi2)); // read high word again
                // A low word below 0x8000 means a wrap may have happened just before it was read,
                // so the second high read is used; otherwise a wrap can only have come after, so
                // the first. Example: hi1=3, lo=5, hi2=4 gives (4<<16)+5 = 262149.
                if (lo < 0x8000)
                {
                    return (hi2 << 16) + lo;      // high word was correct
                }
                else
                {
                    return (hi1 << 16) + lo;      // high word was increased by low counter -> use old value
                }
            }
        }

        #endregion // Low level methods

        #region Format length measurement with timer interrupt

        public static void StartFormatMeasurement(int formats)
        {
            if (sBoard == null) { sFormatLenEncClk = null; return; }
            lock (sBoard)
            {
                // -1 makes the first interrupt count, usually 0, look consecutive instead of like
                // a break; with no encoder count yet, the first format is measured from the first
                // boundary.
                sLastInterruptCount = -1;
                sLastEncoderCount = -1;
                sIndex = 0;
                sFormatLenEncClk = new int[formats];
                // Zeroes the load registers of the three configured counters before interrupts
                // start.
                Check(sBoard.CLoad(CounterRegister.LoadReg2, 0));
                Check(sBoard.CLoad(CounterRegister.LoadReg3, 0));
                Check(sBoard.CLoad(CounterRegister.LoadReg5, 0));
                Check(sBoard.EnableEvent(EventType.OnExternalInterrupt, 0, sFormatPulseCallback, IntPtr.Zero));
            }
        }

        public static void StopFormatMeasurement()
        {
            if (sBoard == null) { return; }
            lock (sBoard)
            {
                // Disables every event type, not only the external interrupt.
                sBoard.DisableEvent(EventType.AllEventTypes);
                if (sFormatLenEncClk == null)
                { return; }
                
                // Keeps only the sIndex entries actually written.
                Array.Resize<int>(ref sFormatLenEncClk, sIndex);
            }
        }

        static void OnFormatPulse(int boardnum, EventType et, uint interruptCount, IntPtr pUserData)
        {
            lock (sBoard)
            {
                try
                {
                    int encoderCount = ReadCounterLong(LINE_VALID_CTR);
                    // A difference above 1 means interrupts were skipped, so the previous encoder
                    // count is discarded and the next even interrupt only sets a new start.
                    int lastIntCount = (int)interruptCount - sLastInterruptCount;
                    sLastInterruptCount = (int)interruptCount;
                    if (lastIntCount > 1)
                    { // there was a measured format break
                        sLastEncoderCount = -1;
                        return;
                    }

                    // Only even counts close a format; with counts 0, 2, 4 and encoder values 100,
                    // 350, 600 the array gets 250, 250.
                    if ((interruptCount & 1) == 1)
                    { return; } // only consider even interrupt counts
                    // Extra formats beyond the requested length are dropped, not stored.
                    if (sLastEncoderCount >= 0 && sIndex < sFormatLenEncClk.Length)
                    {
                        sFormatLenEncClk[sIndex++] = encoderCount - sLastEncoderCount;
                    }
                    sLastEncoderCount = encoderCount;
                }
                catch
                { }
            }
        }

        #endregion // Format length measurement with timer interrupt

        /// <summary>
        /// Throws a plain Exception carrying the driver message for any result other than NoErrors.
        /// </summary>
        static void Check(ErrorInfo e)
        {
            if (e.Value != ErrorInfo.ErrorCode.NoErrors)
            { throw new Exception(e.Message); }
        }

    }
}
