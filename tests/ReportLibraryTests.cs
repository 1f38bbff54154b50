/*
 * Tests the XML report data source in three areas: listing a folder of reports and following file
 * changes, filtering events, and writing back committed changes and saved copies. A test that
 * writes files first copies the shipped report data to a temp folder with CopyReports. A test that
 * only reads opens the shipped file directly through Open. Open creates an Xml source, reads the
 * report header with GetReportInfo and opens reel 1 counted from the job start. The folder test
 * also listens to ReportInfosChanged and waits on an AutoResetEvent until the listing it expects
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using BRIVONOR.Lib.Report;
using Xunit;

namespace BRIVONOR.Tests
{
    public class ReportLibraryTests
    {
        /// <summary>
        /// The shipped reports sit under the test binaries' folder; CopyReports strips this prefix
        /// from each file to get its path inside the copy.
        /// </summary>
        static readonly string Shipped = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Reports");

        /// <summary>A fresh copy of the two-reel job (job001.xml, job002.xml) with its images.</summary>
        static string CopyReports(string name)
        {
            // The copy goes to a fixed temp name per test, so an earlier run's folder is deleted
            // first and every run starts from the shipped files.
            string folder = Path.Combine(Path.GetTempPath(), name);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            // File.Copy creates no directories, so the img subfolder must exist before the images
            // are copied into it.
            Directory.CreateDirectory(Path.Combine(folder, "img"));
            foreach (string file in Directory.GetFiles(Shipped, "*", SearchOption.AllDirectories))
                File.Copy(file, Path.Combine(folder, file.Substring(Shipped.Length + 1)));
            return folder;
        }

        static ReportDataSource Open(string path)
        {
            ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings());
            // GetReportInfo reads only the header; OpenReport then loads the events of the chosen
            // reel.
            source.OpenReport(source.GetReportInfo(path), 1, ReportPositionOrigin.JobStart);
            return source;
        }

        [Fact]
        public void FolderListingFollowsTheWatcher()
        {
            string folder = CopyReports("report-listing-test");
            ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings());
            ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings()).Dispose();
            // A file that is no report, listed first, is left out.
            File.WriteAllText(Path.Combine(folder, "aaa.xml"), "<Report>");

            // job001.xml and job002.xml come back as one report with two reels, and the broken
            // aaa.xml adds no entry.
            Collection<ReportInfo> infos = source.GetReportInfos(folder, false);
            Assert.Single(infos);
            Assert.Equal(new[] { 1, 2 }, infos[0].Reels.Select(r => r.ReelNumber));
            // With all reels open (reel 0) the range ends after the second reel, at 1500 m + 1300 m.
            ReportDataSource all = ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings());
            all.OpenReport(infos[0], 0, ReportPositionOrigin.JobStart);
            Assert.Equal(2800, all.EndDistance);

            // The handler stores the latest listing and sets the event; the waiting loop below
            // reads the stored value after each signal.
            Collection<ReportInfo> latest = null;
            AutoResetEvent changed = new AutoResetEvent(false);
            source.ReportInfosChanged += (sender, e) => { latest = e.ReportInfos; changed.Set(); };
            // The listing is raised each time the builder's queue runs empty, so a change may first
            // show its removal step; wait for the listing that holds the change.
            Func<int, bool> listed = count =>
            {
                // Each wait gives up after 10 seconds, so a listing that never arrives makes the
                // assertion fail instead of hanging the test.
                while (changed.WaitOne(10000))
                    if (latest.Count == count)
                        return true;
                return false;
            };
            // Copied beside the folder and moved in, so the watcher never sees a half-written file.
            string whole = folder + "-other001.xml";
            // Named other001, the copy counts as a second report rather than a third reel of the
            // job, so the listing grows from one to two.
            File.Copy(Path.Combine(folder, "job002.xml"), whole, true);
            File.Move(whole, Path.Combine(folder, "other001.xml"));
            Assert.True(listed(2));
            File.Delete(Path.Combine(folder, "other001.xml"));
            Assert.True(listed(1));
            source.Dispose();
        }

        [Fact]
        public void EachFilterKeepsItsEvents()
        {
            ReportDataSource source = Open(Path.Combine(Shipped, "job001.xml"));
            // Setting EventFilter before reading the reduced set means each call sees only the
            // filter it was given; the defect types come back in event order.
            Func<ReportEventFilter, string[]> defects = filter =>
            {
                source.EventFilter = filter;
                return source.GetReducedEventSet().Where(e => e.Defect != null).Select(e => e.Defect.DefectType.ToString()).ToArray();
            };
            // job001.xml holds three defects. Lane 2 holds the last two, none lies in the 50 by 50
            // rectangle at the origin, only Structure is Large and only Hazing is inactive.
            Assert.Equal(new[] { "Splash", "Structure", "Hazing" }, defects(new ReportEventTypeFilter(new List<int> { (int)ReportEventGroupType.Defect }, true)));
            Assert.Equal(new[] { "Splash" }, defects(new ReportDefectTypeFilter(ReportDefectType.Splash, true)));
            Assert.Equal(new[] { "Structure", "Hazing" }, defects(new ReportLaneFilter(new List<int> { 2 }, true)));
            Assert.Empty(defects(new ReportPositionFilter(new System.Drawing.Rectangle(0, 0, 50, 50), true)));
            Assert.Equal(new[] { "Structure" }, defects(new ReportDefectDimensionFilter(ReportDefectDimension.Large, true)));
            Assert.Equal(new[] { "Hazing" }, defects(new ReportEventStateFilter(ReportEventState.Inactive, true)));
            // Lane 2 alone keeps Structure and Hazing and Medium alone does not keep Structure, so
            // getting only Hazing shows that both child filters must match.
            Assert.Equal(new[] { "Hazing" }, defects(new ReportEventCombinedFilter(new List<ReportEventFilter> {
                new ReportLaneFilter(new List<int> { 2 }, true), new ReportDefectDimensionFilter(ReportDefectDimension.Medium, true) }, true)));
        }

        [Fact]
        public void CombinedFilterTellsWhetherAChildFiltersDefectiveRanges()
        {
            ReportEventFilter state = new ReportEventStateFilter(ReportEventState.Active, true);
            ReportEventFilter ranges = new ReportEventTypeFilter(new List<int> { (int)ReportEventGroupType.DefectiveRange }, true);
            // A state filter alone gives false; adding a type filter on the DefectiveRange group
            // makes the combined filter report true.
            Assert.False(new ReportEventCombinedFilter(new List<ReportEventFilter> { state }, true).FilterDefectiveRange());
            Assert.True(new ReportEventCombinedFilter(new List<ReportEventFilter> { state, ranges }, true).FilterDefectiveRange());
        }

        [Fact]
        public void CommittedAndSavedReportsKeepEveryEvent()
        {
            string folder = CopyReports("report-commit-test");
            ReportDataSource source = Open(Path.Combine(folder, "job001.xml"));
            // The event count is taken before any change, so the reread and saved reports can be
            // checked against it.
            int events = source.GetAllEvents().Length;
            ReportEvent structure = source.GetAllEvents().First(e => e.Defect != null && e.Defect.DefectType == ReportDefectType.Structure);
            ReportEvent changed = null;
            // The handler is raised while the State setter runs: Assert.Same checks the event
            // right after the assignment.
            source.EventContentsChanged += (sender, e) => changed = e.ReportEvent;
            structure.State = ReportEventState.Inactive;
            Assert.Same(structure, changed);
            source.GetAllEvents().First(e => e.Type == ReportEventType.ReelChange).Comment = "new core";
            // The hazing defect of job001.xml has no tolerance level.
            source.CommitReport();

            // Opening the same path again reads the committed file from disk, so state and comment
            // must have been written to job001.xml.
            ReportDataSource reread = Open(Path.Combine(folder, "job001.xml"));
            Assert.Equal(events, reread.GetAllEvents().Length);
            Assert.Equal(ReportEventState.Inactive, reread.GetAllEvents().First(e => e.Defect != null && e.Defect.DefectType == ReportDefectType.Structure).State);
            Assert.Equal("new core", reread.GetAllEvents().First(e => e.Type == ReportEventType.ReelChange).Comment);

            string copy = Path.Combine(folder, "copy");
            Directory.CreateDirectory(copy);
            reread.SaveReportAsXml(Path.Combine(copy, "saved001.xml"));
            // GetFiles does not recurse, so the image written with the report sits directly beside
            // saved001.xml in the copy folder.
            Assert.Equal(new[] { "repeat.png", "saved001.xml" }, Directory.GetFiles(copy).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal(events, Open(Path.Combine(copy, "saved001.xml")).GetAllEvents().Length);
        }
    }
}
