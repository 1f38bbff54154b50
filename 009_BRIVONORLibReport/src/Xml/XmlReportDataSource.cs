/*
 * Lists, reads and writes XML inspection reports kept in one directory. GetReportInfos scans the
 * directory for *.xml files. It groups neighbouring per-reel files whose paths differ only in
 * their last seven characters, and stores the resulting ReportInfo list in mReportInfos under
 * mMutex. A background thread runs CommandLoop, which drains a queue of Command values fed by a
 * FileSystemWatcher and raises OnReportInfosChanged with a copy of that list. OpenReport streams
 * one reel file's Event elements into mEventList and loads the repeat image; SaveReport writes the
 * header, overview and events back in the same element layout. GetReportInfos must run first,
 * because it creates the queue and the thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;

using BRIVONOR.Lib.Collections;

using Drawing = System.Drawing;

namespace BRIVONOR.Lib.Report.Xml
{
    /// <summary>
    /// Keeps two kinds of state. The report list (mReportInfos) is shared between the caller's
    /// thread and the builder thread and guarded by mMutex. The opened report (mEventList,
    /// mRepeatImage, mOpenedReportDirectory) is set by OpenReport and used by the save and image
    /// methods.
    /// </summary>
    internal class XmlReportDataSource : ReportDataSource, IDisposable
    {
        /// <summary>
        /// One unit of work for the builder thread. Param holds a path or directory for most
        /// actions, the error text for Action.Error, and null for Action.Exit.
        /// </summary>
        private struct Command
        {
            public readonly Action Action;
            public readonly string Param;

            internal Command(Action action, string param)
            {
                Action = action;
                Param = param;
            }
        }

        /// <summary>
        /// Connect re-creates the watcher and then asks for a rebuild. RebuildAll rescans the whole
        /// directory. Remove and Add change one entry. Error records a message and schedules a
        /// reconnect. Exit ends CommandLoop.
        /// </summary>
        private enum Action
        {
            Connect,
            RebuildAll,
            Remove,
            Add,
            Error,
            Exit
        }

        /// <summary>
        /// Picked in OpenReport from ReportInfo.ProductName, with LEX as the default.
        /// BuildReportEvent uses it to decide which Flaw fields to read.
        /// </summary>
        private enum ReportType
        {
            None,
            QCenter,
            LEX,
            Shark4000
        }

        /// <summary>
        /// Says which numbering the events of one file carry. LoadEventList starts at Unknown and
        /// settles it from the first events, so later events read only the field that was found.
        /// </summary>
        private enum RowOrRepeat
        {
            IsRow,
            IsRepeat,
            Unknown,
            NotExist
        }

        /// <summary>
        /// Once the queue holds more than this many commands, EnqueueCommand throws them all away
        /// and queues one RebuildAll in their place.
        /// </summary>
        private const int MaxQueueSize = 1024;

        /// <summary>
        /// Guards mReportInfos for GetReportInfos, AddReportInfo and RemoveReportInfo. A Mutex may
        /// be re-entered by the thread that owns it.
        /// </summary>
        private readonly Mutex mMutex = new Mutex();
        /// <summary>
        /// Created by the first GetReportInfos call and null before it, which is why Dispose checks
        /// it.
        /// </summary>
        private SynchronizedQueue<Command> mQueue;
        /// <summary>
        /// Re-created by CreateReportDirWatcher; the previous instance is disposed first.
        /// </summary>
        private FileSystemWatcher mReportDirWatcher;
        /// <summary>
        /// Runs CommandLoop as a background thread, so it does not keep the process alive on its
        /// own.
        /// </summary>
        private Thread mBuilderThread;
        /// <summary>
        /// The directory last passed to GetReportInfos. Connect compares against it so that a retry
        /// for an older directory is dropped.
        /// </summary>
        private string mLocation;
        /// <summary>
        /// Replaced as a whole by GetReportInfos and edited one entry at a time by AddReportInfo
        /// and RemoveReportInfo.
        /// </summary>
        private Collection<ReportInfo> mReportInfos = new Collection<ReportInfo>();
        /// <summary>
        /// Set by Dispose or by an Exit command. CommandLoop checks it after each command, and the
        /// GetReportInfos scan checks it before each file.
        /// </summary>
        private bool mExit;
        /// <summary>
        /// Events of the opened reel file, reversed when PositionOrigin is ReelEnd. SaveReport puts
        /// them back into file order only for the length of the write.
        /// </summary>
        private List<ReportEvent> mEventList = new List<ReportEvent>();
        /// <summary>
        /// Repeat image of the opened report, or null when none could be loaded.
        /// </summary>
        private Bitmap mRepeatImage;
        /// <summary>
        /// Folder of the opened reel file; relative image paths are resolved against it. Until a
        /// report is opened it is the current directory.
        /// </summary>
        private string mOpenedReportDirectory = ".";

        public XmlReportDataSource(IDataSourceSettings settings)
            : base(settings)
        {
            // Runs once per instance, before any report is parsed.
            XmlStringTranslator.CheckCompleteness();
        }

        /// <summary>
        /// Reads only the header and the overview of a report file. A streaming XmlReader walks to
        /// Report/Header, loads just that element into an XmlDocument, then moves on to
        /// Sections/Overview and loads that element. Each value has its own try/catch, so a missing
        /// or malformed value only resets that one field, to an empty string, zero or the current
        /// time. The method throws only when the file cannot be opened, the XML is malformed, or
        /// ReadToChild cannot find Report, Header or Overview.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override ReportInfo GetReportInfo(string location)
        {
            // Find the Report section

            ReportInfo report;
            XmlReader reader = null;
            try
            {
                try
                {
                    // A failed open is retried once after 100 ms; a second failure reaches the
                    // caller, and the finally block has nothing to close.
                    reader = XmlReader.Create(location);
                }
                catch
                {
                    Thread.Sleep(100);
                    reader = XmlReader.Create(location);
                }

                // Each ReadToChild call moves one node forward and then searches that level, so
                // the elements must appear in this order: Report, then Header inside it.
                ReadToChild(reader, "Report");

                // The file path becomes the report path. GetReportInfos later cuts the last seven
                // characters off this path to find the group key and the reel index.
                report = new ReportInfo(location);
                // Find the Header section
                ReadToChild(reader, "Header");

                // Load the header section into an XmlDocument
                XmlDocument xmlDoc = new XmlDocument();
                // ReadOuterXml consumes the whole Header element and leaves the reader on the node
                // after it. That is why Sections is searched for next as a sibling.
                xmlDoc.LoadXml(reader.ReadOuterXml());
                // The loaded string starts with the Header element, so FirstChild is that element.
                XmlNode headerNode = xmlDoc.FirstChild;

                // Generator holds the product fields. The product name read here decides, in
                // OpenReport and WriteOverview, how the rest of the file is read and written.
                XmlNode generatorNode = headerNode["Generator"];
                try { report.ReportVersion = XmlParser.TryString(generatorNode, "ReportVersion"); }
                catch { report.ReportVersion = ""; }
                try { report.ProductManufacturer = XmlParser.TryString(generatorNode, "Manufacturer"); }
                catch { report.ProductManufacturer = ""; }
                try { report.ProductName = XmlParser.TryString(generatorNode, "Type"); }
                catch { report.ProductName = ""; }
                try { report.ProductVersion = XmlParser.TryString(generatorNode, "Version"); }
                catch { report.ProductVersion = ""; }

                // A missing save time becomes the time of reading, not a fixed value.
                try { report.ReportSaveTime = XmlParser.TryDateTime(headerNode, "SavingTime"); }
                catch { report.ReportSaveTime = DateTime.Now; }
                try { report.RepeatImagePath = XmlParser.TryString(headerNode, "JobImg"); }
                catch { report.RepeatImagePath = ""; }
                try { report.JobName = XmlParser.TryString(headerNode, "JobName"); }
                catch { report.JobName = ""; }
                try { report.JobNumber = XmlParser.TryString(headerNode, "JobNumber"); }
                catch { report.JobNumber = ""; }
                try { report.JobDescription = XmlParser.TryString(headerNode, "JobDescription"); }
                catch { report.JobDescription = ""; }
                try { report.Customer = XmlParser.TryString(headerNode, "Customer"); }
                catch { report.Customer = ""; }
                try { report.Machine = XmlParser.TryString(headerNode, "PrintMachine"); }
                catch { report.Machine = ""; }
                try { report.Operator = XmlParser.TryString(headerNode, "OperatorName"); }
                catch { report.Operator = ""; }
                // File stores millimetres, ReportInfo holds metres
                try { report.RepeatHeight = XmlParser.TryDouble(headerNode, "RepeatLength") * 1e-3; }
                catch { report.RepeatHeight = 0; }

                // Resolution values get the same 1e-3 scale as lengths, so a stored X of 0.1
                // becomes 0.0001. WriteHeader multiplies by 1000 when it writes them back.
                XmlNode resNode = headerNode["Resolution"];
                // File stores millimetres, ReportInfo holds metres
                try { report.ResolutionX = XmlParser.TryDouble(resNode, "X") * 1e-3; }
                catch { report.ResolutionX = 0; }
                try { report.ResolutionY = XmlParser.TryDouble(resNode, "Y") * 1e-3; }
                catch { report.ResolutionY = 0; }

                // The XmlDocument holds only the Header element, so Header is its root and this
                // absolute path finds the lanes.
                XmlNodeList laneNodeList = headerNode.SelectNodes("/Header/Lanes/Lane");
                // Seeded so the first valid lane sets both bounds.
                double minLeft = double.MaxValue;
                double maxRight = double.MinValue;
                // All three values are parsed before anything is updated, so a lane with any bad
                // value is left out of both the lane list and the width.
                foreach (XmlNode laneNode in laneNodeList)
                {
                    try
                    {
                        int laneNumber = XmlParser.TryInt(laneNode, "LaneID");
                        double left = XmlParser.TryDouble(laneNode, "LeftBorder") * 1e-3; // millimetres stored in file, metres used in application
                        double right = XmlParser.TryDouble(laneNode, "RightBorder") * 1e-3; // millimetres stored in file, metres used in application
                        if (left < minLeft) minLeft = left;
                        if (right > maxRight) maxRight = right;

                        report.Lanes.Add(new ReportLane(laneNumber, left, right));
                    }
                    catch
                    {
                        // Ignore lane
                    }
                }
                // Gives the width across all lanes. For example, lanes from 10 to 150 mm and from
                // 160 to 300 mm give 0.010 to 0.300 m, a width of 0.29 m. Rounding to three
                // decimals keeps whole millimetres. With no valid lanes, RepeatWidth is left as
                // ReportInfo set it.
                if (maxRight > minLeft)
                {
                    report.RepeatWidth = Math.Round(maxRight - minLeft, 3);
                }

                // The reader sits just after Header here; it moves to Sections and then into
                // Overview.
                reader.ReadToNextSibling("Sections");
                ReadToChild(reader, "Overview");

                // Load the Overview section into an XmlDocument
                xmlDoc.LoadXml(reader.ReadOuterXml());

                // LoadXml has replaced the Header content of the same XmlDocument with Overview,
                // so these paths start at Overview. Each Roll becomes one ReportReel, in document
                // order.
                XmlNodeList roll2NodeList = xmlDoc.SelectNodes("/Overview/RollOverview/Roll");
                foreach (XmlNode roll2Node in roll2NodeList)
                {
                    ReportReel reel = new ReportReel();
                    try { reel.ReelNumber = XmlParser.TryInt(roll2Node, "Index"); }
                    catch { reel.ReelNumber = 0; }
                    try { reel.StartTime = XmlParser.TryDateTime(roll2Node, "StartTime"); }
                    catch { reel.StartTime = DateTime.Now; }
                    try { reel.EndTime = XmlParser.TryDateTime(roll2Node, "EndTime"); }
                    catch { reel.EndTime = DateTime.Now; }
                    // Roll lengths are kept as stored, with no millimetre scaling. WriteOverview
                    // writes them back unscaled with four decimals.
                    try { reel.StartDistance = XmlParser.TryDouble(roll2Node, "TotalLengthAtStart"); }
                    catch { reel.StartDistance = 0; }
                    try { reel.TotalLength = XmlParser.TryDouble(roll2Node, "TotalLengthAtEnd"); }
                    catch { reel.TotalLength = 0; }
                    try { reel.InspectedLength = XmlParser.TryDouble(roll2Node, "InspectedLength"); }
                    catch { reel.InspectedLength = 0; }
                    try { reel.BCFlawsPercTotal = XmlParser.TryDouble(roll2Node, "BC_FlawsPercTot"); }
                    catch { reel.BCFlawsPercTotal = 0; }
                    try { reel.DDFlawsPercTotal = XmlParser.TryDouble(roll2Node, "DD_FlawsPercTot"); }
                    catch { reel.DDFlawsPercTotal = 0; }
                    try { reel.QuantLabelTotal = XmlParser.TryInt(roll2Node, "DD_QuantLabelTotal"); }
                    catch { reel.QuantLabelTotal = 0; }
                    try { reel.QuantLabelGood = XmlParser.TryInt(roll2Node, "DD_QuantLabelGood"); }
                    catch { reel.QuantLabelGood = 0; }
                    try { reel.QuantLabelBad = XmlParser.TryInt(roll2Node, "DD_QuantLabelBad"); }
                    catch { reel.QuantLabelBad = 0; }

                    // If a Roll has several DefectDetectionResults, the last one read sets
                    // ResultsBadPerc.
                    XmlNodeList detectionResultsNodeList = roll2Node.SelectNodes("DefectDetectionResults");
                    foreach (XmlNode detectionResultsNode in detectionResultsNodeList)
                    {
                        try { reel.ResultsBadPerc = XmlParser.TryDouble(detectionResultsNode, "DD_ResultsBadPerc"); }
                        catch { reel.ResultsBadPerc = 0; }
                    }

                    report.Reels.Add(reel);
                }

                // The label counts are cleared here and then set again from the Section element
                // below; any count that fails to parse stays 0.
                report.QuantLabelTotal = 0;
                report.QuantLabelGood = 0;
                report.QuantLabelBad = 0;

                // Load the Section node into an XmlDocument
                XmlNode sectionNode = xmlDoc.FirstChild["Section"];
                // The Section Index gives the reel total; WriteOverview writes TotalReels back
                // into the same element.
                try { report.TotalReels = XmlParser.TryInt(sectionNode, "Index"); }
                catch { report.TotalReels = 0; }
                try { report.StartTime = XmlParser.TryDateTime(sectionNode, "StartTime"); }
                catch { report.StartTime = DateTime.Now; }
                try { report.EndTime = XmlParser.TryDateTime(sectionNode, "EndTime"); }
                catch { report.EndTime = DateTime.Now; }
                try { report.StartDistance = XmlParser.TryDouble(sectionNode, "TotalLengthAtStart"); }
                catch { report.StartDistance = 0; }
                try { report.TotalLength = XmlParser.TryDouble(sectionNode, "TotalLengthAtEnd"); }
                catch { report.TotalLength = 0; }
                try { report.InspectedLength = XmlParser.TryDouble(sectionNode, "InspectedLength"); }
                catch { report.InspectedLength = 0; }
                try { report.BCFlawsPercTotal = XmlParser.TryDouble(sectionNode, "BC_FlawsPercTot"); }
                catch { report.BCFlawsPercTotal = 0; }
                try { report.DDFlawsPercTotal = XmlParser.TryDouble(sectionNode, "DD_FlawsPercTot"); }
                catch { report.DDFlawsPercTotal = 0; }
                try { report.QuantLabelTotal = XmlParser.TryInt(sectionNode, "DD_QuantLabelTotal"); }
                catch { report.QuantLabelTotal = 0; }
                try { report.QuantLabelGood = XmlParser.TryInt(sectionNode, "DD_QuantLabelGood"); }
                catch { report.QuantLabelGood = 0; }
                try { report.QuantLabelBad = XmlParser.TryInt(sectionNode, "DD_QuantLabelBad"); }
                catch { report.QuantLabelBad = 0; }
                // As with each reel, the last DefectDetectionResults under Section wins.
                XmlNodeList detectionResultsNodeList2 = xmlDoc.SelectNodes("/Overview/Section/DefectDetectionResults");
                foreach (XmlNode detectionResultsNode in detectionResultsNodeList2)
                {
                    try { report.ResultsBadPerc = XmlParser.TryDouble(detectionResultsNode, "DD_ResultsBadPerc"); }
                    catch { report.ResultsBadPerc = 0; }
                }

                // Each LevelTolerance becomes a dictionary from child element name to its text.
                // Dictionary.Add throws on a repeated child name; that exception is not caught
                // here, so the whole GetReportInfo call fails.
                XmlNodeList toleranceNodeList = xmlDoc.SelectNodes("/Overview/Section/DefectDetectionResults/Tolerances/LevelTolerance");
                foreach (XmlNode tolerNode in toleranceNodeList)
                {
                    Dictionary<string, string> tol = new Dictionary<string, string>();
                    report.Tolerances.Add(tol);
                    foreach (XmlNode childNode in tolerNode.ChildNodes)
                    {
                        tol.Add(childNode.Name, childNode.InnerText);
                    }
                }

                // Read back by WriteOverview, which writes DefectDimension only when one of the
                // two limits is above zero.
                XmlNodeList defectDimesionNodeList = xmlDoc.SelectNodes("/Overview/Section/DefectDetectionResults/DefectDimension");
                foreach (XmlNode defectDimesionNode in defectDimesionNodeList)
                {
                    try { report.DefectClassificationSmallLimit = XmlParser.TryDouble(defectDimesionNode, "DefectDimensionSmall"); }
                    catch { report.DefectClassificationSmallLimit = 0; }
                    try { report.DefectClassificationMediumLimit = XmlParser.TryDouble(defectDimesionNode, "DefectDimensionMedium"); }
                    catch { report.DefectClassificationMediumLimit = 0; }
                }
            }
            finally
            {
                // The reader is closed whether parsing finished or threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return report;
        }

        /// <summary>
        /// Streams one reel file without loading it whole: Report, Sections, Roll, then every
        /// Section sibling. For each Section it reads the Index, then parses each Event inside
        /// EventList on its own through BuildReportEvent. Every event gets the Section index as
        /// ReelNumber and this source as DataSource. A missing Report, Sections or Roll throws
        /// DataSourceException, which OpenReport wraps with the file path.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private List<ReportEvent> LoadEventList(string path, double totalLengthAtStart, ReportType reportType)
        {
            // rowOrRepeat is decided from the first events. numChecks counts events seen while it
            // is still undecided.
            RowOrRepeat rowOrRepeat = RowOrRepeat.Unknown;
            int numChecks = 0;

            List<ReportEvent> eventList = new List<ReportEvent>();
            // The using block closes the reader even when parsing throws.
            using (XmlReader reader = XmlReader.Create(path))
            {
                // One XmlDocument is reused for each Event; each LoadXml replaces its content.
                XmlDocument xmlDoc = new XmlDocument();

                // Go the the Report element
                ReadToChild(reader, "Report");

                // Go to the Sections Element
                ReadToChild(reader, "Sections");
                // Go the the Roll element
                ReadToChild(reader, "Roll");
                // Advance the reader 1 so it starting reading Section nodes not the Roll header
                reader.Read();
                // Each loop turn handles one Section and ends on its end tag, so the next
                // ReadToNextSibling continues from the following node.
                while (reader.ReadToNextSibling("Section"))
                {
                    // Index must be the first child element of Section. ReadElementContentAsInt
                    // reads it and leaves the reader after it.
                    ReadToChild(reader, "Index");
                    int sectionNumber = reader.ReadElementContentAsInt();
                    // When there is no EventList, ReadToNextSibling stops on the Section end tag,
                    // and the ReadEndElement below consumes it.
                    if (reader.ReadToNextSibling("EventList"))
                    {
                        // An empty <EventList/> has no end tag, so Skip steps past it instead of
                        // ReadEndElement.
                        if (!reader.IsEmptyElement)
                        {
                            // Move to the Event List's child element
                            reader.Read();
                            // Each Event is cut out with ReadOuterXml and parsed on its own, so
                            // the whole file is never loaded into a single document. That leaves
                            // the reader on the next node, which is already the next Event when no
                            // whitespace lies between them.
                            while ((reader.NodeType == XmlNodeType.Element && reader.Name == "Event") || reader.ReadToNextSibling("Event"))
                            {
                                xmlDoc.LoadXml(reader.ReadOuterXml());
                                // Once rowOrRepeat is settled, BuildReportEvent reads only the
                                // matching numbering field.
                                ReportEvent evnt = BuildReportEvent(xmlDoc.FirstChild, totalLengthAtStart, rowOrRepeat, reportType);
                                evnt.ReelNumber = sectionNumber;
                                evnt.DataSource = this;
                                eventList.Add(evnt);
                                // An event with RowNumber of 0 or more settles IsRow; otherwise
                                // RepeatNumber of 0 or more settles IsRepeat. The numChecks test
                                // comes before the increment. After eleven undecided events, the
                                // twelfth sets NotExist, even if that event carried a number, and
                                // later events read neither field.
                                if (rowOrRepeat == RowOrRepeat.Unknown)
                                {
                                    if (evnt.RowNumber >= 0)
                                    {
                                        rowOrRepeat = RowOrRepeat.IsRow;
                                    }
                                    else if (evnt.RepeatNumber >= 0)
                                    {
                                        rowOrRepeat = RowOrRepeat.IsRepeat;
                                    }
                                    if (numChecks > 10)
                                    {
                                        rowOrRepeat = RowOrRepeat.NotExist;
                                    }
                                    numChecks++;
                                }
                            }
                            // The inner loop ends on the EventList end tag, which is consumed
                            // here.
                            reader.ReadEndElement();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    // Consumes the Section end tag.
                    reader.ReadEndElement();
                }
            }

            // With ReelEnd as origin the events are held in reverse file order. SaveReport
            // reverses them back before writing.
            if (PositionOrigin == ReportPositionOrigin.ReelEnd)
            {
                eventList.Reverse();
            }
            return eventList;
        }

        /// <summary>
        /// Builds one ReportEvent from an Event node, giving every field a default when it is
        /// missing or malformed. Type chooses the event through the base CreateEvent. Defect events
        /// read their details from the Flaw child. The two remaster types and LabelExchanged read
        /// lane, image and position from the Event node itself. All other types get lane 0.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private ReportEvent BuildReportEvent(XmlNode node, double totalLengthAtStart, RowOrRepeat rowOrRepeat, ReportType reportType)
        {
            ReportEventType eventType;
            try
            {
                // A missing or unrecognised Type gives ReportEventType.Unknown.
                string type = XmlParser.DemandString(node, "Type");
                eventType = XmlStringTranslator.GetEventType(type);
            }
            catch
            {
                eventType = ReportEventType.Unknown;
            }
            ReportEvent evnt = CreateEvent(eventType);
            try
            {
                // A missing or unrecognised State gives Inactive.
                string state = XmlParser.DemandString(node, "State");
                evnt.State = XmlStringTranslator.GetEventState(state);
            }
            catch
            {
                evnt.State = ReportEventState.Inactive;
            }
            try
            {
                // The distance is tried in three ways. DistFromJobStart is used as stored. If it
                // is missing, the reel's start distance is added to DistFromRollStart, for example
                // 1200.0 + 35.5 = 1235.5. If both are missing, the reel's start distance is used
                // alone.
                evnt.DistanceFromJobStart = XmlParser.DemandDouble(node, "DistFromJobStart");
            }
            catch
            {
                try
                {
                    evnt.DistanceFromJobStart = totalLengthAtStart + XmlParser.DemandDouble(node, "DistFromRollStart");
                }
                catch
                {
                    evnt.DistanceFromJobStart = totalLengthAtStart; // Assume 0 (1st event)
                }
            }
            try
            {
                // DistFromRollEnd falls back to 0.
                evnt.DistanceFromReelEnd = XmlParser.DemandDouble(node, "DistFromRollEnd");
            }
            catch
            {
                evnt.DistanceFromReelEnd = 0; // Assume 0 (1st event)
            }
            // Unknown reads RowNumber and, only if that fails, RepeatNumber. IsRepeat reads only
            // RepeatNumber. NotExist reads neither, so both keep the values CreateEvent gave them.
            if (rowOrRepeat == RowOrRepeat.IsRow || rowOrRepeat == RowOrRepeat.Unknown)
            {
                try
                {
                    evnt.RowNumber = XmlParser.DemandInt(node, "RowNumber");
                }
                catch
                {
                    if (rowOrRepeat == RowOrRepeat.Unknown)
                    {
                        try
                        {
                            evnt.RepeatNumber = XmlParser.DemandInt(node, "RepeatNumber");
                        }
                        catch
                        {
                            // RepeatNumber is optional
                        }
                    }
                }
            }
            else if (rowOrRepeat == RowOrRepeat.IsRepeat)
            {
                try
                {
                    evnt.RepeatNumber = XmlParser.DemandInt(node, "RepeatNumber");
                }
                catch
                {
                    // RepeatNumber is optional
                }
            }
            try
            {
                // A missing Time becomes DateTime.MinValue. WriteEvent leaves Time out for that
                // value, so the element stays absent after a save.
                evnt.Time = XmlParser.TryDateTime(node, "Time");
            }
            catch
            {
                evnt.Time = DateTime.MinValue;
            }
            try
            {
                evnt.Info = XmlParser.TryString(node, "Info");
            }
            catch
            {
                evnt.Info = "";
            }
            try
            {
                evnt.Comment = XmlParser.TryString(node, "Comment");
            }
            catch
            {
                evnt.Comment = "";
            }

            // Only Defect events use evnt.Defect; the other branches fill the event's own fields.
            if (eventType == ReportEventType.Defect)
            {
                ReportDefect defect = evnt.Defect;
                // GetChildNode throws when there is no Flaw element. Nothing here catches it, so a
                // Defect event without Flaw makes the whole LoadEventList fail.
                XmlNode flawNode = GetChildNode(node, "Flaw");
                try
                {
                    string defectTypeId = XmlParser.DemandString(flawNode, "ResultDefectTypeID");
                    defect.DefectType = XmlStringTranslator.GetDefectType(defectTypeId);
                }
                catch
                {
                    defect.DefectType = ReportDefectType.Unknown;
                }

                // For spectral defects, Info is replaced by ResultDeviation. WriteEvent writes
                // Info back as ResultDeviation for that type.
                if (defect.DefectType == ReportDefectType.Spectral)
                {//SC
                    try
                    {
                        evnt.Info = XmlParser.DemandString(flawNode, "ResultDeviation");
                    }
                    catch
                    {
                        evnt.Info = "";
                    }
                }

                try
                {
                    // A missing lane becomes lane 1, and the event takes the defect's lane.
                    defect.LaneNumber = XmlParser.DemandInt(flawNode, "LaneNumber");
                }
                catch
                {
                    defect.LaneNumber = 1; // Assume 1
                }
                evnt.LaneNumber = defect.LaneNumber;

                try
                {
                    // Both positions share one try. A failure in any part, such as a missing
                    // PositionOnWeb, resets both to zero, even when X and Y were read first.
                    XmlNode positionNode = GetChildNode(flawNode, "PositionInRepeat");
                    // Clamp any negative X value to zero, for reporting use.
                    int x = XmlParser.DemandInt(positionNode, "X");
                    int y = XmlParser.DemandInt(positionNode, "Y");
                    if (x < 0) x = 0;
                    defect.PositionInRepeat = new Point(x, y);

                    XmlNode webPosNode = GetChildNode(flawNode, "PositionOnWeb");
                    defect.PositionOnWeb = 1e-3 * XmlParser.DemandDouble(webPosNode, "X"); // Millimetres stored in file, metres used in app
                }
                catch
                {
                    defect.PositionInRepeat = new Point(0, 0);
                    defect.PositionOnWeb = 0;
                }

                try
                {
                    // -1 means the count was not recorded; WriteEvent writes TotalFlawNumber only
                    // when it is 0 or more.
                    defect.TotalFlaws = XmlParser.DemandInt(flawNode, "TotalFlawNumber");
                }
                catch
                {
                    defect.TotalFlaws = -1;
                }
                // Repeat-length-monitoring defects skip size, dimension, sensitivity and the image
                // path. WriteEvent leaves out the same fields for them.
                if (defect.DefectType != ReportDefectType.RepeatLengthMonitoring)
                {
                    // ReportType.QCenter reads size and contrast and sets Dimension to Unknown.
                    // The other types read dimension, tolerance level and run sensitivity instead.
                    if (reportType == ReportType.QCenter)
                    {
                        try
                        {
                            defect.DefectSize = XmlParser.DemandDouble(flawNode, "ResultDefectSize");
                        }
                        catch
                        {
                            defect.DefectSize = 0;
                        }
                        try
                        {
                            defect.DefectContrast = XmlParser.DemandInt(flawNode, "ResultDefectContrast");
                        }
                        catch
                        {
                            defect.DefectContrast = 0;
                        }
                        defect.Dimension = ReportDefectDimension.Unknown;
                    }
                    else
                    {
                        try
                        {
                            // A missing dimension becomes None, and WriteEvent leaves None out.
                            string dimensionTypeId = XmlParser.DemandString(flawNode, "ResultDefectDimensionID");
                            defect.Dimension = XmlStringTranslator.GetDefectDimension(dimensionTypeId);
                        }
                        catch
                        {
                            defect.Dimension = ReportDefectDimension.None;
                        }
                        try
                        {
                            string toleranceLevelId = XmlParser.DemandString(flawNode, "TolLevelID");
                            defect.ToleranceLevel = XmlStringTranslator.GetDefectToleranceLevel(toleranceLevelId);
                        }
                        catch
                        {
                            defect.ToleranceLevel = ReportDefectToleranceLevel.None;
                        }

                        // ReportType.Shark4000 first tries the percentage field and falls back to
                        // the integer RunSensitivity. Only the percentage path sets
                        // RunSensitivityInPerc.
                        if (reportType == ReportType.Shark4000)
                        {
                            try
                            {
                                // Run Sensitivity is now recorded as a percentage
                                double runSense = XmlParser.DemandDouble(flawNode, "RunSensitivityPerc");
                                // Stored as hundredths and truncated toward zero: 0.75 gives 75,
                                // and 0.755 also gives 75. WriteEvent divides by 100 to write it
                                // back.
                                defect.RunSensitivity = (int)(runSense * 100.0);
                                defect.RunSensitivityInPerc = true;
                            }
                            catch
                            {
                                try
                                {
                                    // In case it is an old shark report
                                    defect.RunSensitivity = XmlParser.DemandInt(flawNode, "RunSensitivity");
                                }
                                catch
                                {
                                    defect.RunSensitivity = 0;
                                }
                            }
                        }
                        else
                        {
                            try
                            {
                                defect.RunSensitivity = XmlParser.DemandInt(flawNode, "RunSensitivity");
                            }
                            catch
                            {
                                defect.RunSensitivity = 0;
                            }
                        }
                    }


                    try
                    {
                        // The event's ImagePath mirrors the defect image path, so GetEventImage
                        // finds the same file.
                        defect.DefectImagePath = XmlParser.TryString(flawNode, "PathImgDefect");
                    }
                    catch
                    {
                        defect.DefectImagePath = "";
                    }
                    evnt.ImagePath = defect.DefectImagePath;
                }
            }
            else if (eventType == ReportEventType.ControlFrozen_Remaster || 
                     eventType == ReportEventType.ControlReactivated_Remaster ||
                     eventType == ReportEventType.LabelExchanged ||
                     eventType == ReportEventType.Remaster)
            {
                // These event types fall back to lane 0, while defects fall back to lane 1.
                try
                {
                    evnt.LaneNumber = XmlParser.DemandInt(node, "LaneNumber");
                }
                catch
                {
                    evnt.LaneNumber = 0; // Assume 0
                }

                // Only these two types also carry an image and a position. Here X, Y and the web
                // position each have their own try, so one missing value leaves the others as
                // read. A missing PositionInRepeat element throws from GetChildNode and is not
                // caught.
                if (eventType == ReportEventType.ControlFrozen_Remaster ||
                    eventType == ReportEventType.Remaster)
                {
                    try
                    {
                        evnt.ImagePath = XmlParser.TryString(node, "PathImgDefect");
                    }
                    catch
                    {
                        evnt.ImagePath = "";
                    }

                    int x = 0;
                    int y = 0;
                    XmlNode positionNode = GetChildNode(node, "PositionInRepeat");
                    try
                    {
                        x = XmlParser.DemandInt(positionNode, "X");
                    }
                    catch
                    { }
                    try
                    {
                        y = XmlParser.DemandInt(positionNode, "Y");
                    }
                    catch
                    { }

                    // Any negative X value must be clamped to zero.
                    if (x < 0) x = 0;
                    evnt.PositionInRepeat = new Point(x, y);

                    try
                    {
                        // If PositionOnWeb is missing, the event keeps the PositionOnWeb value it
                        // was created with.
                        XmlNode webPosNode = GetChildNode(node, "PositionOnWeb");
                        evnt.PositionOnWeb = 1e-3 * XmlParser.DemandDouble(webPosNode, "X"); // Millimetres stored in file, metres used in app
                    }
                    catch
                    { }
                }
            }
            else
            {
                // Not currently recorded
                evnt.LaneNumber = 0;
            }

            return evnt;
        }

        /// <summary>
        /// Read moves one node forward, which enters the current element or steps past the XML
        /// declaration. ReadToNextSibling then searches that level for the name. If no such sibling
        /// follows, a DataSourceException names the missing node.
        /// </summary>
        private void ReadToChild(XmlReader reader, string name)
        {
            reader.Read();
            if (!reader.ReadToNextSibling(name))
            {
                throw new DataSourceException(string.Format("Node '{0}' not found.", name));
            }
        }

        /// <summary>
        /// Returns the first child element with that name. When there is none, it throws a
        /// DataSourceException whose message includes the parent's markup.
        /// </summary>
        private XmlNode GetChildNode(XmlNode parent, string name)
        {
            XmlNode child = parent[name];
            if (child != null)
            {
                return child;
            }
            else
            {
                throw new DataSourceException(string.Format("Node '{0}' not found in node:\n\n{1}",
                    name, parent.OuterXml));
            }
        }

        /// <summary>
        /// Writes the whole report to path: the header, the overview, then one Section per reel
        /// with its events. With ReelEnd as origin, mEventList is reversed into file order for the
        /// write. The finally block reverses it again, so the in-memory order survives even when
        /// writing throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void SaveReport(ReportInfo report, string path)
        {
            if (PositionOrigin == ReportPositionOrigin.ReelEnd)
            {
                mEventList.Reverse();
            }

            try
            {
                // Indented output puts whitespace between elements. LoadEventList allows for that
                // when it searches for the next Event.
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                xmlSettings.Indent = true;

                using (XmlWriter xmlWriter = XmlWriter.Create(path, xmlSettings))
                {
                    xmlWriter.WriteStartDocument();
                    xmlWriter.WriteStartElement("Report");
                    // Declares the standard xsi namespace prefix on the root element.
                    xmlWriter.WriteAttributeString("xmlns", "xsi", null, "http://www.w3.org/2001/XMLSchema-instance");

                    WriteHeader(xmlWriter, report);

                    // Write sections node
                    xmlWriter.WriteStartElement("Sections");
                    // WriteOverview opens and closes its own Overview element inside Sections.
                    WriteOverview(xmlWriter, report);

                    // Roll holds one Section per reel, the layout LoadEventList reads.
                    xmlWriter.WriteStartElement("Roll");
                    // -1 marks that no Section is open yet.
                    int reelNumber = -1;
                    // The event format is chosen from the opened Report's product name, not from
                    // the report argument.
                    bool isQCenter = this.Report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase);
                    foreach (ReportEvent evnt in mEventList)
                    {
                        // A new Section starts whenever the reel number changes, so events must
                        // already be ordered by reel. Reels 1, 1, 2 give Section 1 with two events
                        // and Section 2 with one. Interleaved reels would give several Sections
                        // with the same Index.
                        if (evnt.ReelNumber != reelNumber)
                        {
                            if (reelNumber != -1)
                            {
                                // Closes the open EventList and Section before the next reel
                                // starts.
                                xmlWriter.WriteEndElement();
                                xmlWriter.WriteEndElement();
                            }

                            xmlWriter.WriteStartElement("Section");
                            reelNumber = evnt.ReelNumber;
                            xmlWriter.WriteElementString("Index", reelNumber.ToString());
                            xmlWriter.WriteStartElement("EventList");
                        }

                        WriteEvent(xmlWriter, evnt, isQCenter);
                    }

                    // Closes the last reel's EventList and Section. With no events, neither was
                    // ever opened.
                    if (reelNumber != -1)
                    {
                        xmlWriter.WriteEndElement();
                        xmlWriter.WriteEndElement();
                    }

                    // These three calls close Roll, Sections and Report in that order.
                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndElement();

                    xmlWriter.WriteEndDocument();
                }
            }
            finally
            {
                // Switch back
                if (PositionOrigin == ReportPositionOrigin.ReelEnd)
                {
                    mEventList.Reverse();
                }
            }
        }
        /// <summary>
        /// Writes the header in the layout GetReportInfo reads, turning metres back into
        /// millimetres. WebWidth comes from RepeatWidth with one decimal, so 0.29 m becomes
        /// "290.0". GetReportInfo does not read WebWidth; it works the width out from the lanes.
        /// </summary>
        private void WriteHeader(XmlWriter writer, ReportInfo report)
        {
            writer.WriteStartElement("Header");

            writer.WriteStartElement("Generator");
            writer.WriteElementString("Manufacturer", report.ProductManufacturer);
            writer.WriteElementString("Type", report.ProductName);
            writer.WriteElementString("Version", report.ProductVersion);
            writer.WriteElementString("ReportVersion", report.ReportVersion);
            writer.WriteEndElement();

            writer.WriteElementString("Customer", report.Customer);
            writer.WriteElementString("JobName", report.JobName);
            writer.WriteElementString("JobDescription", report.JobDescription);
            writer.WriteElementString("JobNumber", report.JobNumber);
            writer.WriteElementString("WebWidth", ((1000 * report.RepeatWidth).ToString("f1", XmlParser.Culture)));
            writer.WriteElementString("RepeatLength", ((1000 * report.RepeatHeight).ToString("f1", XmlParser.Culture)));
            writer.WriteElementString("PrintMachine", report.Machine);
            writer.WriteElementString("OperatorName", report.Operator);
            // The "s" format gives the sortable pattern yyyy-MM-ddTHH:mm:ss whatever the culture.
            writer.WriteElementString("SavingTime", report.ReportSaveTime.ToString("s", CultureInfo.CurrentCulture));
            writer.WriteElementString("JobImg", report.RepeatImagePath);

            // Write resolution node
            writer.WriteStartElement("Resolution");
            // Resolution uses no fixed number of decimals, unlike the lengths.
            writer.WriteElementString("X", ((1000 * report.ResolutionX).ToString(XmlParser.Culture)));
            writer.WriteElementString("Y", ((1000 * report.ResolutionY).ToString(XmlParser.Culture)));
            writer.WriteEndElement();

            // Write lanes node
            writer.WriteStartElement("Lanes");
            foreach (ReportLane lane in report.Lanes)
            {
                // Write lane node
                writer.WriteStartElement("Lane");
                writer.WriteElementString("LaneID", lane.LaneNumber.ToString());
                // Lane borders are rounded to whole millimetres, so 0.0104 m becomes "10".
                writer.WriteElementString("LeftBorder", Math.Round(1000 * lane.Left).ToString());
                writer.WriteElementString("RightBorder", Math.Round(1000 * lane.Right).ToString());
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes the overview in the layout GetReportInfo reads. Only some reels get a Roll.
        /// Normally that is only the reel matching CurrentReel. For the two Shark4000 product names
        /// it is every reel up to and including it, so with CurrentReel 3 those write reels 1, 2
        /// and 3, and the others write only reel 3.
        /// </summary>
        private void WriteOverview(XmlWriter writer, ReportInfo report)
        {
            // Write overview node
            writer.WriteStartElement("Overview");

            writer.WriteStartElement("RollOverview");
            foreach (ReportReel reel in report.Reels)
            {
                if (report.CurrentReel == reel.ReelNumber || ((report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) ||
                        report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase)) && reel.ReelNumber < report.CurrentReel))
                {
                    // Write roll node
                    writer.WriteStartElement("Roll");
                    writer.WriteElementString("Index", reel.ReelNumber.ToString());
                    writer.WriteElementString("StartTime", reel.StartTime.ToString("s", CultureInfo.CurrentCulture));
                    writer.WriteElementString("EndTime", reel.EndTime.ToString("s", CultureInfo.CurrentCulture));
                    writer.WriteElementString("TotalLengthAtStart", reel.StartDistance.ToString("f4", XmlParser.Culture));
                    writer.WriteElementString("TotalLengthAtEnd", reel.TotalLength.ToString("f4", XmlParser.Culture));
                    writer.WriteElementString("InspectedLength", reel.InspectedLength.ToString("f4", XmlParser.Culture));
                    // The Shark4000 names leave out the BC/DD totals and label counts.
                    // GetReportInfo turns those missing fields into 0 when it reads the file
                    // again.
                    if (!report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) &&
                        !report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase))
                    {
                        writer.WriteElementString("BC_FlawsPercTot", reel.BCFlawsPercTotal.ToString("f4", XmlParser.Culture));
                        writer.WriteElementString("DD_FlawsPercTot", reel.DDFlawsPercTotal.ToString("f4", XmlParser.Culture));
                        writer.WriteElementString("DD_QuantLabelTotal", reel.QuantLabelTotal.ToString());
                        writer.WriteElementString("DD_QuantLabelGood", reel.QuantLabelGood.ToString());
                        writer.WriteElementString("DD_QuantLabelBad", reel.QuantLabelBad.ToString());
                    }

                    writer.WriteStartElement("DefectDetectionResults");
                    writer.WriteElementString("DD_ResultsBadPerc", reel.ResultsBadPerc.ToString("f4", XmlParser.Culture));

                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();

            // Index carries TotalReels, where GetReportInfo reads it.
            writer.WriteStartElement("Section");
            writer.WriteElementString("Index", report.TotalReels.ToString());
            writer.WriteElementString("StartTime", report.StartTime.ToString("s", CultureInfo.CurrentCulture));
            writer.WriteElementString("EndTime", report.EndTime.ToString("s", CultureInfo.CurrentCulture));
            writer.WriteElementString("TotalLengthAtStart", report.StartDistance.ToString("f4", XmlParser.Culture));
            writer.WriteElementString("TotalLengthAtEnd", report.TotalLength.ToString("f4", XmlParser.Culture));
            writer.WriteElementString("InspectedLength", report.InspectedLength.ToString("f4", XmlParser.Culture));
            if (!report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) &&
                !report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase))
            {
                writer.WriteElementString("BC_FlawsPercTot", report.BCFlawsPercTotal.ToString("f4", XmlParser.Culture));
                writer.WriteElementString("DD_FlawsPercTot", report.DDFlawsPercTotal.ToString("f4", XmlParser.Culture));
                writer.WriteElementString("DD_QuantLabelTotal", report.QuantLabelTotal.ToString());
                writer.WriteElementString("DD_QuantLabelGood", report.QuantLabelGood.ToString());
                writer.WriteElementString("DD_QuantLabelBad", report.QuantLabelBad.ToString());
            }

            writer.WriteStartElement("DefectDetectionResults");
            writer.WriteElementString("DD_ResultsBadPerc", report.ResultsBadPerc.ToString("f4", XmlParser.Culture));

            // Tolerances are written in the dictionaries' enumeration order, and each key becomes
            // an element name, repeating what GetReportInfo collected.
            writer.WriteStartElement("Tolerances");
            foreach (Dictionary<string, string> tol in report.Tolerances)
            {
                writer.WriteStartElement("LevelTolerance");
                foreach (KeyValuePair<string, string> keyValue in tol)
                {
                    writer.WriteElementString(keyValue.Key, keyValue.Value);
                }
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // add defect size limits if they exist to enable inspection settings if the defect limits exist.
            if (report.DefectClassificationSmallLimit > 0 || report.DefectClassificationMediumLimit > 0)
            {
                writer.WriteStartElement("DefectDimension");
                // Both limits are written with two decimals.
                writer.WriteElementString("DefectDimensionSmall", report.DefectClassificationSmallLimit.ToString("f2"));
                writer.WriteElementString("DefectDimensionMedium", report.DefectClassificationMediumLimit.ToString("f2"));
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one Event element in the order LoadEventList expects: distances, optional time
        /// and numbering, state, type, then either a Flaw block for defect events or the
        /// event-level fields for all others.
        /// </summary>
        private void WriteEvent(XmlWriter writer, ReportEvent e, bool isQCenter)
        {
            // Write defect node
            writer.WriteStartElement("Event");
            writer.WriteElementString("DistFromJobStart", e.DistanceFromJobStart.ToString("f4", XmlParser.Culture));
            writer.WriteElementString("DistFromRollEnd", e.DistanceFromReelEnd.ToString("f4", XmlParser.Culture));
            // DateTime.MinValue means no time was read, so the element is left out.
            if (!DateTime.Equals(e.Time, DateTime.MinValue))
            {
                writer.WriteElementString("Time", e.Time.ToString("s", CultureInfo.CurrentCulture));
            }
            // A negative row or repeat number means it is not set; each is written only when it is
            // 0 or more.
            if (e.RowNumber >= 0)
            {
                writer.WriteElementString("RowNumber", e.RowNumber.ToString());
            }
            if (e.RepeatNumber >= 0)
            {
                writer.WriteElementString("RepeatNumber", e.RepeatNumber.ToString());
            }
            // Position events are written without a State.
            if (e.Type != ReportEventType.Position)
            {
                writer.WriteElementString("State", XmlStringTranslator.GetEventStateText(e.State));
            }
            writer.WriteElementString("Type", XmlStringTranslator.GetEventTypeText(e.Type));

            ReportDefect defect = e.Defect;
            if (defect != null)
            {
                // Write flaw node
                writer.WriteStartElement("Flaw");

                // The Flaw Type code follows the defect type; any type not listed is written as
                // DD.
                if (defect.DefectType == ReportDefectType.RepeatLengthMonitoring)
                {
                    writer.WriteElementString("Type", "RLM");
                }
                else if (defect.DefectType == ReportDefectType.Barcode)
                {
                    writer.WriteElementString("Type", "BC");
                }
                else if (defect.DefectType == ReportDefectType.DataMatrix)
                {
                    writer.WriteElementString("Type", "DM");
                }
                else if (defect.DefectType == ReportDefectType.Spectral)
                {
                    writer.WriteElementString("Type", "SC");
                }
                else
                {
                    writer.WriteElementString("Type", "DD");
                }

                // Repeat-length-monitoring flaws get no lane, matching how they are read.
                if (defect.DefectType != ReportDefectType.RepeatLengthMonitoring)
                {
                    writer.WriteElementString("LaneNumber", defect.LaneNumber.ToString());
                }

                // Every flaw gets its defect type id; BuildReportEvent turns it back into
                // DefectType.
                writer.WriteElementString("ResultDefectTypeID", XmlStringTranslator.GetDefectTypeText(defect.DefectType));

                if (defect.DefectType == ReportDefectType.Spectral)
                {//SC
                    writer.WriteElementString("ResultDeviation", e.Info);
                }

                // Repeat-length-monitoring flaws skip the detail fields and the image path.
                // Spectral flaws skip the detail fields but keep the image path.
                if (defect.DefectType != ReportDefectType.RepeatLengthMonitoring)
                {
                    if(defect.DefectType != ReportDefectType.Spectral)
                    {
                        // The QCenter flag selects size and contrast instead of dimension,
                        // tolerance and sensitivity, mirroring the ReportType.QCenter branch in
                        // BuildReportEvent.
                        if (!isQCenter)
                        {
                            if (defect.Dimension != ReportDefectDimension.None)
                            {
                                writer.WriteElementString("ResultDefectDimensionID", XmlStringTranslator.GetDefectDimensionText(defect.Dimension));
                            }
                            // A level that was not recorded is left out, as it was read.
                            if (defect.ToleranceLevel != ReportDefectToleranceLevel.None)
                            {
                                writer.WriteElementString("TolLevelID", XmlStringTranslator.GetDefectToleranceLevelText(defect.ToleranceLevel));
                            }

                            // The flag set while reading decides the element name. For example, 75
                            // is written back as RunSensitivityPerc 0.75.
                            if (defect.RunSensitivityInPerc)
                            {
                                // Shark 4000 report stores run sensitivity as a percentage, old Shark stores it as an int.
                                double perc = defect.RunSensitivity / 100.0;
                                writer.WriteElementString("RunSensitivityPerc", perc.ToString());
                            }
                            else
                            {
                                writer.WriteElementString("RunSensitivity", defect.RunSensitivity.ToString());
                            }
                        }
                        else
                        {
                            writer.WriteElementString("ResultDefectSize", defect.DefectSize.ToString());
                            writer.WriteElementString("ResultDefectContrast", defect.DefectContrast.ToString());
                        }
                    }

                    writer.WriteElementString("PathImgDefect", defect.DefectImagePath);
                }

                // Position in repeat is written for every flaw type, including repeat length
                // monitoring.
                writer.WriteStartElement("PositionInRepeat");
                writer.WriteElementString("X", defect.PositionInRepeat.X.ToString());
                writer.WriteElementString("Y", defect.PositionInRepeat.Y.ToString());
                writer.WriteEndElement();

                // Write PositionOnWeb element
                writer.WriteStartElement("PositionOnWeb");
                // Millimetres in file, metres in application
                writer.WriteElementString("X", Math.Round(1000 * defect.PositionOnWeb).ToString());
                // Closes PositionOnWeb.
                writer.WriteEndElement();

                // -1 means the count was not recorded, so the element is left out.
                if (defect.TotalFlaws >= 0)
                {
                    writer.WriteElementString("TotalFlawNumber", defect.TotalFlaws.ToString());
                }

                // Closes Flaw. Info for some defect types follows as a sibling of Flaw.
                writer.WriteEndElement();

                // Info is written only for these defect types, and only when it is not empty.
                // Spectral Info has already gone out as ResultDeviation, and Comment is not
                // written for defect events.
                if ((defect.DefectType == ReportDefectType.RepeatLengthMonitoring || defect.DefectType == ReportDefectType.Barcode || defect.DefectType == ReportDefectType.DataMatrix) && e.Info != "")
                {
                    writer.WriteElementString("Info", e.Info);
                }

            } // Defect != null
            else
            {
                // Non-defect events carry their own lane, image and position, the fields
                // BuildReportEvent reads for these types.
                if (e.Type == ReportEventType.ControlFrozen_Remaster ||
                    e.Type == ReportEventType.ControlReactivated_Remaster ||
                    e.Type == ReportEventType.LabelExchanged ||
                    e.Type == ReportEventType.Remaster)
                {
                    writer.WriteElementString("LaneNumber", e.LaneNumber.ToString());

                    if (e.Type == ReportEventType.ControlFrozen_Remaster ||
                        e.Type == ReportEventType.Remaster)
                    {
                        writer.WriteElementString("PathImgDefect", e.ImagePath);

                        writer.WriteStartElement("PositionInRepeat");
                        writer.WriteElementString("X", e.PositionInRepeat.X.ToString());
                        writer.WriteElementString("Y", e.PositionInRepeat.Y.ToString());
                        writer.WriteEndElement();

                        // Write PositionOnWeb element
                        writer.WriteStartElement("PositionOnWeb");
                        // Millimetres in file, metres in application
                        writer.WriteElementString("X", Math.Round(1000 * e.PositionOnWeb).ToString());
                        writer.WriteEndElement();
                    }
                } // ControlFrozen/Reactivated_Remaster
                // Info and Comment are written only when not empty, so empty values stay absent
                // after a save.
                if (e.Info != "")
                {
                    writer.WriteElementString("Info", e.Info);
                }

                if (e.Comment != "")
                {
                    writer.WriteElementString("Comment", e.Comment);
                }
            }

            // Closes the Event element.
            writer.WriteEndElement();
        }

        /// <summary>
        /// Sets mExit so CommandLoop stops after the command it is handling, and queues Exit behind
        /// any pending commands. When GetReportInfos has never run, there is no queue and nothing
        /// is queued.
        /// </summary>
        public override void Dispose()
        {
            mExit = true;
            if (mQueue != null)
                mQueue.Enqueue(new Command(Action.Exit, null));
        }

        /// <summary>
        /// Builds the list of reports in location. The first call starts the builder thread. With
        /// async true it clears the queue, queues a RebuildAll and returns null, and the list
        /// arrives later through ReportInfosChanged. Otherwise it re-creates the watcher, scans the
        /// directory under mMutex, stores the result in mReportInfos and returns that same
        /// collection. CommandLoop calls it with async false for RebuildAll.
        /// </summary>
        [SuppressMessage("Design", "CA1062:Validate arguments of public methods")]
        public override Collection<ReportInfo> GetReportInfos(string location, bool async)
        {
            mLocation = location;
            // Only one builder thread is ever started; later calls just change mLocation.
            if (mBuilderThread == null)
            {
                mQueue = new SynchronizedQueue<Command>();
                mBuilderThread = new Thread(CommandLoop);
                mBuilderThread.Name = "Report Info Builder Thread";
                mBuilderThread.IsBackground = true;
                mBuilderThread.Start();
            }

            if (async)
            {
                EnqueueRebuildAll(location);
                return null;
            }

            try
            {
                // If the watcher cannot be created, for example because the directory does not
                // exist, an Error command is queued. CommandLoop reports it and starts Connect
                // retries, and this call returns null.
                CreateReportDirWatcher(location);
            }
            catch (Exception ex)
            {
                EnqueueCommand(new Command(Action.Error, ex.Message));
                return null;
            }

            mMutex.WaitOne();

            try
            {
                DirectoryInfo directory = new DirectoryInfo(location);
                // Only the top folder is scanned. The watcher also covers subfolders, so changes
                // there arrive as single Add and Remove commands.
                FileInfo[] reportFiles = directory.GetFiles("*.xml", SearchOption.TopDirectoryOnly);
                // Reel files of one report must follow each other; not every file system lists
                // them by name.
                Array.Sort(reportFiles, (a, b) => string.CompareOrdinal(a.Name, b.Name));
                Collection<ReportInfo> reportInfos = new Collection<ReportInfo>();

                if (reportFiles.Length > 0)
                {
                    // Holds the paths of the group being collected. If a group passed 1000 files,
                    // storing the next path would throw inside the per-file try, whose catch drops
                    // the whole group.
                    string[] reelReportPath = new string[1000]; // assume maximally 1000 reel reports in one repeat
                    // The first file seeds combinedReport before the loop so the path test above
                    // has a ReportPath to check. The same file is read again as the first loop
                    // item, and that second read becomes the real start of the group. A first file
                    // that cannot be read seeds its path only; the loop then skips it.
                    ReportInfo combinedReport;
                    try { combinedReport = GetReportInfo(reportFiles[0].FullName); }
                    catch { combinedReport = new ReportInfo(reportFiles[0].FullName); }
                    // Number of files in the open group; 0 means no group is open.
                    int reelCount = 0;

                    // Files join a group while their path minus the last seven characters matches
                    // the group's. For a file named RunA001.xml, the key ends in "RunA" and the
                    // three digits give reel 1. A file that cannot join closes the group first,
                    // and may then start a new one.
                    foreach (FileInfo reportFile in reportFiles)
                    {
                        // A stop request ends the scan. The group collected so far still goes
                        // through the closing step below.
                        if (mExit)
                        {
                            break;
                        }

                        // go through the all xml report files in the selected report directory
                        bool bReportCanBeCombined = true;

                        try
                        {
                            // Checks that the group's path has three digits just before its last
                            // four characters. If the characters are not a number, or the path is
                            // too short, the group cannot take more files.
                            Convert.ToInt32(combinedReport.ReportPath.Substring(combinedReport.ReportPath.Length - 7, 3));
                        }
                        catch
                        {
                            bReportCanBeCombined = false;
                        }

                        try
                        {
                            // The group key comes from combinedReport, which after an unreadable
                            // first file holds only that file's path.
                            string repeat_path = combinedReport.ReportPath.Substring(0, combinedReport.ReportPath.Length - 7);
                            string currentReportPath = null;
                            ReportInfo reportInfo = null;

                            bool bReadOk = false;
                            bool bBadFile = false;
                            try
                            {
                                // Reads the file again even when it seeded combinedReport. A read
                                // failure marks the file bad, but the loop goes on.
                                reportInfo = GetReportInfo(reportFile.FullName);
                                currentReportPath = reportInfo.ReportPath.Substring(0, reportInfo.ReportPath.Length - 7);
                                bReadOk = true;
                            }
                            catch
                            {
                                bBadFile = true;
                            }

                            // An open group closes when this file is unreadable, the group path
                            // carries no number, or the key differs. The group gets its collected
                            // paths, extra overview reels are trimmed, and the group is kept only
                            // if removeExtraReelOverview agrees.
                            if (reelCount > 0) // not the first report file
                            {
                                if (!bReportCanBeCombined || bBadFile || repeat_path != currentReportPath) // cannot add the reel report to the report
                                {
                                    // Trim report path for a report only having one reel report
                                    combinedReport.SetReportPath(reelReportPath, reelCount);

                                    // Work out if the overview needs rebuilding because of a repeat restart with just one reel
                                    bool bKeepReport = removeExtraReelOverview(combinedReport, reelReportPath, reelCount);
                                    if (bKeepReport)
                                    {
                                        reportInfos.Add(combinedReport);
                                    }

                                    reelCount = 0;
                                }
                            }

                            // Still inside a group, so this file joins it. A file without its own
                            // size limits takes the group's, which matters when it replaces
                            // combinedReport below.
                            if (reelCount > 0)
                            {
                                // fill in missing Lane Lex Tolerance details
                                if (combinedReport.DefectClassificationSmallLimit > 0 && combinedReport.DefectClassificationMediumLimit > 0)
                                {
                                    if (reportInfo.DefectClassificationSmallLimit == 0 || reportInfo.DefectClassificationMediumLimit == 0)
                                    {
                                        reportInfo.DefectClassificationSmallLimit = combinedReport.DefectClassificationSmallLimit;
                                        reportInfo.DefectClassificationMediumLimit = combinedReport.DefectClassificationMediumLimit;
                                    }
                                }
                            }

                            if (bReadOk)
                            {
                                // The slot index equals the file's position within the group.
                                reelReportPath[reelCount] = reportInfo.ReportPath;

                                // A file whose overview lists several reels replaces the group's
                                // ReportInfo. A single-reel file adds its reel to the open group,
                                // or starts a group when none is open. For example, A001 and A002
                                // with one reel each give a group with two reels; if A003 lists
                                // reels 1 to 3, A003's info becomes the group, now counting three
                                // files.
                                if (reportInfo.Reels.Count > 1)
                                {
                                    combinedReport = reportInfo;
                                }
                                else if (reelCount > 0)
                                {
                                    // combined the report to the report
                                    foreach (ReportReel reel in reportInfo.Reels)
                                    {
                                        combinedReport.Reels.Add(reel);
                                    }
                                }
                                else
                                {
                                    // start to collect corresponding reel reports together
                                    combinedReport = reportInfo;
                                }

                                reelCount++;
                            }
                        }
                        catch
                        {
                            // Any other failure for this file drops the open group without adding
                            // it; the next file starts afresh.
                            reelCount = 0; // start next repeat
                        }
                    }

                    // The last group is closed the same way as inside the loop. Errors here only
                    // leave it out.
                    if (reelCount > 0)
                    {
                        try
                        {
                            // Trim report path for a report only having one reel report
                            combinedReport.SetReportPath(reelReportPath, reelCount);

                            // Work out if the overview needs rebuilding because of a repeat restart with just one reel
                            bool bKeepReport = removeExtraReelOverview(combinedReport, reelReportPath, reelCount);
                            if (bKeepReport)
                            {
                                reportInfos.Add(combinedReport);
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                // The finished list replaces the shared one while the mutex is still held.
                mReportInfos = reportInfos;
            }
            finally
            {
                mMutex.ReleaseMutex();
            }

            // Returns the shared collection itself, which AddReportInfo and RemoveReportInfo later
            // change on the builder thread.
            return mReportInfos;
        }

        /// <summary>
        /// Makes a group's reel list agree with the files collected for it, and returns whether the
        /// group should be kept. With numbered paths, reels whose number matches no file are
        /// removed one at a time while there are more reels than files. Files 001 and 002 with an
        /// overview listing reels 1, 2 and 3 lose reel 3 and are kept. The group is rejected when
        /// the counts still differ, or when unnumbered paths come with more than one file.
        /// </summary>
        private bool removeExtraReelOverview(ReportInfo report, string[] reelReportPath, int reelCount)
        {
            int[] reelNumbers = new int[reelCount];

            bool bReportCanBeCombined = true;
            int i;
            for (i = 0; i < reelCount; i++)
            {
                try
                {
                    // Same three-character slice as in GetReportInfos; the first failure stops the
                    // loop.
                    reelNumbers[i] = Convert.ToInt32(reelReportPath[i].Substring(reelReportPath[i].Length - 7, 3));
                }
                catch
                {
                    bReportCanBeCombined = false;
                    break;
                }
            }

            if (bReportCanBeCombined)
            {
                ReportReel reelToRemove;
                bool bRemove = true;
                // bRemove stops the loop when every remaining reel matches a file but the counts
                // still differ.
                while (report.Reels.Count > reelCount && bRemove)
                {
                    reelToRemove = null;
                    foreach (ReportReel reel in report.Reels)
                    {
                        bool bFound = false;
                        for (i = 0; i < reelCount; i++)
                        {
                            if (reel.ReelNumber == reelNumbers[i])
                            {
                                bFound = true;
                                break;
                            }
                        }

                        if (!bFound)
                        {
                            reelToRemove = reel;
                            break;
                        }
                    }

                    if (reelToRemove != null)
                    {
                        report.Reels.Remove(reelToRemove);
                    }
                    else
                    {
                        bRemove = false;
                    }
                }

                // Fewer reels than files, or unmatched reels left over, return false.
                if (report.Reels.Count == reelCount)
                {
                    return true;
                }
            }
            else if (reelCount == 1)
            {
                // this is the old format of one report containing all reels. (there would be nothing saved today for this case)
                // we just keep the reel report we chose before
                ReportReel reel1 = null;
                // For one unnumbered file, the first reel is removed each time, so only the last
                // reel listed remains.
                while (report.Reels.Count > reelCount)
                {
                    foreach (ReportReel reel in report.Reels)
                    {
                        reel1 = reel;
                        break;
                    }

                    report.Reels.Remove(reel1);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Replaces any previous watcher with one for *.xml files in location and its subfolders.
        /// The old one stops raising events and is disposed first, so only one watcher feeds the
        /// queue. Exceptions, for example from a directory that does not exist, go to the caller.
        /// </summary>
        private void CreateReportDirWatcher(string location)
        {
            if (mReportDirWatcher != null)
            {
                mReportDirWatcher.EnableRaisingEvents = false;
                mReportDirWatcher.Dispose();
            }

            mReportDirWatcher = new FileSystemWatcher();
            mReportDirWatcher.Path = location;
            mReportDirWatcher.IncludeSubdirectories = true;
            mReportDirWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            mReportDirWatcher.Filter = "*.xml";
            // Created, changed and deleted files all go through one handler.
            mReportDirWatcher.Changed += ReportDirWatcher_Changed;
            mReportDirWatcher.Created += ReportDirWatcher_Changed;
            mReportDirWatcher.Deleted += ReportDirWatcher_Changed;
            mReportDirWatcher.Renamed += ReportDirWatcher_Renamed;
            mReportDirWatcher.Error += ReportDirWatcher_Error;
            // Events are raised only after all handlers are attached.
            mReportDirWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A rename removes the entry under its old path and adds one under the new path.
        /// </summary>
        private void ReportDirWatcher_Renamed( object sender, RenamedEventArgs e )
        {
            try
            {
                EnqueueCommand(new Command(Action.Remove, e.OldFullPath ));
                EnqueueCommand(new Command(Action.Add, e.FullPath));
            }
            catch (Exception)
            {
                // We do not want exceptions to be thrown from the threadpool thread used when event
                // handlers are called.
            }
        }

        /// <summary>
        /// Each change queues a Remove, plus an Add unless the file was deleted. Add removes the
        /// entry again before reading the file, so a path never ends up listed twice.
        /// </summary>
        private void ReportDirWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            try
            {
                EnqueueCommand(new Command(Action.Remove, e.FullPath));
                if (e.ChangeType != WatcherChangeTypes.Deleted)
                {
                    EnqueueCommand(new Command(Action.Add, e.FullPath));
                }
            }
            catch (Exception)
            {
                // We do not want exceptions to be thrown from the threadpool thread used when event
                // handlers are called.
            }
        }

        /// <summary>
        /// Asks the builder thread to re-create the watcher for the current location, which then
        /// triggers a full rebuild. This goes straight onto the queue, skipping EnqueueCommand's
        /// size check.
        /// </summary>
        private void ReportDirWatcher_Error(object sender, ErrorEventArgs e)
        {
            try
            {
                // Assume there is some error in the watcher, try to recreate it and scan all
                mQueue.Enqueue(new Command(Action.Connect, mLocation));
            }
            catch (Exception)
            {
                // We do not want exceptions to be thrown from the threadpool thread used when event
                // handlers are called.
            }
        }

        /// <summary>
        /// Runs on the builder thread until mExit is set. Each command is run inside a try, and an
        /// exception only records its message. When the queue has emptied or an error is pending, a
        /// copy of mReportInfos is raised through OnReportInfosChanged. A burst of file events
        /// therefore gives one notification once the queue drains, and each error is reported once.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void CommandLoop()
        {
            string errorMessage = null;
            do
            {
                Command cmd = mQueue.Dequeue();
                string param = cmd.Param;

                try
                {
                    switch (cmd.Action)
                    {
                        case Action.Connect:
                            Connect(param);
                            break;

                        case Action.RebuildAll:
                            // A rebuild uses the synchronous path, which also re-creates the
                            // watcher.
                            GetReportInfos(param, false);
                            break;

                        case Action.Remove:
                            RemoveReportInfo(param);
                            break;

                        case Action.Add:
                            // Removing first keeps a changed file from appearing twice.
                            RemoveReportInfo(param);
                            AddReportInfo(param);
                            break;

                        case Action.Error:
                            // The error is reported with the next notification, and a reconnect to
                            // the current location is queued.
                            errorMessage = param;
                            EnqueueCommand(new Command(Action.Connect, mLocation));
                            break;
                            
                        case Action.Exit:
                            mExit = true;
                            break;

                        default:
                            throw new NotSupportedException("Unknown command in report info builder queue.");
                    }
                }
                catch (Exception e)
                {
                    errorMessage = e.Message;
                }

                // After an exit request the loop ends without a final notification.
                if (mExit)
                {
                    break;
                }

                // If we there is an actual problem or the queue is empty, send the event
                // but only if we've not exited the thread.
                if (mQueue.Count == 0 || errorMessage != null)
                {
                    // The snapshot is copied into a new array so handlers do not see later edits
                    // to the shared list.
                    ReportInfo[] data = new ReportInfo[mReportInfos.Count];
                    mReportInfos.CopyTo(data, 0);
                    Collection<ReportInfo> list = new Collection<ReportInfo>(data);

                    OnReportInfosChanged(new ReportInfoEventArgs(list, errorMessage));

                    // only show the error once when it appears
                    errorMessage = null;
                }
            }
            while (!mExit);
        }

        /// <summary>
        /// When more than 1024 commands are waiting, the queue is replaced by one RebuildAll. The
        /// new command is still queued after it.
        /// </summary>
        private void EnqueueCommand(Command cmd)
        {
            // We cannot store an unbounded number of commands, if we will loose the 
            // message we make up for that by rebuilding the entire list!
            if (mQueue.Count > MaxQueueSize)
            {
                EnqueueRebuildAll(mLocation);
            }
            mQueue.Enqueue(cmd);
        }

        /// <summary>
        /// A rebuild makes the pending single-file commands redundant, so they are dropped.
        /// </summary>
        private void EnqueueRebuildAll(string location)
        {
            // Clear the queue, we will rebuild all anyway. Could lead to starvation
            // if activity is high, but then again, if not the information would become
            // rather inaccurate.
            mQueue.Clear();
            mQueue.Enqueue(new Command(Action.RebuildAll, location));
        }

        /// <summary>
        /// Retry every 2 seconds until connected or just enqueue command.
        /// </summary>
        private void Connect(string location)
        {
            // On failure this sleeps 2 seconds on the builder thread and queues another Connect,
            // but only while the location is unchanged. On success it queues a full rebuild, which
            // creates the watcher again through GetReportInfos.
            try
            {
                CreateReportDirWatcher(location);
            }
            catch
            {
                System.Threading.Thread.Sleep(2000);

                // If we are still trying to connect to the same location we will retry. Note that there
                // may have already been an enqueued new attempt to watch the new location if the location
                // has in fact changed.
                if (location == mLocation)
                {
                    EnqueueCommand(new Command(Action.Connect, location));
                }

                return;
            }

            // We've successfully opened the watcher thus we will ask for a complete rebuild of the list
            EnqueueRebuildAll(location);
        }

        /// <summary>
        /// Adds one file as its own entry, without grouping it with files that share its path key.
        /// A file that cannot be read is simply left out.
        /// </summary>
        private void AddReportInfo(string path)
        {
            mMutex.WaitOne();
            try
            {
                ReportInfo report = GetReportInfo(path);
                mReportInfos.Add(report);
            }
            catch
            {
                // Do not add it when exception is thrown - we tried
            }
            finally
            {
                mMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Removes the first entry whose ReportPath equals path exactly. The return right after
        /// Remove stops the foreach before it would go on over the changed collection.
        /// </summary>
        private void RemoveReportInfo(string path)
        {
            mMutex.WaitOne();
            try
            {
                foreach (ReportInfo report in mReportInfos)
                {
                    if (report.ReportPath == path)
                    {
                        mReportInfos.Remove( report );
                        return;
                    }
                }
            }
            finally
            {
                mMutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Null until OpenReport has loaded an image, and after a load that failed.
        /// </summary>
        public override Bitmap RepeatImage { get { return mRepeatImage; } }

        /// <summary>
        /// Opens one reel of a report. After the base call, the product name picks the ReportType,
        /// ReportPath is pointed at that reel's file, and the reel's StartDistance is found (0 if
        /// no reel matches). Events are then loaded with event notifications suspended. Any load
        /// failure becomes a DataSourceException naming the file. The repeat image loads
        /// afterwards; its failure only leaves RepeatImage null.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void OpenReport(ReportInfo report, int reelNumber, ReportPositionOrigin origin)
        {
            base.OpenReport(report, reelNumber, origin);

            // Product names other than the QCenter and Shark4000 ones are read as ReportType.LEX.
            ReportType reportType = ReportType.LEX;
            if (report.ProductName.Equals("QCenter", StringComparison.OrdinalIgnoreCase))
            {
                reportType = ReportType.QCenter;
            }
            else if (report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) ||
                     report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase))
            {
                reportType = ReportType.Shark4000;
            }

            string repeatPath = "";
            try
            {
                try
                {
                    SuspendEventNotification();
                    // ReportPath now names the reel's file, which CommitReport writes back to.
                    report.ReportPath = report.GetReportPath(reelNumber);

                    double totalLengthAtStart = 0;
                    foreach (ReportReel reel in report.Reels)
                    {
                        if (reelNumber == reel.ReelNumber)
                        {
                            totalLengthAtStart = reel.StartDistance;
                            break;
                        }
                    }

                    // Loaded into a local result first, so mEventList is replaced only when the
                    // whole file was read.
                    mEventList = LoadEventList(report.ReportPath, totalLengthAtStart, reportType);
                }
                catch (Exception e)
                {
                    string error = "Could not load XML document: " + report.GetReportPath(reelNumber);
                    error += Environment.NewLine + Environment.NewLine + e.Message;
                    throw new DataSourceException(error);
                }
            }
            finally
            {
                // Notifications resume whether loading worked or threw.
                ResumeEventNotification();
            }

            // Open the repeat image
            try
            {
                // The reel file's folder becomes the base for the repeat image and for every
                // defect and event image path.
                mOpenedReportDirectory = System.IO.Path.GetDirectoryName(report.GetReportPath(reelNumber));
                repeatPath = Path.Combine(mOpenedReportDirectory, report.RepeatImagePath);
                if (mRepeatImage != null)
                {
                    // The previous image is disposed before it is replaced.
                    mRepeatImage.Dispose();
                }
                mRepeatImage = new Bitmap(repeatPath);     
                if (RotatePicture)
                {
                    // Rotating here keeps the repeat image in the same orientation as the defect
                    // images, which are rotated the same way.
                    mRepeatImage.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
            }
            catch
            {
                // If the repeat image fails to load, there is no repeat image
                mRepeatImage = null;
            }

            // Listeners are told about the new event set only after the image is ready, and the
            // freshly opened report counts as unmodified.
            OnEventSetChanged();
            Modified = false;
        }

        /// <summary>
        /// Writes the opened report back to its reel file and clears the event selection.
        /// </summary>
        public override void CommitReport()
        {
            SaveReport(Report, Report.ReportPath);
            Modified = false;
            OnEventSelectionChanged(null);
        }

        /// <summary>
        /// Saves the report to path, then copies the repeat image. An image beside the report is
        /// copied on its own. An image in a subfolder brings every file of that subfolder, without
        /// its nested folders, into the same relative subfolder beside path. Modified is cleared
        /// only when the report names a repeat image.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override void SaveReportAsXml(string path)
        {
            SaveReport(Report, path);

            // Copy the repeat image too
            if (!string.IsNullOrEmpty(Report.RepeatImagePath))
            {
                string imagedirectory = Path.GetDirectoryName(Report.RepeatImagePath);
                // An image beside the report is copied alone; its folder is the report folder,
                // whose files would overwrite the report just saved.
                string destDir = Path.Combine(Path.GetDirectoryName(path), imagedirectory);
                string sourceDir = Path.Combine(mOpenedReportDirectory, imagedirectory);
                if (imagedirectory.Length == 0)
                {
                    // With no folder part, RepeatImagePath is a bare file name in the opened
                    // report's folder. It is copied only when the folders differ and the file
                    // exists.
                    string image = Path.Combine(sourceDir, Report.RepeatImagePath);
                    if (!sourceDir.Equals(destDir) && File.Exists(image))
                        File.Copy(image, Path.Combine(destDir, Report.RepeatImagePath), true);
                }
                else if (!sourceDir.Equals(destDir))
                {
                    DirectoryInfo sourceInfo = new DirectoryInfo(sourceDir);
                    if (sourceInfo.Exists)
                    {
                        Directory.CreateDirectory(destDir);
                        // Existing files with the same name are overwritten.
                        foreach (FileInfo file in sourceInfo.GetFiles())
                        {
                            file.CopyTo(Path.Combine(destDir, file.Name), true);
                        }
                    }
                }

                Modified = false;
            }
        }

        /// <summary>
        /// Reel 0 returns every loaded event; any other reel returns only events with that
        /// ReelNumber. Both paths return a new array, so callers cannot change mEventList through
        /// it.
        /// </summary>
        public override ReportEvent[] GetAllEvents()
        {
            if (this.ReelNumber == 0)
            {
                return mEventList.ToArray();
            }
            else
            {
                Predicate<ReportEvent> match = (ReportEvent ev) =>
                {
                    return ev.ReelNumber == ReelNumber;
                };

                ReportEvent[] events = mEventList.ToArray();
                return Array.FindAll(events, match);
            }
        }

        public override Bitmap GetDefectImage(ReportDefect defect)
        {
            // Uses the defect's stored image path.
            return GetDefectImage(defect.DefectImagePath);
        }

        /// <summary>
        /// Loads a new bitmap, relative to the opened report's folder, for the caller to own. A
        /// null path or any load failure gives null.
        /// </summary>
        public override Bitmap GetDefectImage(string defectImagePath)
        {
            Bitmap img = null;
            try
            {
                if (defectImagePath == null) return null;

                string fullPathDefectImage = Path.Combine(mOpenedReportDirectory, defectImagePath);
                img = new Bitmap(fullPathDefectImage);
                if (RotatePicture)
                {
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
            }
            catch
            { }
            return img;
        }

        /// <summary>
        /// Same as GetDefectImage, but uses the event's ImagePath, which non-defect remaster events
        /// also fill in.
        /// </summary>
        public override Bitmap GetEventImage(ReportEvent evnt)
        {
            Bitmap img = null;
            try
            {
                string imgPath = evnt.ImagePath;
                if (imgPath == null) return null;

                string fullPathDefectImage = Path.Combine(mOpenedReportDirectory, imgPath);
                img = new Bitmap(fullPathDefectImage);
                if (RotatePicture)
                {
                    img.RotateFlip(RotateFlipType.Rotate180FlipNone);
                }
            }
            catch
            { }
            return img;
        }

        public override Bitmap GetReferenceImage(ReportDefect defect, Bitmap defectImage)
        {
            // Copies the defect's position and passes it to the Point overload.
            Point pt = defect.PositionInRepeat;

            Point posInRepeat = new Point(pt.X, defect.PositionInRepeat.Y);
            return GetReferenceImage(posInRepeat, defectImage);
        }
        
        /// <summary>
        /// Cuts out of the repeat image the area covered by the defect image, scaled by each
        /// image's resolution, and draws it into a new 24-bit bitmap the same pixel size as the
        /// defect image. Returns null without a repeat image. When images are rotated, the position
        /// is mirrored through the repeat image in inches. With a repeat 1000 px wide at 100 dpi, a
        /// defect 50 px wide at 100 dpi and X at 200 px, the centre 2.25 in becomes 7.75 in, so the
        /// left edge moves to 7.5 in, that is 750 px.
        /// </summary>
        public override Bitmap GetReferenceImage(Point positionInRepeat, Bitmap defectImage)
        {
            if (mRepeatImage == null)
            {
                return null;
            }
            
            if (this.RotatePicture)
            {
                //  Calculate X and Y position for rotated and flipped repeat image
                float correctedXPos = (float)(positionInRepeat.X / mRepeatImage.HorizontalResolution) + defectImage.Width/defectImage.HorizontalResolution/2;
                float correctedYPos = (float)(positionInRepeat.Y / mRepeatImage.VerticalResolution) + defectImage.Height/defectImage.VerticalResolution/2;
                correctedXPos = (mRepeatImage.Width /mRepeatImage.HorizontalResolution) - correctedXPos;
                correctedYPos = (mRepeatImage.Height / mRepeatImage.VerticalResolution) - correctedYPos;
                positionInRepeat.X = (int)System.Math.Round((correctedXPos - defectImage.Width/defectImage.HorizontalResolution/2) * mRepeatImage.HorizontalResolution);
                positionInRepeat.Y = (int)System.Math.Round((correctedYPos - defectImage.Height/defectImage.VerticalResolution/2) * mRepeatImage.VerticalResolution);
            }


            Size defectSizeInRepeat = new Size();
            // The physical size of the defect image in repeat pixels; for example, 50 px at 100
            // dpi becomes 100 px in a 200 dpi repeat image.
            defectSizeInRepeat.Width = (int)System.Math.Round((double)defectImage.Width/defectImage.HorizontalResolution * mRepeatImage.HorizontalResolution);
            defectSizeInRepeat.Height = (int)System.Math.Round((double)defectImage.Height/defectImage.VerticalResolution * mRepeatImage.VerticalResolution);

            // calculate a position and size in pixel for the defect in the repeat image
            Rectangle sourceRect = new Rectangle(positionInRepeat, defectSizeInRepeat);

            // The whole output bitmap is the target, so the source area is stretched to the defect
            // image's pixel size.
            Rectangle destRect = new Rectangle(0, 0, defectImage.Width, defectImage.Height);

            Bitmap refImage = new Bitmap(defectImage.Width, defectImage.Height, PixelFormat.Format24bppRgb);

            using (Graphics g = Graphics.FromImage(refImage))
            {
                // Bilinear interpolation smooths the scaling when the two resolutions differ.
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBilinear;
                g.DrawImage(mRepeatImage, destRect, sourceRect, GraphicsUnit.Pixel);
            }
            // The caller owns the returned bitmap; the repeat image stays with this source.
            return refImage;
        }
    }
}
