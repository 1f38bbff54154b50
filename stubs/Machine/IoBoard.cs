// Stand-in for the IO board that the rewinder's signals are wired to (IMachineIO). Each of its
// outputs records when its line goes on and off, with the time and the web position the web
// sync reports at that moment.
using System;
using System.Collections.Generic;
using BRIVONOR.Lib.MachineIO;

namespace BRIVONOR.Machine
{
    public class OutputRecord
    {
        public uint Output;
        public string Name;
        public bool Set;
        public double WebPosition;
        public DateTime Time;

        public override string ToString()
        {
            return string.Format("{0:HH:mm:ss.fff} output {1} ({2}) {3} at {4:f3} m",
                Time, Output + 1, Name, Set ? "set" : "reset", WebPosition);
        }
    }

    public class IoBoard : IMachineIO
    {
        private readonly BoardOutput[] mOutputs;
        private readonly IWebSync mWebSync;
        private readonly List<OutputRecord> mRecords = new List<OutputRecord>();

        public IoBoard(uint numberOfOutputs, IWebSync webSync)
        {
            mWebSync = webSync;
            mOutputs = new BoardOutput[numberOfOutputs];
            for (uint i = 0; i < numberOfOutputs; i++)
            {
                mOutputs[i] = new BoardOutput(this, i);
            }
        }

        public event EventHandler<EventArgs> Switched;

        public IOutput GetOutput(uint outputNumber)
        {
            return mOutputs[outputNumber];
        }

        public uint NumberOfOutputs
        {
            get { return (uint)mOutputs.Length; }
        }

        public List<OutputRecord> Records
        {
            get { lock (mRecords) return new List<OutputRecord>(mRecords); }
        }

        private void Record(BoardOutput output, bool set)
        {
            OutputRecord record = new OutputRecord();
            record.Output = output.Number;
            record.Name = output.Name;
            record.Set = set;
            record.WebPosition = mWebSync.WebPosition;
            record.Time = DateTime.Now;
            lock (mRecords)
            {
                mRecords.Add(record);
            }
            if (Switched != null)
            {
                Switched(record, EventArgs.Empty);
            }
        }

        private class BoardOutput : Output
        {
            private readonly IoBoard mBoard;
            private bool mOn;

            public BoardOutput(IoBoard board, uint number)
            {
                mBoard = board;
                Number = number;
            }

            public uint Number { get; private set; }

            // Only a change of the line is recorded; setting a line that is on, or resetting one
            // that is off, leaves it as it is.
            protected override void SetOutput()
            {
                if (!mOn)
                {
                    mOn = true;
                    mBoard.Record(this, true);
                }
            }

            protected override void ResetOutput()
            {
                if (mOn)
                {
                    mOn = false;
                    mBoard.Record(this, false);
                }
            }
        }
    }
}
