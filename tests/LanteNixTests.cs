/*
 * Runs the built example program under mono on a copy of the sample report, with spaces in the
 * folder and file names, and asks it for a range-only PDF. It then reads the PDF's text with
 * pdftotext and checks that range rows are present and defect rows are not. The quotes around each
 * path keep names with spaces as single arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BRIVONOR.Tests
{
    public class LanteNixTests
    {
        [Fact]
        public void DoReportPassesPathsAndRangeOnlyToPdfReporter()
        {
            // Four levels up from the test output folder is the repository root.
            string root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
            string example = Path.Combine(root, "examples", "LanteNix", "bin", "Debug", "net48", "LanteNixExample.exe");
            string folder = Path.Combine(Path.GetTempPath(), "lantenix test folder");
            Directory.CreateDirectory(folder);
            string report = Path.Combine(folder, "report 001.xml");
            // The copy is overwritten, so reruns work on a fresh file.
            File.Copy(Path.Combine(root, "012_PdfReporter", "sample", "report_001.xml"), report, true);
            string pdf = Path.Combine(folder, "range only.pdf");

            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + example + "\" \"" + report + "\" \"" + pdf + "\" /rangeonly");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // With MONO_IOMAP removed, the child does not inherit Mono's case-insensitive path
            // mapping, so paths must resolve exactly as given.
            start.EnvironmentVariables.Remove("MONO_IOMAP");
            using (Process process = Process.Start(start))
            {
                // Standard output is read to its end before waiting, so a full pipe cannot block
                // the child.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            ProcessStartInfo text = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -");
            text.UseShellExecute = false;
            text.RedirectStandardOutput = true;
            using (Process process = Process.Start(text))
            {
                string content = process.StandardOutput.ReadToEnd();
                Assert.Contains("Defective Range Begin", content);
                // The range-only option leaves out the defect line that a full report would
                // contain.
                Assert.DoesNotContain("Splash - Small", content);
            }
        }
    }
}
