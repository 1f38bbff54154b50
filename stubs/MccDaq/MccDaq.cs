// Stand-in for the Measurement Computing Universal Library (MccDaq), outside code that cannot be
// had here, with the counter board it drives: a PCI-CTR05 (AM9513 counters) as board number 1,
// wired to a simulated web. The encoder gives EncoderClocksPerSecond clocks a second and the print
// gives a format pulse every FormatLength clocks; counter 2 counts the encoder clocks and hands its
// terminal counts to counter 3 (the high word), counter 5 counts the format pulses, and both edges
// of a format pulse raise the external interrupt. The digital inputs read 0 (the IO board is
// connected). Only the members the counter board wrapper calls are here.
using System;
using System.Diagnostics;
using System.Threading;

namespace MccDaq
{
    public enum ErrorReporting { DontPrint }
    public enum ErrorHandling { DontStop }
    public enum CounterSource { TcPrevCtr, CtrInput1, CtrInput2, CtrInput5 }
    public enum GateControl { NoGate, AlLGate }
    public enum CountEdge { PositiveEdge }
    public enum OptionState { Disabled }
    public enum Reload { LoadReg }
    public enum RecycleMode { Recycle }
    public enum BCDMode { Disabled }
    public enum CountDirection { CountUp }
    public enum C9513OutputControl { AlwaysLow }
    public enum DigitalPortType { AuxPort, FirstPortA }
    public enum DigitalPortDirection { DigitalOut }
    public enum DigitalLogicState { Low, High }
    public enum CounterRegister { LoadReg2, LoadReg3, LoadReg5 }
    public enum EventType { OnExternalInterrupt = 0x20, AllEventTypes = 0xffff }

    public delegate void EventCallback(int boardNum, EventType eventType, uint eventData, IntPtr userData);

    public class ErrorInfo
    {
        public enum ErrorCode { NoErrors = 0, BadBoard = 1, BadCounter = 40 }

        public ErrorInfo(ErrorCode value, string message)
        {
            Value = value;
            Message = message;
        }

        public ErrorCode Value { get; private set; }
        public string Message { get; private set; }

        internal static readonly ErrorInfo None = new ErrorInfo(ErrorCode.NoErrors, "No error has occurred.");
    }

    public static class MccService
    {
        internal const int BoardNumber = 1;

        public static ErrorInfo ErrHandling(ErrorReporting reporting, ErrorHandling handling)
        {
            return ErrorInfo.None;
        }

        public static ErrorInfo GetBoardName(int boardNum, ref string name)
        {
            name = boardNum == BoardNumber ? "PCI-CTR05" : string.Empty;
            return ErrorInfo.None;
        }
    }

    public class MccBoard
    {
        public const double EncoderClocksPerSecond = 200000;
        public const long FormatLength = 25000;

        static readonly Stopwatch sWeb = Stopwatch.StartNew();

        readonly int mBoardNum;
        long mEncoderOrigin, mFormatOrigin;
        Thread mInterrupts;

        public MccBoard(int boardNum)
        {
            mBoardNum = boardNum;
        }

        static long EncoderClocks
        {
            get { return (long)(sWeb.Elapsed.TotalSeconds * EncoderClocksPerSecond); }
        }

        ErrorInfo Check(int counter)
        {
            if (mBoardNum != MccService.BoardNumber)
                return new ErrorInfo(ErrorInfo.ErrorCode.BadBoard, "Invalid board number.");
            if (counter < 1 || counter > 5)
                return new ErrorInfo(ErrorInfo.ErrorCode.BadCounter, "Invalid counter number.");
            return ErrorInfo.None;
        }

        public ErrorInfo C9513Init(int chipNum, int foutDivider, CounterSource foutSource, int compare1, int compare2, int timeOfDay)
        {
            return Check(chipNum);
        }

        public ErrorInfo C9513Config(int counterNum, GateControl gateControl, CountEdge counterEdge, CounterSource countSource,
            OptionState specialGate, Reload reload, RecycleMode recycleMode, BCDMode bcdMode, CountDirection countDirection,
            C9513OutputControl outputControl)
        {
            return Check(counterNum);
        }

        public ErrorInfo DConfigPort(DigitalPortType portType, DigitalPortDirection direction)
        {
            return Check(1);
        }

        public ErrorInfo DOut(DigitalPortType portType, ushort dataValue)
        {
            return Check(1);
        }

        public ErrorInfo DBitOut(DigitalPortType portType, int bitNum, DigitalLogicState bitValue)
        {
            return Check(1);
        }

        public ErrorInfo DIn(DigitalPortType portType, out ushort dataValue)
        {
            dataValue = 0;
            return Check(1);
        }

        public ErrorInfo CLoad(CounterRegister regNum, int loadValue)
        {
            if (regNum == CounterRegister.LoadReg5)
                mFormatOrigin = EncoderClocks;
            else
                mEncoderOrigin = EncoderClocks;
            return Check(1);
        }

        /// <summary>Counters are 16 bits wide; counter 3 counts the overflows of counter 2.</summary>
        public ErrorInfo CIn32(int counterNum, out int count)
        {
            long clocks = EncoderClocks;
            switch (counterNum)
            {
                case 2: count = (int)((clocks - mEncoderOrigin) & 0xffff); break;
                case 3: count = (int)(((clocks - mEncoderOrigin) >> 16) & 0xffff); break;
                case 5: count = (int)(((clocks - mFormatOrigin) / FormatLength) & 0xffff); break;
                default: count = 0; break;
            }
            return Check(counterNum);
        }

        public ErrorInfo EnableEvent(EventType eventType, int count, EventCallback callback, IntPtr userData)
        {
            Thread interrupts = new Thread(delegate()
            {
                // Both edges of each format pulse, the rising one a format apart, the falling one
                // half a format later.
                uint interruptCount = 0;
                long edge = (EncoderClocks / FormatLength + 1) * FormatLength;
                while (mInterrupts == Thread.CurrentThread)
                {
                    long wait = (long)((edge - EncoderClocks) * 1000 / EncoderClocksPerSecond);
                    if (wait > 2)
                        Thread.Sleep((int)wait - 2);
                    while (EncoderClocks < edge)
                        Thread.SpinWait(20);
                    callback(mBoardNum, eventType, interruptCount++, userData);
                    edge += FormatLength / 2;
                }
            });
            interrupts.IsBackground = true;
            mInterrupts = interrupts;
            interrupts.Start();
            return Check(1);
        }

        public ErrorInfo DisableEvent(EventType eventType)
        {
            mInterrupts = null;
            return Check(1);
        }
    }
}
