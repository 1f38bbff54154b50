// Example of the Lector business library (010) with the barcode reader (005) and the machine IO
// (008): it does a caller's part. It hands the web sync and the IO board stand-ins to the
// settings, creates the barcode reader from its configuration file, synchronises the web on a
// scanned code, and lets the rewinder control switch its outputs while the web moves.
//
// usage: LectorBusinessExample.exe REPORT BARCODE-READER-CONFIG LOG-FOLDER
using System;
using System.IO;
using System.Threading;
using BRIVONOR.Lib.Drivers.BarcodeReader;
using BRIVONOR.Lib.Report;
using BRIVONOR.Machine;
using BRIVONOR.Product.Lector.Business;
using BRIVONOR.Product.Lector.Business.RewinderControl;

static class Program
{
    static void Main(string[] args)
    {
        // Settings: settings.xml is read on first use, then the caller hands in the devices.
        LectorSettings settings = LectorSettings.Instance;
        Console.WriteLine("settings.xml read: log files in '{0}', barcode reader {1}", settings.LogFilePath, settings.BarcodeReaderType);
        WebSync web = new WebSync();
        settings.WebSync = web;
        IoBoard board = new IoBoard(5, web);
        settings.MachineIO = board;
        settings.LogFilePath = Path.GetFullPath(args[2]);
        settings.BarcodeReaderType = BarcodeReaderType.KeyenceBL130Serial;
        settings.Save();
        Console.WriteLine("settings.xml written");

        RewinderSettings rewinder = settings.RewinderSettings;
        foreach (RewinderSignal signal in rewinder.Signals)
        {
            Console.WriteLine("rewinderSettings.xml: signal {0} on output {1}", signal.Name, signal.Output);
        }
        rewinder.Save();

        foreach (string mark in MarkDefinitions.Instance.DefinitionList)
        {
            Console.WriteLine("MarkDefinitions.ini: {0}, Syncmode {1}", mark, MarkDefinitions.Instance.IniFile.IniReadValue(mark, "Syncmode"));
        }

        // The report that is rewound.
        ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, settings);
        source.OpenReport(source.GetReportInfo(Path.GetFullPath(args[0])), 1, ReportPositionOrigin.JobStart);

        // The barcode reader configures itself in the background, then is switched on.
        ManualResetEvent configured = new ManualResetEvent(false);
        IBarcodeReader reader = BarcodeReaderFactory.CreateBarcodeReader(BarcodeReaderType.KeyenceBL130Serial, args[1],
            delegate(IBarcodeReader configuredReader, string errorMessage)
            {
                if (configuredReader == null)
                {
                    Console.WriteLine("Barcode reader not configured: {0}", errorMessage);
                    Environment.Exit(1);
                }
                Console.WriteLine("Barcode reader configured on {0}, switching it on", ((KeyenceBL130Serial)configuredReader).SerialPort.PortName);
                BarcodeWebSynchronization.OnBarcodeReaderConfigured(configuredReader);
                configured.Set();
            });
        reader.DataReceived += (sender, e) => Console.WriteLine("Scanned: {0}", e.Data);
        reader.ErrorReceived += (sender, e) => Console.WriteLine("ErrorReceived: {0}", e.Message);
        settings.BarcodeReader = reader;

        ManualResetEvent synchronised = new ManualResetEvent(false);
        BarcodeWebSynchronization barcodeSync = new BarcodeWebSynchronization(reader, web);
        barcodeSync.DataSource = source;
        barcodeSync.BarcodeWebPositionChanged += delegate
        {
            Console.WriteLine("Web position moved to {0:f3} m by the barcode", web.WebPosition);
            synchronised.Set();
        };
        configured.WaitOne();
        if (!synchronised.WaitOne(TimeSpan.FromSeconds(20)))
        {
            Console.WriteLine("No scanned code matched a barcode event");
        }

        // The rewinder switches its outputs at the positions of the report's events.
        board.Switched += (record, e) => Console.WriteLine(record);
        RewinderControl control = new RewinderControl(board, false);
        control.DataSource = source;
        control.EnableSlowSignal(true);
        ReportEvent syncEvent = control.OnSync(true, 1);
        Console.WriteLine("Synchronised on {0} at {1:f3} m", syncEvent.Type, web.WebPosition);

        web.Start();
        control.OnStart();
        web.Move(36.0, 10.0);
        Console.WriteLine("Web runs back 3 m and forward again");
        web.Move(-3.0, 10.0);
        web.Move(10.0, 10.0);
        control.OnStop();
        web.Stop();
        Thread.Sleep(500);

        // A command that the scanner lacks is answered with an error.
        Console.WriteLine("Asking the scanner for a command it does not know");
        ((KeyenceBL130Serial)reader).SerialPort.WriteLine("BRV");
        Thread.Sleep(1500);
        Console.WriteLine("Done");
        Environment.Exit(0);
    }
}
