/*
 * Drives the rewinder control against a simulated web and IO board and checks which outputs switch
 * and where. The web, board and settings are shared by the whole class and set up once in the
 * static constructor. Report builds an XML report from the example file's header plus generated
 * events, and Rewind synchronises the control on the 1 m marker, moves the web and returns the
 * output records added during that run. Work on the shared board holds the Serial lock, so records
 * from two tests cannot mix. The last test runs the example's script and checks its console
 * output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using BRIVONOR.Lib.Report;
using BRIVONOR.Machine;
using BRIVONOR.Product.Lector.Business;
using BRIVONOR.Product.Lector.Business.RewinderControl;
using Xunit;

namespace BRIVONOR.Tests
{
    public class LectorBusinessTests
    {
        // The output scheduler is one per process and keeps the first web sync it is given.
        static readonly WebSync Web = new WebSync();
        /// <summary>
        /// The board records each output switch with the web position at that moment.
        /// </summary>
        static readonly IoBoard Board = new IoBoard(5, Web);
        static readonly object Serial = new object();

        /// <summary>
        /// Runs before any test, so the settings singleton points at the shared web and board
        /// before any control is created.
        /// </summary>
        static LectorBusinessTests()
        {
            LectorSettings.Instance.LogFilePath = Path.Combine(Path.GetTempPath(), "rewinder-test-log");
            LectorSettings.Instance.WebSync = Web;
            LectorSettings.Instance.MachineIO = Board;
        }

        /// <summary>A report of 60 m with a marker at 1 m to synchronise on and the events given,
        /// as "Defect 10".</summary>
        static ReportDataSource Report(string name, params string[] events)
        {
            string head = File.ReadAllText(Path.Combine(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                "..", "..", "..", "..")), "examples", "LectorBusiness", "rewind.xml"));
            // Keeps the example file up to and including the opening EventList tag, drops its
            // events, and raises the total length from 50 to 60 m.
            head = head.Substring(0, head.IndexOf("<EventList>") + "<EventList>".Length);
            StringBuilder xml = new StringBuilder(head.Replace("<TotalLengthAtEnd>50<", "<TotalLengthAtEnd>60<"));
            int row = 1;
            // Every report starts with ReportStart at 0 and the ManualFlagger marker at 1, then
            // the caller's events, and ends with ReelChange at 60.
            foreach (string e in new[] { "ReportStart 0", "ManualFlagger 1" }.Concat(events).Concat(new[] { "ReelChange 60" }))
            {
                string[] parts = e.Split(' ');
                // DistFromRollEnd is 60 minus the position, so "Defect 10" gives 50. Defect events
                // get a flaw element whose X is row x 200, and other events with a third word get
                // it as Info. Row numbers run 1, 11, 21 and so on.
                xml.AppendFormat("<Event><DistFromJobStart>{0}</DistFromJobStart><DistFromRollEnd>{4}</DistFromRollEnd><Time>2024-01-02T10:00:00</Time><RowNumber>{1}</RowNumber>" +
                    "<State>Active</State><Type>{2}</Type>{3}</Event>", parts[1], row, parts[0], parts[0] != "Defect" ? (parts.Length > 2 ? "<Info>" + parts[2] + "</Info>" : "") :
                    "<Flaw><Type>DD</Type><LaneNumber>1</LaneNumber><ResultDefectTypeID>Splash</ResultDefectTypeID><ResultDefectDimensionID>Small</ResultDefectDimensionID>" +
                    "<RunSensitivity>2</RunSensitivity><PositionInRepeat><X>1</X><Y>1</Y></PositionInRepeat><PositionOnWeb><X>" + (row * 200) + "</X></PositionOnWeb><TotalFlawNumber>1</TotalFlawNumber></Flaw>",
                    60 - double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
                row += 10;
            }
            // These closing tags must match the elements still open in the kept header.
            xml.Append("</EventList></Section></Roll></Sections></Report>");
            string path = Path.Combine(Path.GetTempPath(), name + ".xml");
            File.WriteAllText(path, xml.ToString());
            ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, LectorSettings.Instance);
            // Opens the report with positions counted from the job start.
            source.OpenReport(source.GetReportInfo(path), 1, ReportPositionOrigin.JobStart);
            return source;
        }

        /// <summary>Synchronises on the marker at 1 m, moves the web by the distances given at
        /// 5 m/s and returns what the outputs did, as "Slow set 5.0".</summary>
        static List<string> Rewind(ReportDataSource source, params double[] moves)
        {
            lock (Serial)
            {
                // Each run starts the web from position 0.
                Web.WebPosition = 0;
                RewinderControl control = new RewinderControl(Board, false);
                control.DataSource = source;
                control.EnableSlowSignal(true);
                control.OnSync(true, 1);
                // Only records added after this count belong to this run.
                int before = Board.Records.Count;
                Web.Start();
                foreach (double move in moves)
                    Web.Move(move, 5.0);
                Web.Stop();
                // The 200 ms pause lets switches that are still scheduled reach the board before
                // the records are read.
                System.Threading.Thread.Sleep(200);
                // Start records are dropped, and each other record is formatted like "Stop set
                // 10.0", with its position rounded to one decimal.
                return Board.Records.Skip(before).Where(r => r.Name != "Start")
                    .Select(r => string.Format("{0} {1} {2:f1}", r.Name, r.Set ? "set" : "reset", Math.Round(r.WebPosition, 1))).ToList();
            }
        }

        [Fact]
        public void StopsCloserThanTheMinimumDistanceAreDropped()
        {
            LectorSettings.Instance.DataSourceSettings.MinConsecutiveDefectStop = 2.0;
            try
            {
                List<string> outputs = Rewind(Report("mindistance", "Defect 10", "Defect 11", "Defect 13"), 15);
                // With a 2 m minimum, the stop at 11 is 1 m after 10 and is dropped. The stop at
                // 13 is 3 m after 10 and 2 m after 11, so it stays.
                Assert.Equal(new[] { "Stop set 10.0", "Stop set 13.0" }, outputs.Where(o => o.StartsWith("Stop set")));
            }
            finally
            {
                // Puts back 0.15, the value the other tests run with.
                LectorSettings.Instance.DataSourceSettings.MinConsecutiveDefectStop = 0.15;
            }
        }

        [Fact]
        public void NestedSlowSetKeepsSlowOnUntilTheOuterReset()
        {
            // The range 10-16 sets Slow at 5; the marker at 13 inside it sets and resets it again.
            List<string> outputs = Rewind(Report("nested", "Defect 10", "ManualFlagger 13", "Defect 16"), 18);
            // Exactly one set and one reset: the marker inside the range neither ends Slow early
            // nor sets it a second time.
            Assert.Equal(new[] { "Slow set 5.0", "Slow reset 16.0" }, outputs.Where(o => o.StartsWith("Slow")));
        }

        [Fact]
        public void OutputPassedBeforeABackwardRunDoesNotFireAgain()
        {
            // Back from 12 to 10.5 passes no output, so the stop at 10 stays behind the web.
            List<string> outputs = Rewind(Report("backward", "Defect 10"), 11, -1.5, 3);
            Assert.Equal(new[] { "Stop set 10.0" }, outputs.Where(o => o.StartsWith("Stop set")));
        }

        [Fact]
        public void RewinderKeepsTodaysLogAndDeletesThatOfTheSameDayEarlier()
        {
            DateTime now = DateTime.Now;
            // Log file names carry the day as year-month-day. The earlier file is for the same
            // month and day one year before.
            string today = Path.Combine(LectorSettings.Instance.LogFilePath, "Rewinder_event_" + now.ToString("yyyy-MM-dd") + ".txt");
            string earlier = Path.Combine(LectorSettings.Instance.LogFilePath, "Rewinder_event_" + (now.Year - 1) + now.ToString("-MM-dd") + ".txt");
            Directory.CreateDirectory(LectorSettings.Instance.LogFilePath);
            File.WriteAllText(today, "today");
            File.WriteAllText(earlier, "a year ago");
            lock (Serial)
                new RewinderControl(Board, false);
            Assert.True(File.Exists(today));
            Assert.False(File.Exists(earlier));
        }

        [Fact]
        public void ExampleProbesTheScannerSyncsOnItsCodeAndSwitchesOutputs()
        {
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            string run = Path.Combine(Path.GetTempPath(), "lector-example-run");
            if (Directory.Exists(run))
                Directory.Delete(run, true);
            // The example's run.sh is run with bash from its build folder, with the run folder as
            // its argument.
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "examples", "LectorBusiness", "bin", "Debug", "net48", "run.sh") + "\" \"" + run + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            string output;
            using (Process process = Process.Start(start))
            {
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
            }
            Assert.Contains("Web position moved to 2.000 m by the barcode", output);
            Assert.Contains("output 3 (Slow) set at 15.0", output);
            Assert.Contains("output 4 (Stop) set at 20.0", output);
            // The scanner's error reply is reported through the ErrorReceived handler.
            Assert.Contains("ErrorReceived: ERR00", output);
            // The probe found the scanner, then wrote the line settings of barcodereader.xml.
            Assert.Contains("< RLOCK\n> OK", output);
            Assert.Contains("saved line settings: Baud 19200, DataBits 7, Parity Even, StopBits 1", output);
        }
    }
}
