/*
 * Converts an XML inspection report into a PDF from the command line. Main first selects a default
 * language and saves the shared settings, then ParseArguments fills the static option fields, and
 * Run reads those fields to open the report. Run then hides excluded events, configures the PDF
 * sections and writes the file. ParseArguments must succeed before Run is called, because Run
 * reads the same static state and checks nothing again. Every path out of Main returns one of the
 * three exit codes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using BRIVONOR.Lib.Report;
using BRIVONOR.Lib.Export.Pdf;
using BRIVONOR.Lib.Gui;
using BRIVONOR.Lib.Gui.Localization;
using BRIVONOR.Product.Lector.Business;

namespace PdfReporter
{
    /// <summary>
    /// A closed interval of report positions used by /excluderange; an omitted bound is stored as
    /// negative or positive infinity, so the interval is open on that side.
    /// </summary>
    struct Range
    {
        public double from;
        public double to;

        public Range(double from, double to)
        {
            this.from = from;
            this.to = to;
        }
    }

    class Program
    {
        /// <summary>
        /// Process exit codes returned by Main: 0 on success, 1 for a missing or invalid argument,
        /// and 2 when any exception escapes report generation.
        /// </summary>
        private const int EXIT_CODE_OK = 0;
        private const int EXIT_CODE_ARGUMENT_ERROR = 1;
        private const int EXIT_CODE_OPERATION_FAILED = 2;

        /// <summary>
        /// Set only by /in= and /out=; ParseArguments rejects the command line when either is still
        /// null after the loop.
        /// </summary>
        static string sInputPath = null;
        static string sOutputPath = null;
        /// <summary>
        /// No initializer here; ParseArguments sets it to true before parsing, and /from=reelend is
        /// the only way to clear it.
        /// </summary>
        static bool sFromJobStart;
        /// <summary>
        /// Zero means no reel was requested, and Run then chooses one from the report;
        /// ParseArguments rejects negative values.
        /// </summary>
        static int sReelNumber = 0;
        static bool sRangeOnly = false;
        static bool sOverviewOnly = false;
        static bool sCompact = false;
        /// <summary>
        /// Set to true by ParseArguments before parsing and cleared only by /unit=imperial; Run
        /// copies it into the shared settings.
        /// </summary>
        static bool sMetricUnits;

        /// <summary>
        /// One entry per /excluderange argument, in command-line order; repeated arguments
        /// accumulate instead of replacing each other.
        /// </summary>
        static List<Range> sExcludeRanges = new List<Range>();
                
        static int Main(string[] args)
        {
            int exitCode = 0;

            // This runs before parsing, so a /language argument overrides the default chosen here,
            // and ShowUsage can mark that default.
            InitLanguages();

            // Load and save configuration once to make sure file exists
            // (so that it can be edited later on)
            LectorSettings.Instance.Save();

            // With no arguments at all, the usage text is shown and the argument-error code is
            // returned without touching the report.
            if (args.Length == 0)
            {
                ShowUsage();
                return EXIT_CODE_ARGUMENT_ERROR;
            }
            else if ((exitCode = ParseArguments(args)) != EXIT_CODE_OK)
            {
                // ParseArguments returns only the OK or argument-error code, so this branch always
                // shows usage and exits with 1.
                ShowUsage();
                return exitCode;
            }

            // Run does all report work and turns any exception into the operation-failed code.
            exitCode = Run();

            return exitCode;
        }

        /// <summary>
        /// Writes the help text to the console; the language list is read from Language.Instance at
        /// call time, so it reflects whatever InitLanguages or /language selected.
        /// </summary>
        static void ShowUsage()
        {
            System.Console.WriteLine("-------------------------------------------------------------------------------");
            Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Only Major, Minor and Build of the assembly version are printed; Revision is left
            // out.
            System.Console.WriteLine("  PDF Reporter V" + assemblyVersion.Major + "." + assemblyVersion.Minor + "." + assemblyVersion.Build + "                           Sample Vendor Ltd (2010)");
            System.Console.WriteLine("-------------------------------------------------------------------------------");
            System.Console.WriteLine("");
            System.Console.WriteLine("  Usage:");
            System.Console.WriteLine();
            System.Console.WriteLine("    PdfReporter.exe /in=<path>                 (MANDATORY)");
            System.Console.WriteLine("                    /out=<path>                (MANDATORY)");
            System.Console.WriteLine("                    /language=<lang>           (OPTIONAL)");
            System.Console.WriteLine("                    /from=(jobstart | reelend) (OPTIONAL)");
            System.Console.WriteLine("                    /reel=<reel>               (OPTIONAL)");
            System.Console.WriteLine("                    /rangeonly                 (OPTIONAL)");
            System.Console.WriteLine("                    /overviewonly              (OPTIONAL)");
            System.Console.WriteLine("                    /excluderange=<from>,<to>  (OPTIONAL)");
            System.Console.WriteLine("                    /unit=(metric | imperial)  (OPTIONAL)");
            System.Console.WriteLine();
            System.Console.WriteLine("  Arguments:");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /in=<path>");
            System.Console.WriteLine("    Path to the XML file to convert.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /out=<path>");
            System.Console.WriteLine("    Path to the PDF file to create.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /language=<lang>");
            System.Console.WriteLine("    Language of the report to create.");
            System.Console.WriteLine("    The following languages (<lang>) are supported:");
            string[] supportedLanguages = Language.Instance.AvailableLanguages;
            if (supportedLanguages.Length > 0)
            {
                for (int i = 0; i < supportedLanguages.Length; i++)
                {
                    System.Console.Write("    - " + supportedLanguages[i]);
                    // The entry equal to the current selection is tagged as the default; when
                    // called from Main after a failed /language, this is still the language chosen
                    // by InitLanguages.
                    if (supportedLanguages[i] == Language.Instance.SelectedLanguage)
                    {
                        System.Console.Write(" (default)");
                    }
                    System.Console.WriteLine();
                }
            }
            else
            {
                System.Console.WriteLine("    - No language files found!");
            }
            System.Console.WriteLine();
            System.Console.WriteLine("  - /from=(jobstart | reelend)");
            System.Console.WriteLine("    Direction either from job start (default) or from reel end.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /reel=<reel>");
            System.Console.WriteLine("    Reel to show (default: 0 (all reels)).");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /rangeonly");
            System.Console.WriteLine("    Show begin and end of defective ranges only.");
            System.Console.WriteLine("    If not specified defects are also shown.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /overviewonly");
            System.Console.WriteLine("    Show the reel overview only.");
            System.Console.WriteLine("    If not specified the event list is also shown.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /compact");
            System.Console.WriteLine("    Show the compact document.");
            System.Console.WriteLine("    If not specified, document is in normal size.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /excluderange=<from>,<to>");
            System.Console.WriteLine("    Excludes events in the specified range.");
            System.Console.WriteLine("    If <from> or <to> is ommitted, the ommitted value is");
            System.Console.WriteLine("    replaced by the beginning or the end of the report.");
            System.Console.WriteLine();
            System.Console.WriteLine("  - /unit=(metric | imperial)");
            System.Console.WriteLine("    Show lengths in metric/imperial units (default: metric)");
            System.Console.WriteLine();
        }

        /// <summary>
        /// Chooses the startup language: an entry named "english" in any letter case wins,
        /// otherwise the first available entry is used, and with an empty list the selection is
        /// left unchanged.
        /// </summary>
        static void InitLanguages()
        {
            string[] supportedLanguages = Language.Instance.AvailableLanguages;
            string defaultLanguage = null;

            if (supportedLanguages.Length > 0)
            {
                for (int i = 0; i < supportedLanguages.Length; i++)
                {
                    // The loop does not break, so if several entries match case-insensitively, the
                    // last one is selected.
                    if (supportedLanguages[i].ToLower() == "english")
                    {
                        defaultLanguage = supportedLanguages[i];
                    }
                }

                if (defaultLanguage != null)
                {
                    Language.Instance.SelectedLanguage = defaultLanguage;
                }
                else
                {
                    Language.Instance.SelectedLanguage = supportedLanguages[0];
                }
            }
        }

        /// <summary>
        /// Fills the static options from the arguments and returns on the first invalid one.
        /// Prefixes are matched on a lowercased copy, while paths and language names are cut from
        /// the original argument to keep their case. For most options a repeated argument
        /// overwrites the earlier value.
        /// </summary>
        static int ParseArguments(string[] args)
        {
            // Reset any configured options
            sInputPath = null;
            sOutputPath = null;
            sFromJobStart = true;
            sReelNumber = 0;
            sRangeOnly = false;
            sOverviewOnly = false;
            sCompact = false;
            sMetricUnits = true;
            sExcludeRanges.Clear();

            foreach (string arg in args)
            {
                string argLower = arg.ToLower();

                if (argLower.StartsWith("/in="))
                {
                    sInputPath = arg.Substring("/in=".Length);
                }
                else if (argLower.StartsWith("/out="))
                {
                    sOutputPath = arg.Substring("/out=".Length);
                }
                else if (argLower.StartsWith("/language="))
                {
                    // argLower is reused here to hold the original-case value after the prefix,
                    // and the comparison below lowercases both sides.
                    argLower = arg.Substring("/language=".Length);

                    bool languageFound = false;

                    foreach (string language in Language.Instance.AvailableLanguages)
                    {
                        if (language.ToLower() == argLower.ToLower())
                        {
                            // The match is case-insensitive; the matching entry from
                            // AvailableLanguages is selected, since loading compares exactly.
                            Language.Instance.SelectedLanguage = language;
                            languageFound = true;
                            break;
                        }
                    }

                    if (!languageFound)
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                }
                else if (argLower.StartsWith("/from="))
                {
                    // The value comes from the lowercased argument, so /from=ReelEnd is accepted
                    // the same as reelend.
                    string value = argLower.Substring("/from=".Length);
                    if (value == "jobstart")
                    {
                        sFromJobStart = true;
                    }
                    else if (value == "reelend")
                    {
                        sFromJobStart = false;
                    }
                    else
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                }
                else if (argLower.StartsWith("/reel="))
                {
                    string value = argLower.Substring("/reel=".Length);
                    try
                    {
                        // Int32.Parse raises FormatException for non-numeric text and
                        // OverflowException for values outside int; both are reported as argument
                        // errors.
                        sReelNumber = Int32.Parse(value);
                    }
                    catch (FormatException)
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                    catch (OverflowException)
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }

                    // Zero is allowed and keeps the automatic reel choice in Run; for example
                    // /reel=-1 parses but is rejected here.
                    if (sReelNumber < 0)
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                }
                else if (argLower == "/rangeonly")
                {
                    // Only an exact /rangeonly matches, whereas /overviewonly and /compact below
                    // accept any argument that starts with that text.
                    sRangeOnly = true;
                }
                else if (argLower.StartsWith("/overviewonly"))
                {
                    sOverviewOnly = true;
                }
                else if (argLower.StartsWith("/compact"))
                {
                    sCompact = true;
                }
                else if (argLower.StartsWith("/excluderange="))
                {
                    string value = argLower.Substring("/excluderange=".Length);
                    // Examples: "5" gives one part, so from=5 and to=+infinity; ",10" gives
                    // from=-infinity and to=10; "2,8" gives [2, 8]; "1,2,3" has three parts and is
                    // rejected above.
                    string[] range = value.Split(',');

                    if ((range.Length != 1) && (range.Length != 2))
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }

                    try
                    {
                        double from = double.NegativeInfinity;
                        // An empty first part, as in ",10" or a bare /excluderange=, leaves the
                        // lower bound at negative infinity; a bare /excluderange= therefore
                        // excludes the whole report.
                        if (range[0].Length > 0)
                        {
                            // double.Parse uses the invariant culture, so the decimal separator
                            // is always a dot. A value that is too large throws
                            // OverflowException, which this catch does not handle.
                            from = double.Parse(range[0], CultureInfo.InvariantCulture);
                        }

                        double to = double.PositiveInfinity;
                        if ((range.Length > 1) && (range[1].Length > 0))
                        {
                            to = double.Parse(range[1], CultureInfo.InvariantCulture);
                        }

                        sExcludeRanges.Add(new Range(from, to));

                    }
                    catch (FormatException)
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                }
                else if (argLower.StartsWith("/unit="))
                {
                    string value = argLower.Substring("/unit=".Length);
                    if (value == "metric")
                    {
                        sMetricUnits = true;
                    }
                    else if (value == "imperial")
                    {
                        sMetricUnits = false;
                    }
                    else
                    {
                        return EXIT_CODE_ARGUMENT_ERROR;
                    }
                }
                else
                {
                    return EXIT_CODE_ARGUMENT_ERROR;
                }
            }

            // Arguments checking
            if (sInputPath == null || sOutputPath == null)
            {
                return EXIT_CODE_ARGUMENT_ERROR;
            }

            return EXIT_CODE_OK;
        }

        /// <summary>
        /// Generates the PDF from the parsed options. The whole body is inside one try, so a
        /// failure at any step prints the exception message and yields exit code 2 instead of
        /// throwing out of Main.
        /// </summary>
        static int Run()
        {
            try
            {
                // The unit system is stored on the shared settings instance, which is passed into
                // the data source below and later read back for the generator.
                LectorSettings.Instance.UnitSystem = sMetricUnits ? UnitSystem.Metric : UnitSystem.Imperial;

                // Open the report
                ReportDataSource reportSource = ReportDataSource.Create(ReportDataSourceType.Xml, LectorSettings.Instance);
                // Reads the report description, including the product name and the reel list, from
                // the input file before any reel is opened.
                ReportInfo reportInfo = reportSource.GetReportInfo(sInputPath);

                // Automatic reel choice: for the two product names tested below the loop runs to
                // the end and picks the last reel, and for any other product it stops after the
                // first reel. With no reels, the number stays 0.
                if (sReelNumber == 0)
                {
                    ReportReel lastReel = null;
                    foreach (ReportReel reel in reportInfo.Reels)
                    {
                        lastReel = reel;
                        if (!reportInfo.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) &&
                            !reportInfo.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                    }
                    if (lastReel != null)
                    {
                        sReelNumber = lastReel.ReelNumber;
                    }
                }

                // The report is given a path list that holds only its own path.
                reportInfo.SetReportPath(new string[] { reportInfo.ReportPath }, 1);

                // The reel number and the position origin from /from decide which part of the
                // report is opened and how positions are counted.
                reportSource.OpenReport(
                    reportInfo, 
                    sReelNumber, 
                    sFromJobStart ? ReportPositionOrigin.JobStart : ReportPositionOrigin.ReelEnd);

                // Duplicate defects are always removed; master and single defects are removed only
                // with /rangeonly, which leaves just the begin and end of defective ranges.
                reportSource.RemoveDuplicateDefects = true;
                reportSource.RemoveMasterAndSingleDefects = sRangeOnly;

                // Excluded events are not removed. They are marked NoDefect, and the state filter
                // set up below then hides them. This marking has to happen before the filter is
                // assigned so that it takes effect. Ranges may overlap, and marking an event twice
                // has the same result. A master takes its chained duplicates along, and the set is
                // rebuilt once, after all are marked, so the chains stay as they were found.
                if (sExcludeRanges.Count > 0)
                {
                    // The reduced event set is taken once and reused for every exclude range;
                    // GetEvents receives the stored bounds, including infinities for omitted ends.
                    ReportEventSet events = reportSource.GetReducedEventSet();
                    reportSource.SuspendEventNotification();
                    foreach (Range excludeRange in sExcludeRanges)
                    {
                        foreach (ReportEvent reportEvent in events.GetEvents(excludeRange.from, excludeRange.to))
                        {
                            reportSource.ActionOnEvent(reportEvent, true, e => e.State = ReportEventState.NoDefect);
                        }
                    }
                    reportSource.ResumeEventNotification();
                }

                List<ReportEventFilter> filter = new List<ReportEventFilter>();
                // The mask ~NoDefect covers every state except NoDefect, so events marked in the
                // loop above are the ones hidden from the output.
                ReportEventStateFilter stateFilter = new ReportEventStateFilter(~ReportEventState.NoDefect, true);
                filter.Add(stateFilter);
                // The combined filter holds just this one state filter.
                reportSource.EventFilter = new ReportEventCombinedFilter(filter, true);

                PdfGenerator.Configuration pdfSettings = new PdfGenerator.Configuration();
                // The reel overview is always generated; /overviewonly turns off the tolerance,
                // classification and event tables.
                pdfSettings.GenerateReelOverview = true;
                pdfSettings.GenerateToleranceTable = !sOverviewOnly;
                pdfSettings.GenerateClassificationTable = !sOverviewOnly;
                pdfSettings.GenerateEventTable = !sOverviewOnly;
                pdfSettings.GenerateCompactDoc = sCompact;

                // For these product names, the start, end, length and reel totals are replaced
                // with the values from the last report file in the same directory whose name
                // shares this report's prefix.
                if (reportSource.Report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) ||
                    reportSource.Report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase) ||
                    reportSource.Report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase))
                {
                    // Retrieve aggregated information from the last matching report file
                    try
                    {
                        // Only Path.DirectorySeparatorChar is searched, so a path that uses the
                        // other separator is treated as having none.
                        int pos = reportSource.Report.ReportPath.LastIndexOf(System.IO.Path.DirectorySeparatorChar);
                        string workingDir;
                        // A separator at position 0 also falls back to the current directory. With
                        // no separator, pos is -1, so the file name below is the whole path.
                        if (pos > 0)
                            workingDir = reportSource.Report.ReportPath.Substring(0, pos);
                        else
                            workingDir = ".\\";

                        System.IO.DirectoryInfo d = new System.IO.DirectoryInfo(workingDir);
                        string fileNameOnly = reportSource.Report.ReportPath.Substring(pos + 1);
                        // The last seven characters of the file name are dropped and "*.xml" is
                        // appended; for example "RUN_A_001.xml" becomes the pattern "RUN_A_*.xml".
                        // A name shorter than seven characters makes Substring throw, and the
                        // empty catch below swallows it.
                        string searchPattern = fileNameOnly.Substring(0, fileNameOnly.Length - 7) + "*.xml";
                        System.IO.FileInfo[] rslt;

                        rslt = d.GetFiles(searchPattern, System.IO.SearchOption.TopDirectoryOnly);
                        // Names are compared ordinally, so numeric suffixes order correctly only
                        // with equal width: "RUN_A_9.xml" sorts after "RUN_A_10.xml".
                        Array.Sort(rslt, (a, b) => string.CompareOrdinal(a.Name, b.Name));
                        // This takes the last file by name. If nothing matches, the
                        // index is -1, the call throws, and the catch leaves the report unchanged.
                        ReportInfo info = reportSource.GetReportInfo(rslt[rslt.Length - 1].FullName);
                        // Only these seven fields are copied; events, reels and the product name
                        // still come from the report opened above. Any failure in this block
                        // leaves all of them as read from the input file.
                        reportSource.Report.StartTime = info.StartTime;
                        reportSource.Report.EndTime = info.EndTime;
                        reportSource.Report.StartDistance = info.StartDistance;
                        reportSource.Report.EndDistance = info.EndDistance;
                        reportSource.Report.InspectedLength = info.InspectedLength;
                        reportSource.Report.TotalLength = info.TotalLength;
                        reportSource.Report.TotalReels = info.TotalReels;
                    }
                    catch
                    {
                    }
                }

                // Produce a pdf
                PdfGenerator pdfGenerator = new PdfGenerator();
                pdfGenerator.Settings = pdfSettings;
                pdfGenerator.Source = reportSource;
                // The generator reads the unit system back from the settings, so it matches the
                // value set at the start of Run.
                pdfGenerator.UnitSystem = LectorSettings.Instance.UnitSystem;

                // Writes the PDF to the /out path; an exception here is handled like any other and
                // returns exit code 2.
                pdfGenerator.CreatePdf(sOutputPath);
            }
            catch (Exception ex)
            {
                // Only the exception message is printed, without its type or stack trace.
                Console.WriteLine("\nERROR:");
                Console.WriteLine(ex.Message);

                return EXIT_CODE_OPERATION_FAILED;
            }

            return EXIT_CODE_OK;
        }
    }
}
