/*
 * Reads report001.xml to check its header and the reduced event set of its one reel. In that set,
 * duplicate defects collapse into a master defect enclosed by defective range markers. Another
 * check merges those range markers back into a slice of the unreduced events.
 * TestDataSourceSettings hands a default DataSourceSettings to every data source the tests create.
 */
using System.IO;
using System.Linq;
using BRIVONOR.Lib.Report;
using Xunit;

namespace BRIVONOR.Tests
{
    /// <summary>The caller's settings object, as a program hands it to the data source.</summary>
    public class TestDataSourceSettings : IDataSourceSettings
    {
        /// <summary>
        /// A fresh default settings object per instance, so no test shares settings with another.
        /// </summary>
        public DataSourceSettings DataSourceSettings { get; set; } = new DataSourceSettings();
    }

    public class ReportTests
    {
        /// <summary>
        /// The path is built from the test assembly's location, with Data/Report as its subfolder.
        /// </summary>
        public static string ReportPath = Path.Combine(Path.GetDirectoryName(typeof(ReportTests).Assembly.Location), "Data", "Report", "report001.xml");

        [Fact]
        public void ReportHeaderIsRead()
        {
            ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings());
            ReportInfo info = source.GetReportInfo(ReportPath);
            Assert.Equal("Label job", info.JobName);
            // The last argument compares to six decimal places.
            Assert.Equal(0.3305, info.RepeatHeight, 6);
            Assert.Equal(2, info.Lanes.Count);
            Assert.Single(info.Reels);
        }

        [Fact]
        public void ReducedSetHoldsDuplicateChainAndDefectiveRanges()
        {
            ReportDataSource source = ReportDataSource.Create(ReportDataSourceType.Xml, new TestDataSourceSettings());
            ReportInfo info = source.GetReportInfo(ReportPath);
            source.OpenReport(info, 1, ReportPositionOrigin.JobStart);

            // Six unreduced events become eight reduced ones: start and stop plus two ranges, each
            // holding one defect.
            Assert.Equal(6, source.GetUnreducedEventSet().Count);
            ReportEventType[] types = source.GetReducedEventSet().Select(e => e.Type).ToArray();
            Assert.Equal(new[]
            {
                ReportEventType.ReportStart,
                ReportEventType.DefectiveRangeBegin, ReportEventType.Defect, ReportEventType.DefectiveRangeEnd,
                ReportEventType.DefectiveRangeBegin, ReportEventType.Defect, ReportEventType.DefectiveRangeEnd,
                ReportEventType.ReportStop }, types);
            // Index 2 is the defect inside the first range; as master it stands for three
            // duplicates.
            ReportEvent master = source.GetReducedEventSet()[2];
            Assert.True(master.IsMasterDefect);
            Assert.Equal(3, master.Defect.DuplicateCount);

            // The markers of a range that no unreduced defect reaches are kept at the end.
            ReportEvent[] firstEvents = source.GetUnreducedEventSet().Events.Take(3).ToArray();
            // Only the first three unreduced events are passed, so range markers no defect there
            // reaches must still be placed, without leaving null slots.
            ReportEvent[] merged = source.GetUnreducedEventSet().InsertRangeEvents(source.GetReducedEventSet().Events, firstEvents);
            Assert.DoesNotContain(null, merged);
            Assert.Equal(2, merged.Count(e => e.Type == ReportEventType.DefectiveRangeEnd));
        }
    }
}
