/*
 * Listens to a barcode reader and matches each scanned code against the Info text of
 * barcode-synchronization events in the current report data source. On a match it moves the web
 * sync to that event's position and raises BarcodeWebPositionChanged. The lookup table is rebuilt
 * whenever DataSource is assigned or the source reports a changed event set. Reader errors are
 * logged and shown to the user, and disposing this object disposes the reader it was given.
 */
using System;
using System.Collections.Generic;

using BRIVONOR.Lib.Basic.Logging;
using BRIVONOR.Lib.Drivers.BarcodeReader;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Localization;
using BRIVONOR.Lib.MachineIO;
using BRIVONOR.Lib.Report;

namespace BRIVONOR.Product.Lector.Business
{
    public class BarcodeWebSynchronization : IDisposable
    {
        public BarcodeWebSynchronization(IBarcodeReader barcodeReader, IExtendedWebSync webSync)
        {
            mDataSource = null;
            // Starts empty, so scans that arrive before DataSource is assigned match nothing and
            // are ignored.
            mBarcodeEvents = new Dictionary<string, ReportEvent>();

            mBarcodeReader = barcodeReader;
            mWebSync = webSync;

            mBarcodeReader.DataReceived += EH_BarcodeReader_DataReceived;
            mBarcodeReader.ErrorReceived += EH_BarcodeReader_ErrorReceived;
        }

        ~BarcodeWebSynchronization()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The reader is disposed only on an explicit Dispose call; the finalizer path passes
            // false and releases nothing.
            if (disposing)
            {
                mBarcodeReader.Dispose();
            }
        }

        /// <summary>
        /// An ObjectDisposedException from a reader that was already disposed is swallowed, so the
        /// call then simply does nothing.
        /// </summary>
        public static void OnBarcodeReaderConfigured(IBarcodeReader barcodeReader)
        {
            try
            {
                barcodeReader.Connect();
                barcodeReader.ReaderOn();
            }
            catch (ObjectDisposedException)
            {
            }
        }

        public ReportDataSource DataSource
        {
            get { return mDataSource; }

            set
            {
                // The handler is detached from the old source before the new one is attached, so
                // only the current source can trigger a rebuild. The table is then rebuilt at
                // once, or just cleared if the new value is null.
                if (mDataSource != null)
                    mDataSource.EventSetChanged -= EH_DataSource_EventSetChanged;

                mDataSource = value;

                if (mDataSource != null)
                    mDataSource.EventSetChanged += EH_DataSource_EventSetChanged;

                OnDataSourceEventSetChanged();
            }
        }

        public event EventHandler<EventArgs> BarcodeWebPositionChanged;

        private void EH_DataSource_EventSetChanged(object sender, EventArgs e)
        {
            OnDataSourceEventSetChanged();
        }

        private void OnDataSourceEventSetChanged()
        {
            mBarcodeEvents.Clear();

            if (mDataSource == null)
                return;

            foreach (ReportEvent eventi in mDataSource.GetAllEvents())
            {
                if (eventi.Type == ReportEventType.BarcodeSynchronization)
                {
                    // Indexer assignment means that when two events share the same Info, the later
                    // one wins instead of throwing.
                    mBarcodeEvents[eventi.Info] = eventi;
                }
            }
        }
        
        private void EH_BarcodeReader_DataReceived(object sender, BarcodeReaderDataReceivedEventArgs e)
        {
            ReportEvent eventi;
            // Because the table is cleared whenever the source becomes null, a match here implies
            // mDataSource is non-null.
            if (mBarcodeEvents.TryGetValue(e.Data, out eventi))
            {
                double webPosition;
                
                if (mDataSource.PositionOrigin == ReportPositionOrigin.JobStart)
                    webPosition = eventi.DistanceFromJobStart;
                else
                    webPosition = eventi.DistanceFromReelEnd;

                // The position is set before the event is raised, so handlers read the new value.
                mWebSync.WebPosition = webPosition;

                if (BarcodeWebPositionChanged != null)
                    BarcodeWebPositionChanged(this, new EventArgs());
            }            
        }

        private void EH_BarcodeReader_ErrorReceived(object sender, BarcodeReaderErrorReceivedEventArgs e)
        {
            sLog.Write(LogLevel.Error, e.Message);
            MessageBox.Show(Language.Instance["Error accessing the barcode reader: "] + e.Message,
                Language.Instance["Barcode Reader"], System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);
        }
        
        private static readonly LogWriter sLog = LogSource.GetWriter(typeof(BarcodeWebSynchronization));

        private IBarcodeReader mBarcodeReader;
        private IExtendedWebSync mWebSync;
        private ReportDataSource mDataSource;
        private IDictionary<string, ReportEvent> mBarcodeEvents;
    }

}
