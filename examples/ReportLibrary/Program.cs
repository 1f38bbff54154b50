// One short example of the report library (009): it does what a calling program does with a
// folder of reports and prints what the calls return.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using BRIVONOR.Lib.Report;

/// <summary>
/// Gives each data source a DataSourceSettings of its own; Main passes a new Settings to every
/// ReportDataSource.Create, so no two sources share one settings object.
/// </summary>
class Settings : IDataSourceSettings
{
    public DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();
}

class Program
{
    /// <summary>
    /// Set by the lister's ReportInfosChanged handler and waited on in WaitForInfos; being
    /// auto-reset, several raises before a wait leave it set only once, and sLatest then holds the
    /// last listing.
    /// </summary>
    static readonly AutoResetEvent sInfosChanged = new AutoResetEvent(false);

    /// <summary>
    /// Reel numbers are joined with commas and followed by their count, so a report with reels 1
    /// and 2 prints "1,2 (2)".
    /// </summary>
    static void PrintInfos(string title, Collection<ReportInfo> infos)
    {
        Console.WriteLine("{0}: {1} report(s)", title, infos.Count);
        foreach (ReportInfo info in infos)
            Console.WriteLine("  {0} '{1}' reels {2} ({3})", Path.GetFileName(info.ReportPath), info.JobName,
                string.Join(",", new List<ReportReel>(info.Reels).ConvertAll(r => r.ReelNumber.ToString())), info.Reels.Count);
    }

    /// <summary>
    /// Prints the source's reduced event set, so the output of each filter step shows what that
    /// filter leaves; defect columns stay empty for events without a defect, and the "(xN)"
    /// duplicate count appears only on master defects.
    /// </summary>
    static void PrintEvents(string title, ReportDataSource source)
    {
        ReportEventSet set = source.GetReducedEventSet();
        Console.WriteLine("{0}: {1} event(s)", title, set.Count);
        foreach (ReportEvent e in set)
            Console.WriteLine("  {0,8:f2} m {1,-20} {2}{3}", source.GetDistance(e), e.Type,
                e.Defect == null ? "" : e.Defect.DefectType + " " + e.Defect.Dimension + " lane " + e.Defect.LaneNumber,
                e.IsMasterDefect ? " (x" + e.Defect.DuplicateCount + ")" : "");
    }

    /// <summary>
    /// The listing from the most recent ReportInfosChanged, written by the handler just before it
    /// sets sInfosChanged, so WaitForInfos reads it only after a signal.
    /// </summary>
    static Collection<ReportInfo> sLatest;

    /// <summary>Waits for the listing that holds the change and prints it: the library raises a
    /// listing each time its queue runs empty, so a change may first show its removal step.</summary>
    static void WaitForInfos(string what, Func<Collection<ReportInfo>, bool> holds)
    {
        // Each wait lasts up to 10 seconds; a listing that fails holds is skipped and the loop
        // waits again, and only 10 seconds without any signal end it with the "no
        // ReportInfosChanged" line.
        while (sInfosChanged.WaitOne(10000))
            if (holds(sLatest)) {
                PrintInfos("ReportInfosChanged after " + what, sLatest);
                return;
            }
        Console.WriteLine("no ReportInfosChanged after " + what);
    }

    /// <summary>
    /// Both the file name and the job name must match, so after the edit the old listing of
    /// other001.xml with "Label job" does not satisfy the check for "Other job".
    /// </summary>
    static bool Lists(Collection<ReportInfo> infos, string name, string jobName)
    {
        foreach (ReportInfo info in infos)
            if (Path.GetFileName(info.ReportPath) == name && info.JobName == jobName)
                return true;
        return false;
    }

    static int Main(string[] args)
    {
        // The reports are worked on in a copy, in a new folder, as a program works on its report
        // folder; a folder that holds anything is refused, so nothing of the user's is touched.
        string shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "reports");
        // Without an argument the folder gets a random name under the temp path, so it is new on
        // each run.
        string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
        if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length > 0) {
            Console.WriteLine("{0} is not empty; give a new or empty folder", folder);
            return 1;
        }
        // Creates the report folder and its img subfolder in one call; the copy below uses the
        // path after the shipped folder and its separator, so shipped/img/a.png lands at
        // img/a.png.
        Directory.CreateDirectory(Path.Combine(folder, "img"));
        foreach (string file in Directory.GetFiles(shipped, "*", SearchOption.AllDirectories))
            File.Copy(file, Path.Combine(folder, file.Substring(shipped.Length + 1)));

        // Listing: job001.xml and job002.xml are the two reels of one report. A new or changed
        // report is written beside the folder and moved in whole, as the watcher must never read
        // a file half-written.
        ReportDataSource lister = ReportDataSource.Create(ReportDataSourceType.Xml, new Settings());
        PrintInfos("GetReportInfos", lister.GetReportInfos(folder, false));
        // Attached after the synchronous listing, so that listing is not raised as an event here.
        lister.ReportInfosChanged += (sender, e) => { sLatest = e.ReportInfos; sInfosChanged.Set(); };
        string added = Path.Combine(folder, "other001.xml");
        string beside = folder + "-other001.xml";
        // The new report is a copy of job002.xml, which is why the wait after adding it looks for
        // the job name "Label job".
        string other = File.ReadAllText(Path.Combine(folder, "job002.xml"));
        File.WriteAllText(beside, other);
        File.Move(beside, added);
        WaitForInfos("adding other001.xml", infos => Lists(infos, "other001.xml", "Label job"));
        File.WriteAllText(beside, other.Replace("<JobName>Label job<", "<JobName>Other job<"));
        // Replaces the content of other001.xml in place with the edited job name; null means no
        // backup file is kept.
        File.Replace(beside, added, null);
        WaitForInfos("changing other001.xml", infos => Lists(infos, "other001.xml", "Other job"));
        File.Delete(added);
        // Once other001.xml is gone, one report remains: job001.xml and job002.xml are listed as
        // one.
        WaitForInfos("removing other001.xml", infos => infos.Count == 1);
        lister.Dispose();

        // The asynchronous listing comes as the first ReportInfosChanged of its own data source.
        ReportDataSource asyncLister = ReportDataSource.Create(ReportDataSourceType.Xml, new Settings());
        Collection<ReportInfo> asyncInfos = null;
        ManualResetEvent asyncListed = new ManualResetEvent(false);
        // Only the first listing is kept for printing; later raises still set the event.
        asyncLister.ReportInfosChanged += (sender, e) => { if (asyncInfos == null) asyncInfos = e.ReportInfos; asyncListed.Set(); };
        // Passing true asks for the asynchronous listing; the line prints whether the call itself
        // returned a list.
        Console.WriteLine("async call returns {0}", asyncLister.GetReportInfos(folder, true) == null ? "null" : "a list");
        if (asyncListed.WaitOne(10000))
            PrintInfos("ReportInfosChanged after the asynchronous listing", asyncInfos);
        else
            Console.WriteLine("no ReportInfosChanged after the asynchronous listing");
        asyncLister.Dispose();

        // Open reel 1 of the job.
        ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, new Settings());
        ReportInfo report = source.GetReportInfo(Path.Combine(folder, "job001.xml"));
        source.OpenReport(report, 1, ReportPositionOrigin.JobStart);
        PrintEvents("Reel 1", source);
        source.ValidateReport(1);
        Console.WriteLine("ValidateReport(1): valid");

        // Each filter in turn.
        ReportEventFilter[] filters = {
            new ReportEventTypeFilter(new List<int> { (int)ReportEventGroupType.Defect }, true),
            new ReportDefectTypeFilter(ReportDefectType.Splash, true),
            new ReportLaneFilter(new List<int> { 2 }, true),
            new ReportPositionFilter(new Rectangle(0, 0, 50, 50), true),
            new ReportDefectDimensionFilter(ReportDefectDimension.Large, true),
            new ReportEventStateFilter(ReportEventState.Inactive, true),
        };
        // Each filter replaces the one before, so every printout shows one filter alone.
        foreach (ReportEventFilter filter in filters) {
            source.EventFilter = filter;
            PrintEvents(filter.GetType().Name, source);
        }
        // Combines the defect-group filter and the lane 2 filter.
        source.EventFilter = new ReportEventCombinedFilter(new List<ReportEventFilter> { filters[0], filters[2] }, true);
        PrintEvents("ReportEventCombinedFilter (defects on lane 2)", source);
        // An empty combined filter is put in place before the selection and edits below.
        source.EventFilter = new ReportEventCombinedFilter(new List<ReportEventFilter>(), false);

        // Select the duplicate chain and edit one event.
        ReportEvent master = Array.Find(source.GetReducedEventSet().Events, e => e.IsMasterDefect);
        source.Select(master, true, true);
        Console.WriteLine("Selected with duplicates: {0} event(s)", source.GetSelectedEvents().Length);
        ReportEvent structure = Array.Find(source.GetReducedEventSet().Events, e => e.Defect != null && e.Defect.DefectType == ReportDefectType.Structure);
        structure.State = ReportEventState.Inactive;
        ReportEvent reelChange = Array.Find(source.GetReducedEventSet().Events, e => e.Type == ReportEventType.ReelChange);
        reelChange.Comment = "new core";
        Console.WriteLine("Modified: {0}", source.Modified);

        // Write it back, and save a copy elsewhere.
        source.CommitReport();
        // A separate source opens job001.xml from disk, so the printed state and comment come from
        // what CommitReport wrote and not from the first source's memory.
        ReportDataSource reread = ReportDataSource.Create(ReportDataSourceType.Xml, new Settings());
        reread.OpenReport(reread.GetReportInfo(Path.Combine(folder, "job001.xml")), 1, ReportPositionOrigin.JobStart);
        ReportEvent again = Array.Find(reread.GetAllEvents(), e => e.Defect != null && e.Defect.DefectType == ReportDefectType.Structure);
        ReportEvent comment = Array.Find(reread.GetAllEvents(), e => e.Type == ReportEventType.ReelChange);
        Console.WriteLine("After CommitReport: structure defect {0}, reel change '{1}', {2} event(s)", again.State, comment.Comment, reread.GetAllEvents().Length);
        string copyFolder = Path.Combine(folder, "copy");
        Directory.CreateDirectory(copyFolder);
        source.SaveReportAsXml(Path.Combine(copyFolder, "job001.xml"));
        // Lists every file under the copy folder, so anything SaveReportAsXml writes beside the
        // XML shows up too.
        Console.WriteLine("SaveReportAsXml: {0}", string.Join(", ", Array.ConvertAll(Directory.GetFiles(copyFolder, "*", SearchOption.AllDirectories), f => f.Substring(copyFolder.Length + 1))));

        // Images.
        Bitmap repeat = source.RepeatImage;
        Console.WriteLine("Repeat image: {0}", repeat == null ? "none" : repeat.Width + "x" + repeat.Height);
        // Takes the first event whose defect has an image; that image is then fetched again for
        // saving.
        ReportEvent withImage = Array.Find(source.GetAllEvents(), e => e.Defect != null && source.GetDefectImage(e.Defect) != null);
        Bitmap defectImage = source.GetDefectImage(withImage.Defect);
        Bitmap reference = source.GetReferenceImage(withImage.Defect, defectImage);
        defectImage.Save(Path.Combine(folder, "defect.png"), ImageFormat.Png);
        reference.Save(Path.Combine(folder, "reference.png"), ImageFormat.Png);
        Console.WriteLine("Defect image {0}x{1}, reference image {2}x{3}, saved as defect.png and reference.png",
            defectImage.Width, defectImage.Height, reference.Width, reference.Height);

        // Statistics over the open reel.
        ReportStatistics statistics = new ReportStatistics(source);
        // Analyse runs before the percentage of defective repeats in reel 1 is read.
        statistics.Analyse();
        Console.WriteLine("Defective repeats in reel 1: {0:f3} %", statistics.GetPercentDefectiveRepeats(1));
        source.Dispose();
        // The folder and everything written into it stay in place after the run.
        Console.WriteLine("Output in {0}", folder);
        return 0;
    }
}
