/*
 * Tests the SMT client. TagStream parsing and command building run offline. SmtController's white
 * balance job and the example program run against a server process started with mono on a loopback
 * address. DownloadSettingsForm's validation of edited cells is tested on its own. Window
 * implements ISmtFeedback by appending report messages and the job result to Log, which the tests
 * search after the jobs end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using BRIVONOR.ImageProcessing;
using BRIVONOR.Smt.Client;
using Xunit;

namespace BRIVONOR.Tests
{
    public class SmtClientTests
    {
        /// <summary>
        /// Each word puts its kind in the top three bits over the tag number, so Short | 0x233 is a
        /// one-value tag. Var is followed by a count and that many values, and Cont opens a tag
        /// group with one value.
        /// </summary>
        const ushort Short = 2 << 13, Var = 4 << 13, Cont = 5 << 13;

        [Fact]
        public void TagStreamReadsGroupedTagsAndBuildsCommands()
        {
            // Header, LineLength 2048, bright field LED group with its current 250, six gains, checksum.
            TagStream tags = new TagStream(new ushort[][] { new ushort[] {
                0x706B, 0, 0, 0, 0, Short | 0x233, 2048, Cont | 0x343, 2, Short | 0x345, 250,
                Var | 0x1c0, 6, 201, 202, 203, 204, 205, 206, 0 } });
            // LedTags gives the grouped tags for one illumination; element 0 is the first group's
            // LED current.
            HsiTag brightFieldCurrent = TagStream.LedTags(IlluminationType.BrightField, HsiTag.LedCurrent)[0];

            // The first index selects the stream, here the only one.
            Assert.Equal(2048, tags[0, HsiTag.LineLength]);
            Assert.Equal(250, tags[0, brightFieldCurrent]);
            Assert.Equal(new[] { 201, 202, 203, 204, 205, 206 }, tags.GetVarData(0, HsiTag.ActualGains));
            // The bare LedCurrent tag is absent because the current appears only inside the LED
            // group.
            Assert.False(tags.Exists(0, HsiTag.LedCurrent));

            // Only the changed tag goes into the command, after the six header words.
            tags[0, HsiTag.LineLength] = 1024;
            // With its second argument true the command holds the changed LineLength tag; with
            // false it holds no tag and ends straight after the header with the checksum word.
            Assert.Equal(new ushort[] { 0x4D4B, 0, 0, 0, 0, 0x4B32, Short | 0x233, 1024, 0 }, tags.BuildCommand(true, true)[0]);
            Assert.Equal(new ushort[] { 0x4D4B, 0, 0, 0, 0, 0x4B32, 0 }, tags.BuildCommand(true, false)[0]);
            // A grouped tag gets its group prefix.
            Assert.Equal(new ushort[] { 0x4D4B, 0, 0, 0, 0, 0x4B32, Cont | 0x343, 2, Short | 0x345, 300, 0 },
                TagStream.BuildCommand(brightFieldCurrent, 1, 300));

            // A setting file, as BuildCommandFile writes it, reads back with its tags.
            string file = Path.Combine(Path.GetTempPath(), "tagstream-setting.mk");
            // The argument 10 is written into the file and reads back as the BurnSetting tag.
            File.WriteAllBytes(file, tags.BuildCommandFile(10)[0]);
            TagStream setting = new TagStream(file);
            Assert.Equal(1024, setting[0, HsiTag.LineLength]);
            Assert.Equal(10, setting[0, HsiTag.BurnSetting]);
        }

        class Window : ISmtFeedback
        {
            public readonly StringBuilder Log = new StringBuilder();
            public GuiParams Params = new GuiParams();
            /// <summary>
            /// Hands the controller the Params object each test fills in before running jobs.
            /// </summary>
            public GuiParams GetGuiParams() { return Params; }
            public void EnableAbort(bool enable) { }
            /// <summary>
            /// Messages are appended with no separator, so assertions look for the line ends the
            /// messages carry, such as "ICM1: 300\n".
            /// </summary>
            public void Report(string msg, MessageType type) { Log.Append(msg); }
            public void UserIntervention(string msg) { }
            public void SettingDialog(SystemInfo info) { }
            public bool UpdateSystemInfo(SystemInfo info, bool init) { return false; }
            public void AddImage(BrivonorImage img, int moduloWidth, bool clear) { }
            public void UpdateImage() { }
            public void AddVectors(BrivonorVector[] vectors) { }
            /// <summary>
            /// Appended last, so a successful run makes the log end with "finished".
            /// </summary>
            public void JobFinished(bool success) { Log.Append(success ? "finished" : "failed"); }
        }

        /// <summary>Runs the SMT server on the address, port 8085, while the test runs.</summary>
        static void WithServer(string address, Action test)
        {
            // The server takes its listen address and port 8085 as arguments and runs from the
            // test binaries' folder.
            ProcessStartInfo start = new ProcessStartInfo("mono", "BRIVONOR.Smt.Server.exe " + address + " 8085");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Process server = Process.Start(start);
            // The server's first output line serves as the ready signal; the test starts only
            // after it.
            server.StandardOutput.ReadLine();
            try
            {
                test();
            }
            finally
            {
                // Closing standard input makes the server exit, whether the test passed or threw;
                // the wait is limited to 10 seconds.
                server.StandardInput.Close();
                server.WaitForExit(10000);
            }
        }

        [Fact]
        public void WhiteBalanceRaisesTheLedCurrentsUntilTheGainsReachTheTarget()
        {
            WithServer("127.0.0.3", delegate
            {
                Window window = new Window();
                window.Params.ServerIPs = new[] { "127.0.0.1", "127.0.0.3" };
                window.Params.SelectedServers = new[] { 1 };
                window.Params.IlluminationType = IlluminationType.DarkField;
                window.Params.DesiredLevel = 80;
                SmtController controller = new SmtController(window, 2, Path.Combine(Path.GetTempPath(), "smt-test-hsi.log"));
                controller.Jobs.Add(JobType.WhiteBalance);
                // Runs the queued white balance job; the log is read right after, once the job has
                // ended.
                controller.DoJobs(false);

                string log = window.Log.ToString();
                // Two dark field groups of 300 mA give gains of about 275: the current rises by
                // 2^(75/105) to 493 mA, where the gains average 200.
                Assert.Contains("ICM1: 300\n", log);
                Assert.Contains("ICM1: 493\n", log);
                Assert.Contains("average=200", log);
                Assert.Contains("DarkField White Balance successful", log);
                Assert.EndsWith("finished", log);
            });
        }

        [Fact]
        public void ExampleRunsEveryJobTwiceAgainstOneServer()
        {
            WithServer("127.0.0.2", delegate
            {
                // Four levels up from the test binaries' folder is where the examples folder is
                // found.
                string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
                // The example takes the job names to run as command line arguments.
                ProcessStartInfo start = new ProcessStartInfo("mono", "SmtClientExample.exe WhiteBalance BlackReference ShadingReference " +
                    "Snap DownloadSoftware DownloadSetting CalibrationCopy SystemInfo Diagnostics");
                start.WorkingDirectory = Path.Combine(root, "examples", "SmtClient", "bin", "Debug", "net48");
                start.UseShellExecute = false;
                start.RedirectStandardOutput = true;
                // The second run finds the ICM as the first one left it.
                for (int run = 0; run < 2; run++)
                {
                    string output;
                    using (Process example = Process.Start(start))
                    {
                        // Reading all output before WaitForExit keeps the example from blocking on
                        // a full output pipe.
                        output = example.StandardOutput.ReadToEnd();
                        example.WaitForExit();
                    }
                    Assert.Contains("DarkField White Balance successful", output);
                    Assert.Contains("DarkField BlackAutoShading Reference Acquisition successful", output);
                    Assert.Contains("DarkField Shading Reference Acquisition successful", output);
                    Assert.Contains("Image 'Image': 2048 x 64", output);
                    Assert.Contains("Software Download successful", output);
                    Assert.Contains("DownloadSettingsForm: OK", output);
                    Assert.Contains("Setting Download successful", output);
                    Assert.Contains("DarkField Calibration Values Copy successful", output);
                    Assert.Contains("SystemInfoForm closed by Exit after 5 updates", output);
                    Assert.Contains("Sync IO Diagnostics", output);
                    Assert.DoesNotContain("ICM line length:  8", output);
                }
            });
        }

        [Fact]
        public void SettingDialogPutsBackAValueItCannotRead()
        {
            SystemInfo info = new SystemInfo(1);
            info.IcmName[0] = "ICM1";
            // Vertical resolution 50000 nm shows as 508 dpi.
            info.SettingTags = new TagStream(new ushort[][] { new ushort[] { 0x706B, 0, 0, 0, 0,
                Short | 0x232, 8, Short | 0x233, 2048, Short | 0x223, 4, Short | 0x319, 4096, Short | 0x244, 50000,
                Short | 0x24a, 1000, Short | 0x23a, 0, Var | 0x29e, 5, 1, 2, 3, 1, 200, Var | 0x279, 2, 100, 0, 0 } });
            using (DownloadSettingsForm form = new DownloadSettingsForm(info))
            {
                form.Show();
                // DoEvents lets the shown form lay out and fill its grid before the cells are
                // edited.
                System.Windows.Forms.Application.DoEvents();
                System.Windows.Forms.DataGridView grid = (System.Windows.Forms.DataGridView)form.Controls.Find("mDataGridView", true)[0];
                // Both a zero and an empty entry are rejected: the cell goes back to 508 and the
                // row gets an error text.
                foreach (string text in new[] { "0", "" })
                {
                    grid.CurrentCell = grid[0, 4];
                    grid.BeginEdit(true);
                    grid.EditingControl.Text = text;
                    grid.EndEdit();
                    Assert.Equal(508, Convert.ToInt32(grid[0, 4].Value));
                    Assert.NotEqual("", grid.Rows[4].ErrorText);
                }
            }
        }
    }
}
