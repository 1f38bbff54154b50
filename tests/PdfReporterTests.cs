/*
 * Tests the report converter as a separate process: it runs under mono from the test output
 * folder, and its PDF is turned into text with pdftotext. The checks cover headings, translation
 * markers, filtering options and exit codes, where 0 means success, 1 means a wrong or missing
 * option with usage printed, and 2 means an unreadable report. Each Convert call writes the same
 * temp PDF, deleting it first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace BRIVONOR.Tests
{
    public class PdfReporterTests
    {
        /// <summary>
        /// The executable and its sample report sit next to the test assembly.
        /// </summary>
        static readonly string BinDir = Path.GetDirectoryName(typeof(PdfReporterTests).Assembly.Location);
        static readonly string Sample = Path.Combine(BinDir, "sample", "report_001.xml");

        /// <summary>Runs PdfReporter.exe as its user does and returns its exit code and output.</summary>
        static int Run(out string output, params string[] args)
        {
            // Each argument is quoted, so values with spaces stay single arguments.
            ProcessStartInfo start = new ProcessStartInfo("mono", "PdfReporter.exe \"" + string.Join("\" \"", args) + "\"");
            start.WorkingDirectory = BinDir;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // MONO_IOMAP=all makes Mono ignore file name case and map Windows-style paths, as the
            // tool's user would expect.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process process = Process.Start(start))
            {
                // Standard output is read before waiting, so a full pipe cannot stall the child.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        static string PdfText(string pdf)
        {
            ProcessStartInfo start = new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string text = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return text;
            }
        }

        static string Convert(params string[] options)
        {
            string pdf = Path.Combine(Path.GetTempPath(), "pdfreporter-test.pdf");
            // Deleting first means an old PDF cannot let the test pass. File.Delete does not throw
            // when the file is missing.
            File.Delete(pdf);
            List<string> args = new List<string> { "/in=" + Sample, "/out=" + pdf };
            args.AddRange(options);
            string output;
            // The exit code must be 0 before the text is read. The console output is not checked
            // here.
            Assert.Equal(0, Run(out output, args.ToArray()));
            return PdfText(pdf);
        }

        [Fact]
        public void ReportBecomesPdfWithEnglishTexts()
        {
            string text = Convert();
            Assert.Contains("PRINT REPORT", text);
            Assert.Contains("Reel Overview", text);
            Assert.Contains("Sensitivity Settings", text);
            Assert.Contains("Defect Classification", text);
            Assert.Contains("Defective Range Begin", text);
            Assert.Contains("No. of defects: 4", text);
            // "??" marks a text with no translation, so none may appear in the PDF.
            Assert.DoesNotContain("??", text);
        }

        [Fact]
        public void LanguageIsMatchedWhateverItsCase()
        {
            // An uppercase language name still matches. Overview-only for reel 2 leaves out the
            // classification section.
            string text = Convert("/language=ENGLISH", "/reel=2", "/overviewonly");
            Assert.Contains("Reel Overview", text);
            Assert.DoesNotContain("Defect Classification", text);
            Assert.DoesNotContain("??", text);
        }

        [Fact]
        public void RangeOnlyLeavesDefectsOut()
        {
            string text = Convert("/rangeonly");
            Assert.Contains("Defective Range Begin", text);
            Assert.DoesNotContain("Splash - Small", text);
        }

        [Theory]
        [InlineData("/bogus")]
        [InlineData("/reel=99999999999")]
        [InlineData("/from=middle")]
        public void WrongOptionPrintsUsageAndExitsOne(string option)
        {
            string output;
            Assert.Equal(1, Run(out output, "/in=" + Sample, "/out=x.pdf", option));
            Assert.Contains("Usage:", output);
        }

        [Fact]
        public void MissingInputOrUnreadableReportIsRefused()
        {
            string output;
            // A missing input option is a usage error (1). An input file that does not exist gives
            // 2 and an ERROR: line.
            Assert.Equal(1, Run(out output, "/out=x.pdf"));
            Assert.Equal(2, Run(out output, "/in=" + Path.Combine(BinDir, "missing.xml"), "/out=x.pdf"));
            Assert.Contains("ERROR:", output);
        }

        [Fact]
        public void ExcludedMasterTakesItsDuplicatesAlong()
        {
            // The range 99 to 100.1 m removes a master defect. Its duplicate at 100.33 m lies
            // outside the range but goes with it, while the defect at 400.00 m stays.
            string text = Convert("/excluderange=99,100.1");
            Assert.DoesNotContain("No. of defects", text);
            Assert.DoesNotContain("100.33 m", text);
            Assert.Contains("400.00 m", text);
        }

        [Fact]
        public void SharkReelTakesTheJobTotalsOfTheLastReelFile()
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdfreporter-shark");
            Directory.CreateDirectory(folder);
            // Changes the device type in the sample, and makes reel 003 alone report 4321 m
            // inspected.
            string xml = File.ReadAllText(Sample).Replace("<Type>LEX</Type>", "<Type>Shark4000</Type>");
            // The files are written out of name order, so the result cannot depend on the order in
            // which they were created.
            foreach (string reel in new[] { "003", "001", "002" })
                File.WriteAllText(Path.Combine(folder, "shark_" + reel + ".xml"),
                    reel == "003" ? xml.Replace("<InspectedLength>2760<", "<InspectedLength>4321<") : xml);
            string pdf = Path.Combine(folder, "reel1.pdf");
            string output;
            Assert.Equal(0, Run(out output, "/in=" + Path.Combine(folder, "shark_001.xml"), "/out=" + pdf));
            // The PDF for reel 001 shows 4321 m, the job total from reel 003, the last file by
            // name.
            Assert.Contains("4321.00 m", PdfText(pdf));
        }
    }
}
