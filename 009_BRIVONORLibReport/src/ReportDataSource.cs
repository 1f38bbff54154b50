using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace BRIVONOR.Lib.Report
{
    /// <summary>
    /// Provides an interface to access to a report data source.
    /// Some settings can be changed on runtime to modify some aspects of the report's presentation
    /// or collected event data.
    /// </summary>
    /// <remarks>
    /// Reel number: if the reel number is 0, all reels of the specified report are handled.
    /// If the reel number is not 0, only the specified reel is handled.
    /// </remarks>
    public abstract class ReportDataSource : IDisposable
    {
        /// <summary>
        /// Data source settings.
        /// </summary>
        DataSourceSettings mSettings;

        /// <summary>
        /// Unreduced event list. The internal array which stores the unreduced event list.
        /// </summary>
        ReportEvent[] mUnreducedEventSet;

        /// <summary>
        /// Reduced event list. The internal array which stores the reduced event list.
        /// Calculated from unreduced event list.
        /// </summary>
        ReportEvent[] mReducedEventSet;

        /// <summary>
        /// Report information.
        /// </summary>
        ReportInfo mReport;

        /// <summary>
        /// Single reel currently open or null, if all reels are open.
        /// </summary>
        ReportReel mReel;

        /// <summary>
        /// Identifies the currently open, single reel or 0, if all reels are open.
        /// </summary>
        int mReelNumber;

        /// <summary>
        /// Identifies the currently selected position origin.
        /// </summary>
        ReportPositionOrigin mPositionOrigin;

        /// <summary>
        /// Event filter to be applied while creating the event set.
        /// Manipulated by property EventFilter.
        /// </summary>
        ReportEventFilter mEventFilter = new ReportEventCombinedFilter(
            new Collection<ReportEventFilter>(), false
        );

        /// <summary>
        /// Automatic removal of duplicate defects.
        /// Manipulated by property RemoveDuplicateDefects.
        /// </summary>
        bool mRemoveDuplicateDefects = true;

        /// <summary>
        /// Automatic removal of master events and single defects.
        /// Manipulated by property RemoveMasterAndSingleDefects.
        /// </summary>
        bool mRemoveMasterAndSingleDefects;

        /// <summary>
        /// Indicates whether the defective range, which was created by EventFilterDefectiveRange, is filtered.
        /// Set in OnEventSetChanged().
        /// </summary>
        bool mFilterDefectiveRange;

        /// <summary>
        /// Automatic mirroring of the repeat image.
        /// Manipulated by property FlipLane.
        /// </summary>
        bool mFlipLane;

        /// <summary>
        /// Automatic rotating of the repeat image.
        /// Manipulated by property RotatePicture.
        /// </summary>
        bool mRotatePicture;

        /// <summary>
        /// Indicates that the contents of the report have been changed.
        /// Set in OnEventContentsChanged().
        /// </summary>
        bool mModified;

        /// <summary>
        /// If true, no events are issued until ResumeEventNotification is called.
        /// </summary>
        bool mSuspendNotification;

        /// <summary>
        /// If true, an event selection event is waiting for notification, initiated by SuspendNotification.
        /// </summary>
        bool mEventSelectionChanged;

        /// <summary>
        /// If true, an event set event is waiting for notification, initiated by SuspendNotification.
        /// </summary>
        bool mEventSetChanged;

        /// <summary>
        /// Event sent when event set contents have changed. Argument class: none.
        /// </summary>
        public event EventHandler<EventArgs> EventSetChanged;

        /// <summary>
        /// Event sent when single event data have changed. Argument class: ReportEventEventArgs.
        /// </summary>
        public event EventHandler<ReportEventEventArgs> EventContentsChanged;

        /// <summary>
        /// Event sent when event's selection state has changed. Argument class: ReportEventEventArgs.
        /// </summary>
        public event EventHandler<ReportEventEventArgs> EventSelectionChanged;

        /// <summary>
        /// Event sent when report infos have changed.
        /// </summary>
        public event EventHandler<ReportInfoEventArgs> ReportInfosChanged;

        /// <summary>
        /// Event whose selection changed while notification was suspended,
        /// or null if more than one selection changed.
        /// </summary>
        ReportEvent mUnnotifiedSelectedEvent;

        #region ctor/dtor
        /// <summary>
        /// Creates an instance of ReportDataSource.
        /// </summary>
        /// <param name="settings"></param>
        protected ReportDataSource(IDataSourceSettings settings)
        {
            // copy data source settings
			mSettings = settings.DataSourceSettings;

			if (EventContentsChanged != null)
			{
				EventContentsChanged = null;
			}
        }

        /// <summary>
        /// Creates a data source of the given type.
        /// </summary>
        public static ReportDataSource Create(ReportDataSourceType type, IDataSourceSettings settings)
        {
            if (type == ReportDataSourceType.Xml)
                return new BRIVONOR.Lib.Report.Xml.XmlReportDataSource(settings);

            // Only Xml is supported. Any other type throws.
            throw new NotSupportedException("Invalid data source type.");
        }
        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases any resources held by the data source.
        /// </summary>
        public virtual void Dispose()
        {

        }

        #endregion

        #region Properties
        /// <summary>
        /// Report information of the opened report.
        /// </summary>
        public ReportInfo Report
        {
            get { return mReport; }
        }

        /// <summary>
        /// Single reel currently open or null, if all reels are open.
        /// </summary>
        public ReportReel Reel
        {
            get { return mReel; }
        }

        /// <summary>
        /// Number of the currently open reel or 0, if all reels are open.
        /// </summary>
        public int ReelNumber
        {
            get { return mReelNumber; }
        }

        /// <summary>
        /// Currently selected position origin.
        /// </summary>
        public ReportPositionOrigin PositionOrigin
        {
            get { return mPositionOrigin; }
        }

        /// <summary>
        /// Event filter applied while creating the event set.
        /// </summary>
        public ReportEventFilter EventFilter
        {
            get { return mEventFilter; }
            set
            {
                mEventFilter = value;
                OnEventSetChanged();
            }
        }

        /// <summary>
        /// Indicates whether the defective range is filtered.
        /// </summary>
        public bool FilterDefectiveRange
        {
            get { return mFilterDefectiveRange; }
        }

        /// <summary>
        /// Automatic removal of duplicate defects.
        /// </summary>
        public bool RemoveDuplicateDefects
        {
            get { return mRemoveDuplicateDefects; }
            set
            {
                if (value != mRemoveDuplicateDefects)
                {
                    mRemoveDuplicateDefects = value;
                    // This bypasses the suspension check and notifies listeners directly.
                    BuildReducedEventSet();

                    if (EventSetChanged != null)
                        EventSetChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Automatic removal of master events and single defects.
        /// </summary>
        public bool RemoveMasterAndSingleDefects
        {
            get { return mRemoveMasterAndSingleDefects; }
            set
            {
                if (value != mRemoveMasterAndSingleDefects)
                {
                    mRemoveMasterAndSingleDefects = value;
                    BuildReducedEventSet();

                    if (EventSetChanged != null)
                        EventSetChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Start distance according to the position origin.
        /// </summary>
        public double StartDistance
        {
            get
            {
                if (PositionOrigin == ReportPositionOrigin.JobStart)
                {
                    if (ReelNumber == 0)
                    {
                        double startDistance = 0.0;
                        // This takes the first reel's start only. When there are no reels, it
                        // returns 0.
                        foreach (ReportReel reel in this.Report.Reels)
                        {
                            startDistance = reel.StartDistance;
                            break;
                        }
                        return startDistance;
                    }
                    // Reel is set only when a single reel was opened, so it is not null here.
                    return Reel.StartDistance;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// End distance according to the position origin.
        /// </summary>
        public double EndDistance
        {
            get
            {
                if (ReelNumber == 0)
                {
                    double totalLength = 0.0;
                    // With all reels open, the lengths of all reels add up.
                    foreach (ReportReel reel in this.Report.Reels)
                    {
                        totalLength += reel.TotalLength;
                    }
                    return StartDistance + totalLength;
                }
                return StartDistance + Reel.TotalLength;
            }
        }

        /// <summary>
        /// Indicates whether event notification is suspended.
        /// </summary>
        public bool EventNotificationSuspended
        {
            get { return mSuspendNotification; }
        }

        /// <summary>
        /// Automatic mirroring of the repeat image.
        /// </summary>
        public bool FlipLane
        {
            get { return mFlipLane; }
            set { mFlipLane = value; }
        }

        /// <summary>
        /// Automatic rotating of the repeat image.
        /// </summary>
        public bool RotatePicture
        {
            get { return mRotatePicture; }
            set { mRotatePicture = value; }
        }

        /// <summary>
        /// Indicates that the contents of the report have been changed.
        /// </summary>
        public bool Modified
        {
            get { return mModified; }
            set { mModified = value; }
        }
        #endregion

        #region abstract functions
        /// <summary>
        /// Returns the actual repeat image.
        /// </summary>
        public abstract Bitmap RepeatImage { get; }
        #endregion

        #region abstract functions

        /// <summary>
        /// Returns a report info from the location.
        /// </summary>
        public abstract ReportInfo GetReportInfo(string location);

        /// <summary>
        /// Returns a report info collection starting with the last report and going back in time.
        /// </summary>
        /// <param name="location">Path to directory or other data source specific location storing
        /// the reports. If empty or null the reports of the current report are returned.
        /// </param>
        /// <param name="async"></param>
        /// <remarks>
        /// When fechting report infos from the database, this call may take several seconds.
        /// The keyword "async" tells the system to fetch the infos as backgroud job and post
        /// an event to the main thread when finished.
        /// </remarks>
        public abstract Collection<ReportInfo> GetReportInfos(string location, bool async);

        /// <summary>
        /// Writes the report back into the location opened by OpenReport.
        /// </summary>
        public abstract void CommitReport();

        /// <summary>
        /// Writes the report back into a new Xml file.
        /// Automatically changes report location in Report.
        /// </summary>
        public abstract void SaveReportAsXml(string path);
        #endregion

        #region abstract functions

        /// <summary>
        /// Retrieves all events, including those excluded by EventFilter.
        /// </summary>
        public abstract ReportEvent[] GetAllEvents();
        #endregion

        #region abstract functions

        /// <summary>
        /// Retrieves the defect image.
        /// </summary>
        public abstract Bitmap GetDefectImage(ReportDefect defect);

        /// <summary>
        /// Retrieves the defect image.
        /// </summary>
        public abstract Bitmap GetDefectImage(string defectImagePath);

        /// <summary>
        /// Retrieves the event image.
        /// </summary>
        public abstract Bitmap GetEventImage(ReportEvent evnt);

        /// <summary>
		/// Retrieves the reference image.
		/// </summary>
		public abstract Bitmap GetReferenceImage(ReportDefect defect, Bitmap defectImage);

		/// <summary>
		/// Retrieves the reference image.
		/// </summary>
		public abstract Bitmap GetReferenceImage(Point positionInRepeat, Bitmap defectImage);
        #endregion

        #region ValidateReport
        /// <summary>
        /// Validates input data according to relevant checks.
        /// </summary>
        /// <param name="reelNumber">Passing 0 validates all reels, otherwise the specified reel
        /// and all reels with a length are validated.</param>
        public void ValidateReport(int reelNumber)
        {
            // retrieve the lane map
            Dictionary<int, ReportLane> laneDict = new Dictionary<int, ReportLane>();
            Dictionary<int, ReportReel> reelDict = new Dictionary<int, ReportReel>();

            Assert(mReport.Reels.Count > 0, "Number of reels is zero.");
            Assert(mReport.Lanes.Count > 0, "Number of lanes is zero.");
            Assert(mReport.RepeatWidth > 0, "Invalid repeat width: {0}m.", mReport.RepeatWidth);
            Assert(mReport.RepeatHeight > 0, "Invalid repeat height: {0}m.", mReport.RepeatHeight);
            Assert(mReport.StartDistance >= 0, "Invalid job start distance: {0}m.", mReport.StartDistance);

            double distance = 0.0;

            foreach (ReportLane lane in mReport.Lanes)
            {
                Assert(lane.LaneNumber > 0, "Invalid lane number: {0}.", lane.LaneNumber);
                Assert(!laneDict.ContainsKey(lane.LaneNumber), "Duplicate lane number: {0}.", lane.LaneNumber);
                laneDict.Add(lane.LaneNumber, lane);

                // Lanes must be ordered left to right without overlap, with 1mm tolerance. The
                // first lane must start at 0 or later.
                Assert(lane.Left - distance >= -0.001, "Invalid left border for lane {0}: {1}m.", lane.LaneNumber, lane.Left);
                Assert(lane.Right > lane.Left, "Invalid right border for lane {0}: {1}m.", lane.LaneNumber, lane.Right);

                // store right border of earlier lane
                distance = lane.Right;
            }
            ReportEvent[] evntset = GetAllEvents();

            // Validate the event positions compared to the reel dimensions.
            double lastDistance = 0;

			foreach (ReportReel reel in mReport.Reels)
                if (reelNumber == 0 || reel.ReelNumber == reelNumber || reel.TotalLength > 0)
                {
                    Assert(reel.ReelNumber > 0, "Invalid reel number: {0}.", reel.ReelNumber);
                    Assert(!reelDict.ContainsKey(reel.ReelNumber), "Duplicate reel number: {0}.", reel.ReelNumber);
                    reelDict.Add(reel.ReelNumber, reel);

                    Assert(reel.StartDistance - lastDistance >= -0.1, "Reel {0} start distance is before end of previous reel:\n{1}m < {2}m.", reel.ReelNumber, reel.StartDistance, lastDistance);

                    // distance of previous event from job start
                    double startDistance = reel.StartDistance;

                    // distance of previous event from reel end
					double endDistance = reel.TotalLength;

                    int firstIndex = System.Array.FindIndex<ReportEvent>(evntset, delegate(ReportEvent ev)
                    {
                        return ev.ReelNumber == reel.ReelNumber;
                    });

                    if (firstIndex != -1)
                    {
                        int lastIndex = System.Array.FindLastIndex<ReportEvent>(evntset, delegate(ReportEvent ev)
                        {
                            return ev.ReelNumber == reel.ReelNumber;
                        });

                        for (int index = firstIndex; index <= lastIndex; index++)
                        {
                            // With ReelEnd as the origin, the reel's events are visited in
                            // reverse, so the monotonic checks still run from small distances to
                            // large ones. This assumes that one reel's events are contiguous in
                            // the array.
                            ReportEvent e = PositionOrigin == ReportPositionOrigin.JobStart
                                ? evntset[index]
                                : evntset[lastIndex + firstIndex - index];

                            // A missing distance from the reel end on a position event is filled
                            // in from the reel geometry. For example, start 100m, length 500m and
                            // 350m from job start give 250m.
                            if (e.Type == ReportEventType.Position && e.DistanceFromReelEnd == 0)
                            {
                                e.DistanceFromReelEnd = reel.StartDistance + reel.TotalLength - e.DistanceFromJobStart;
                            }

                            // Report control and position events are excluded from the ordering
                            // checks.
                            if (e.Type != ReportEventType.ReportSave && e.Type != ReportEventType.ReportStart && e.Type != ReportEventType.ReportStop && e.Type != ReportEventType.Position)
                            {
                                // Get distance from job start for current event.
                                double eventStart = e.DistanceFromJobStart;

                                // The tolerances are small, from 1mm to 20mm, and absorb rounding
                                // in the stored distances.
                                Assert(eventStart - startDistance >= -0.01, "Event distance from job start before previous event or reel start:\n{0}m < {1}m.", eventStart, startDistance);

                                startDistance = eventStart;

                                // Get distance from reel end for current event.
                                double eventEnd = e.DistanceFromReelEnd;

                                Assert(endDistance - eventEnd >= -0.01, "Event distance from reel end is behind previous event or reel length:\n{0}m > {1}m.", eventEnd, endDistance);

                                endDistance = eventEnd;

                                // If this event is a defect, do additional checking.
                                if (e.Type == ReportEventType.Defect && e.Defect.DefectType != ReportDefectType.RepeatLengthMonitoring)
                                {
                                    ReportDefect defect = e.Defect;

                                    // Check the lane number for validity.
                                    Assert(laneDict.ContainsKey(defect.LaneNumber), "Invalid defect lane number: {0}.", defect.LaneNumber);
                                    ReportLane lane = laneDict[defect.LaneNumber];

                                    // Check the x-position for validity.
                                    double positionOnWeb = defect.PositionOnWeb;
                                    Assert(positionOnWeb - lane.Left >= -0.01 && lane.Right - positionOnWeb >= -0.01,
                                    "Defect x-position ({0}m) is not inside borders of lane {1} [{2}m..{3}m].", positionOnWeb, lane.LaneNumber, lane.Left, lane.Right);

                                    // Check the defect's position in repeat for validity.
                                    Point positionInRepeat = defect.PositionInRepeat;
                                    Assert(positionInRepeat.X >= 0, "Invalid defect x-position in repeat: {0}.", positionInRepeat.X);
                                    Assert(positionInRepeat.Y >= 0, "Invalid defect y-position in repeat: {0}.", positionInRepeat.Y);
                                }
                            }
                        }
                        // Reels without events leave lastDistance unchanged, so the next reel is
                        // compared against the last reel that had events.
                        lastDistance = Math.Round(reel.StartDistance + reel.TotalLength, 3);

                        Assert(lastDistance - startDistance >= -0.02, "Event distance from job start is behind end of reel {0}:\n{1}m > {2}m.", reel.ReelNumber, startDistance, lastDistance);

                        Assert(endDistance >= 0, "Invalid event distance from end of reel {0}: {1}m.", reel.ReelNumber, endDistance);
                    }
                }
            // Make sure that all events belong to known reels.
            System.Array.ForEach<ReportEvent>(evntset, delegate(ReportEvent e)
            {
                Assert(reelDict.ContainsKey(e.ReelNumber), "Event with invalid reel number found: #{0}", e.ReelNumber);
            });
        }

        /// <summary>
        /// Check supplied condition, give error if missing.
        /// </summary>
        static void Assert(bool condition, string message, params object[] args)
        {
            if (!condition)
                throw new DataSourceException(string.Format(message, args));
        }
        #endregion

        #region Event handling
        /// <summary>
        /// Fires EventSetChanged event.
        /// </summary>
        public virtual void OnEventSetChanged()
        {
            // While suspended, the set is not even rebuilt. ResumeEventNotification rebuilds it
            // once.
            if (mSuspendNotification)
            {
                mEventSetChanged = true;
                return;
            }

			ReportEvent[] srcEvents = GetAllEvents();

			ReportEvent[] filteredEvents;
			// compile event filters
            if (EventFilter.Active)
            {
				filteredEvents = System.Array.FindAll<ReportEvent>(srcEvents, delegate(ReportEvent ev)
				{
					return mEventFilter.Matches(ev);
				});
				mFilterDefectiveRange = mEventFilter.FilterDefectiveRange();
            }
            else
            {
				filteredEvents = srcEvents;
                mFilterDefectiveRange = false;
            }

			// The reduced set is built from the filtered events only. Duplicate grouping therefore
			// ignores events that were filtered out.
			mUnreducedEventSet = filteredEvents;
			BuildReducedEventSet();
			
			if (EventSetChanged != null) 
                EventSetChanged(this, EventArgs.Empty);

            mEventSetChanged = false;
        }

        /// <summary>
        /// Fires EventContentsChanged event, then rebuilds the set, as the change may move the event
        /// in or out of the filtered set.
        /// </summary>
        public virtual void OnEventContentsChanged(ReportEvent evnt)
        {
            Modified = true;

            if (!mSuspendNotification && EventContentsChanged != null)
                EventContentsChanged(this, new ReportEventEventArgs(evnt));

            OnEventSetChanged();
        }

        /// <summary>
        /// Fires EventSelectionChanged event.
        /// </summary>
        public virtual void OnEventSelectionChanged(ReportEvent evnt)
        {
            if (mSuspendNotification)
            {
                // issue event at ResumeEventNotification
                mUnnotifiedSelectedEvent = mEventSelectionChanged ? null : evnt;
                mEventSelectionChanged = true;
                return;
            }

            if (EventSelectionChanged != null)
                EventSelectionChanged(this, new ReportEventEventArgs(evnt));

            mEventSelectionChanged = false;
        }

        /// <summary>
        /// Fires ReportInfosChanged event.
        /// </summary>
        public virtual void OnReportInfosChanged(ReportInfoEventArgs e)
        {
            if (ReportInfosChanged != null)
                ReportInfosChanged(this, e);
        }
        #endregion

        #region OpenReport
        /// <summary>
        /// Opens a report. Must be called once before any events are accessed.
        /// </summary>
        public virtual void OpenReport(ReportInfo report, int reelNumber, ReportPositionOrigin origin)
        {
            // Distances from the reel end mean nothing across several reels.
            if (origin == ReportPositionOrigin.ReelEnd && reelNumber == 0)
                throw new InvalidOperationException("ReportPositionOrigin.ReelEnd can only be used with single reels.");

            mReel = null;
            if (reelNumber != 0)
                mReel = report.GetReel(reelNumber);
			report.CurrentReel = reelNumber;
			
			// With all reels open, CurrentReel is set to the first reel, or left at 0 when there
			// are no reels.
			if ( reelNumber == 0 )
			{
				foreach (ReportReel reel in report.Reels)
				{
					report.CurrentReel = reel.ReelNumber;
					break;
				}
			}

            mReelNumber = reelNumber;
            mPositionOrigin = origin;
            mReport = report;

            // copy lane settings
            ReportInfo infoReport = GetReportInfo(report.GetReportPath(reelNumber));
            // The lanes are replaced rather than merged, so lanes from an earlier open do not pile
            // up.
            mReport.Lanes.Clear();
            foreach (ReportLane lane in infoReport.Lanes)
                mReport.Lanes.Add(lane);
        }
        #endregion

        #region GetReducedEventSet
        /// <summary>
        /// Returns the unreduced event set.
        /// </summary>
        public ReportEventSet GetUnreducedEventSet()
        {
            return new ReportEventSet(this, mUnreducedEventSet);
        }

        /// <summary>
        /// Returns the reduced event set.
        /// This call is fast, because it just wraps the mReducedEventSet array.
        /// </summary>
        public ReportEventSet GetReducedEventSet()
        {
            return new ReportEventSet(this, mReducedEventSet);
        }

        /// <summary>
        /// Returns the selected events.
        /// </summary>
        public ReportEvent[] GetSelectedEvents()
        {
            // This returns null or throws if no event set has been built yet, because
            // OnEventSetChanged has not run.
            return System.Array.FindAll<ReportEvent>(mUnreducedEventSet, delegate(ReportEvent e)
            {
                return e.Selected;
            });
        }
        #endregion

        /// <summary>
        /// Executes an event action in proper event order.
        /// </summary>
        public void ActionOnEvent(ReportEvent evnt, bool withDuplicates, Action<ReportEvent> action)
        {
            action(evnt);

            if (evnt.IsMasterDefect && withDuplicates)
            {
                // The caller may already have suspended notification. Suspending again would
                // throw, and resuming here would end the caller's batch too early.
                bool lastWasSuspended = EventNotificationSuspended;
                if (!lastWasSuspended)
                    SuspendEventNotification();

                do
                {
                    // The chain is circular. The walk starts at the newest duplicate, moves toward
                    // older ones, and stops at the master, which has a non-zero count. The action
                    // therefore runs twice on the master. Notification is suspended so that
                    // listeners get one batched change.
                    evnt = evnt.Defect.Duplicate;
                    action(evnt);
                }
                while (evnt.Defect.DuplicateCount == 0);

                if (!lastWasSuspended)
                    ResumeEventNotification();
            }
        }

        /// <summary>
        /// Select or deselects an event optionally with duplicates and sends out notification event.
        /// </summary>
        public void Select(ReportEvent evnt, bool withDuplicates, bool selected)
        {
            ActionOnEvent(evnt, withDuplicates, delegate(ReportEvent e)
            {
                e.Selected = selected;
            });
        }

		/// <summary>
		/// Deselect all events
		/// </summary>
		public void DeselectAllEvents()
		{
			// This notifies nobody, because nothing here calls OnEventSelectionChanged while it is
			// suspended.
			SuspendEventNotification();

			ReportEvent[] events = GetAllEvents();
			System.Array.ForEach<ReportEvent>(events, delegate(ReportEvent e)
			{
				e.Selected = false;
			});

			ResumeEventNotification();
		}

        /// <summary>
        /// Returns the event distance according to the position origin.
        /// </summary>
        public double GetDistance(ReportEvent e)
        {
            if (PositionOrigin == ReportPositionOrigin.JobStart)
                return e.DistanceFromJobStart;
            else
                return e.DistanceFromReelEnd;
        }

        #region CreateEvent
        /// <summary>
        /// Creates a new event object, copying reel, distance and time from template.
        /// </summary>
        protected virtual ReportEvent CreateEvent(ReportEventType type, ReportEvent template)
        {
            ReportEvent e = CreateEvent(type);
            e.ReelNumber = template.ReelNumber;
            e.DistanceFromJobStart = template.DistanceFromJobStart;
            e.DistanceFromReelEnd = template.DistanceFromReelEnd;
            e.Time = template.Time;
            return e;
        }

        /// <summary>
        /// Creates a new event object.
        /// </summary>
        protected virtual ReportEvent CreateEvent(ReportEventType type)
        {
            if (type == ReportEventType.Defect)
                return new ReportDefect();

            return new ReportEvent(type);
        }
        #endregion

        #region ToString
        /// <summary>
        /// Retrieves a description string for debugging purposes.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Data Source: {0}-{1}", this.Report.JobName, this.Report.JobNumber);
        }
        #endregion

		#region Change Notification
		/// <summary>
		/// Posts no notification events until ResumeEventNotification is called.
		/// </summary>
		public void SuspendEventNotification()
		{
			// Suspension does not nest. Each suspend must be matched by exactly one resume.
			if (mSuspendNotification)
				throw new InvalidOperationException("Notification is already suspended. Call ResumeNotification() after SuspendNotification().");
            mSuspendNotification = true;
		}

		/// <summary>
		/// Continues notification.
		/// </summary>
		public void ResumeEventNotification()
		{
            if (!mSuspendNotification) 
				throw new InvalidOperationException("Notification is not suspended. Call SuspendNotification() before ResumeNotification().");
            mSuspendNotification = false;

            // The set is rebuilt before the selection notification, so listeners see the current
            // events.
            if (mEventSetChanged)
                OnEventSetChanged();

			if (mEventSelectionChanged)
				OnEventSelectionChanged(mUnnotifiedSelectedEvent);
        }
        #endregion

        #region ReducedEventSet
        /// <summary>
        /// Builds the reducedEventSet from the unreducedEventSet.
        /// The reduced event set contains the events to be actually displayed.
        /// Duplicate defects are chained to their master defect and omitted,
        /// defective ranges are enclosed by range begin and end events.
        /// </summary>
        void BuildReducedEventSet()
        {
            // Maximum distance between two defects in the same defective range.
            double maxDefectDistanceInRange = Math.Max(mSettings.MaxDefectDistanceInRange, (mSettings.MaxDuplicateGap + 0.5) * this.Report.RepeatHeight);

            // Defects closing a defective range
            List<ReportEvent> targetList = new List<ReportEvent>();

            List<ReportEvent> openMasters = new List<ReportEvent>();
            // With RemoveMasterAndSingleDefects only the events that are no defects and the
            // defective range markers stay in the reduced set.
            bool removeAll = mRemoveMasterAndSingleDefects;
            ReportEvent lastDefect = null;
            int numEvents = 0;

			int defectiveRangeState;  // 1 = in defective range, 0 = not

            // The distances come from GetDistance, so this assumes the unreduced set is in
            // increasing order for the current position origin.
            foreach (ReportEvent it in mUnreducedEventSet)
            {
                // calc distance from start
                double dist = GetDistance(it);

                // close all pot. masters until dist
                numEvents += CloseOpenMasters(openMasters, dist, removeAll);

                // This count must equal the number of events the second pass writes. The array is
                // sized from it, so any mismatch leaves null slots or overflows the array.
                if ( it.Defect == null || !removeAll)
                    numEvents++;

                ReportDefect defect = it.Defect;
                if (defect != null)
                {
                    // was there a defect before ?
                    if (lastDefect != null)
                        // if defective range has to be closed
                        if (dist - GetDistance(lastDefect) > maxDefectDistanceInRange)
                            targetList.Add(lastDefect);

                    // remember last defect
                    lastDefect = it;

                    // initialize defect
                    defect.Duplicate = null;
                    // The chain links and counts are reset on every rebuild. Without this, links
                    // from an earlier build would still hold and fake matches.
                    defect.DuplicateCount = 0;

                    foreach (ReportEvent master in openMasters)
                    {
                        // is duplicate
                        if (IsDuplicateMatch(it, master))
                        {
                            // insert defect into the master's duplicate chain
                            defect.Duplicate = master.Defect.Duplicate;

                            // Only the first matching open master takes the defect, so the order
                            // of openMasters decides ties.
                            master.Defect.Duplicate = it;
                            master.Defect.DuplicateCount++;

                            // duplicate is not counted
                            if (!removeAll)
                                numEvents--;

                            break;
                        }
                    }

                    // no master defect found
                    if (defect.Duplicate == null)
                    {
                        // insert event as new master defect
                        defect.Duplicate = it;
						// A master links to itself with a count of 1. A defect that is still null
						// after the master loop is therefore the only sign that no match was
						// found.
						defect.DuplicateCount = 1;

						openMasters.Add(it);
					}
                }
            }

            // double.MaxValue closes every remaining master, so chains that are too short are
            // dissolved and counted at the end.
            numEvents += CloseOpenMasters(openMasters, double.MaxValue, removeAll);

            // add last defect ?
            if (lastDefect != null)
                targetList.Add(lastDefect);

            // allow space for begin/end defective range
            mReducedEventSet = new ReportEvent[numEvents + 2 * targetList.Count];

			defectiveRangeState = 0;
            // This default is overwritten per event below. The event that is processed last with a
            // non-negative row or repeat number decides the final value.
            if (this.Report.ProductName.Equals("Shark4000", StringComparison.OrdinalIgnoreCase) ||
                this.Report.ProductName.Equals("SHARK 4000", StringComparison.OrdinalIgnoreCase))
                this.Report.IsRowNumber = false;  //reports don't have row number
            else
                this.Report.IsRowNumber = true;  //reports have row number
			this.Report.MaxRowOrRepeatNumber = 0;

            using (IEnumerator<ReportEvent> rangesEnum = targetList.GetEnumerator())
            {
                bool lastRangeFinished = rangesEnum.MoveNext();
                int i = 0;
                foreach (ReportEvent it in mUnreducedEventSet)
                {
                    // A begin marker goes in front of the first defect after any range end. This
                    // includes a duplicate defect, because the marker is written before the
                    // duplicate check.
                    if (it.Defect != null && defectiveRangeState != 1)
                    {
						ReportEvent rangeBegin = CreateEvent(ReportEventType.DefectiveRangeBegin, it);
						rangeBegin.DataSource = this;

						mReducedEventSet[i++] = rangeBegin;
						defectiveRangeState = 1;
                    }

                    // Duplicates stay reachable through their master's chain but are left out of
                    // the reduced array.
                    if (!it.IsDuplicateDefect)
                    {
                        if (it.Defect == null || !removeAll)
                            mReducedEventSet[i++] = it;
                    }

                    // targetList holds the closing defects in event order, so one enumerator
                    // advanced in step with the events is enough.
                    if (lastRangeFinished && it == rangesEnum.Current)
                    {
						ReportEvent rangeEnd = CreateEvent(ReportEventType.DefectiveRangeEnd, it);
						rangeEnd.DataSource = this;

						mReducedEventSet[i++] = rangeEnd;
						defectiveRangeState = 0;
                        lastRangeFinished = rangesEnum.MoveNext();
                    }

                    // get max row number
                    if(it.RepeatNumber >= 0)
                    {
                        if(this.Report.MaxRowOrRepeatNumber < it.RepeatNumber)
					        this.Report.MaxRowOrRepeatNumber = it.RepeatNumber;
                        this.Report.IsRowNumber = false;  //reports don't have row number
                    }
                    // When an event has both numbers, the row number wins because it is checked
                    // second.
                    if (it.RowNumber >= 0)
                    {
                        if (this.Report.MaxRowOrRepeatNumber < it.RowNumber)
                            this.Report.MaxRowOrRepeatNumber = it.RowNumber;
                        this.Report.IsRowNumber = true;  //reports have row number
                    }
                }
            }
        }
        /// <summary>
        /// Checks if one event is a duplicate of the other.
        /// </summary>
        bool IsDuplicateMatch(ReportEvent e1, ReportEvent e2)
        {
            ReportDefect d1 = e1.Defect;
            ReportDefect d2 = e2.Defect;

            return e1.State == e2.State
				&& d1.TotalFlaws < 2
				&& d2.TotalFlaws < 2
				&& Math.Abs(d1.PositionOnWeb - d2.PositionOnWeb) <= mSettings.MaxDuplicatePositionOnWebDistance
				&& d1.RunSensitivity == d2.RunSensitivity
				&& d1.ToleranceLevel == d2.ToleranceLevel;
        }

        /// <summary>
        /// Remove/close open masters (master defects outside of max distance).
        /// </summary>
        int CloseOpenMasters(List<ReportEvent> openMasters, double dist, bool removeAll)
        {
            // Calculated the maximum distance between two Rs, which defines
            // event duplicates
            double maxDuplicateGap = (mSettings.MaxDuplicateGap + 0.5)* this.Report.RepeatHeight;

            // counts restored duplicates
            int numRemoved = 0;
			// A master leaves the open list once the distance since its newest chain member
			// exceeds MaxDuplicateGap plus half a repeat, in repeat heights, or once its chain
			// holds MaxDuplicateCount events. Example: a gap setting of 2 and a repeat height of
			// 0.5m give a window of 1.25m.
			openMasters.RemoveAll(delegate(ReportEvent master)
			{
                ReportEvent duplicate = master.Defect.Duplicate;
                int duplicateCount = master.Defect.DuplicateCount;

                // keep master open while within gap and below max duplicate count
                if (dist - GetDistance(duplicate) <= maxDuplicateGap && duplicateCount < mSettings.MaxDuplicateCount)
                    return false;

                // not enough duplicates: dissolve the duplicate chain
                if (duplicateCount < mSettings.MinDuplicateCount)
                {
					// A chain below MinDuplicateCount is dissolved, so its duplicates count as
					// visible events again. The master was already counted, which is why
					// DuplicateCount - 1 is added back.
					if (!removeAll)
						numRemoved += (master.Defect.DuplicateCount - 1);

	                // Walks the circular chain, starting from the newest member and ending at the
	                // master. The master's own link points to the newest member, and that link is
	                // cleared last, which ends the loop. Every member is left with a null
	                // Duplicate and a count of 0.
	                do
                    {
						ReportDefect masterDefect = duplicate.Defect;

                        // The link is read before it is cleared, or the walk would lose the rest
                        // of the chain.
                        duplicate = masterDefect.Duplicate;
                        masterDefect.Duplicate = null;

                        masterDefect.DuplicateCount = 0;
                    }
                    while ( duplicate != null );
                }
                return true;
            });
            return numRemoved;
        }
        #endregion
    }
}
