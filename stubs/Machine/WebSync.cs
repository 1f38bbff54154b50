// Stand-in for the encoder and print-mark sensor of the web sync (IExtendedWebSync). The web
// moves when Move is called: the encoder counts one edge per EncoderResolution metres, the mark
// sensor sees a mark every DefaultRepeatLength metres, and after each step of 1 cm the
// diagnostics and the web position are reported as the device reports them.
using System;
using System.Threading;
using BRIVONOR.Lib.MachineIO;

namespace BRIVONOR.Machine
{
    public class WebSync : IExtendedWebSync
    {
        private const double Step = 0.01;

        private readonly object mLock = new object();
        private double mWebPosition;
        private long mGear;
        private double mTravel;
        private int mResets;
        private long mGearAtLastReset;
        private bool mRunning;

        public WebSync()
        {
            EncoderResolution = 0.0001;
            DefaultRepeatLength = 1.0;
            WebPositionEventPeriod = TimeSpan.FromMilliseconds(100);
            SyncStatus = SynchronizationStatus.NotSynced;
        }

        public bool Ready
        {
            get { return true; }
        }

        public SynchronizationStatus SyncStatus { get; set; }

        public double AdjustmentOffset { get; set; }

        public double EncoderResolution { get; set; }

        public TimeSpan WebPositionEventPeriod { get; set; }

        public string ErrorMessage
        {
            get { return ""; }
        }

        public bool InverseEncoderDirection { get; set; }

        public int SyncMarkMode { get; set; }

        public double DefaultRepeatLength { get; set; }

        public double WebPosition
        {
            get { lock (mLock) return mWebPosition; }
            set
            {
                lock (mLock)
                {
                    mWebPosition = value;
                }
                if (WebPositionChanged != null)
                {
                    WebPositionChanged(this, new WebPositionChangedEventArgs(value, true, ErrorMessage));
                }
            }
        }

        public WebPositionChangedEventArgs CurrentPositionInformation
        {
            get { return new WebPositionChangedEventArgs(WebPosition, false, ErrorMessage); }
        }

        public event EventHandler<WebPositionChangedEventArgs> WebPositionChanged;

        public event EventHandler<SyncronisationDiagnostics> DiagnosticInformationChanged;

        public void Start()
        {
            mRunning = true;
        }

        public void Stop()
        {
            mRunning = false;
        }

        public void CounterReset()
        {
            lock (mLock)
            {
                mGear = 0;
                mTravel = 0;
                mResets = 0;
                mGearAtLastReset = 0;
            }
        }

        /// <summary>
        /// Moves the web by the distance in metres, backwards if it is negative, at the speed in
        /// metres per second; a speed of 0 moves it at once.
        /// </summary>
        public void Move(double distance, double speed)
        {
            double direction = Math.Sign(distance);
            for (double left = Math.Abs(distance); left > 1e-9 && mRunning; left -= Step)
            {
                double step = direction * Math.Min(Step, left);
                SyncronisationDiagnostics diagnostics;
                lock (mLock)
                {
                    long edges = (long)Math.Round(step / EncoderResolution);
                    mGear += edges;
                    mWebPosition += edges * EncoderResolution;
                    // A mark passes the sensor each time the travelled length crosses a multiple
                    // of the repeat length, in either direction.
                    double travel = mTravel + edges * EncoderResolution;
                    if (DefaultRepeatLength > 0 &&
                        Math.Floor(travel / DefaultRepeatLength) != Math.Floor(mTravel / DefaultRepeatLength))
                    {
                        mResets++;
                        mGearAtLastReset = mGear;
                    }
                    mTravel = travel;
                    diagnostics = new SyncronisationDiagnostics(direction < 0, 0, mResets, mGear,
                        mGearAtLastReset, mWebPosition, SyncStatus, AdjustmentOffset);
                }
                if (DiagnosticInformationChanged != null)
                {
                    DiagnosticInformationChanged(this, diagnostics);
                }
                if (WebPositionChanged != null)
                {
                    WebPositionChanged(this, new WebPositionChangedEventArgs(diagnostics.WebPosition, false, ErrorMessage));
                }
                if (speed > 0)
                {
                    Thread.Sleep(TimeSpan.FromSeconds(Math.Abs(step) / speed));
                }
            }
        }
    }
}
