namespace BRIVONOR.Lib.Report {
	using System;
    using System.Drawing;
	using System.Text;

    /// <summary>Basic event</summary>
    /// <remarks>This class represents an event in the report. In the report you can find events of various
    /// sub-classing types. This class provides common properties valid for all sub-classing types. </remarks>
    public class ReportEvent {
        /// <summary>Report data source holding the event</summary>
        protected ReportDataSource mDataSource;

        /// <summary>Event type</summary>
        private ReportEventType mType;

        /// <summary>Event information</summary>
        private string mInfo = "";

        /// <summary>Event state</summary>
        private ReportEventState mState = ReportEventState.Active;

        /// <summary>Reel number of the event</summary>
        private int mReelNumber;

        /// <summary>Lane number of the event</summary>
        private int mLaneNumber;

        /// <summary>Position of the defect in the underlying repeat</summary>
        private Point mPositionInRepeat;
        
        /// <summary>Position of the defect on the web</summary>
        private float mPositionOnWeb;

        /// <summary>Path to the camera image of the defect</summary>
        private string mImagePath;

        /// <summary>The distance from the beginning of the job</summary>
        private double mDistanceFromJobStart;

        /// <summary>Distance from the end of the reel in mm</summary>
        private double mDistanceFromReelEnd;

        /// <summary>The time of the event</summary>
        private DateTime mTime;

        /// <summary>The row number of this event</summary>
        private int mRowNumber = -1;

        /// <summary>The absolute repeat number of this event</summary>
        private int mRepeatNumber = -1;

        /// <summary>Operator comment for this event</summary>
        private string mComment = "";

        /// <summary>Is event selected?</summary>
        private bool mSelected;

        //=======================================================================

        /// <summary>Creates a new report event instance</summary>
        /// <param name="type">Event type</param>
        /// <remarks>Constructor with event type parameter. The constructor is internal because users of the report
        /// library shouldn't be able to create event instances. Instances are created by the query methods of the 
        /// <see cref="ReportDataSource">ReportDataSource</see> class.</remarks>
        internal ReportEvent(ReportEventType type) {
            // The type is fixed at construction; no setter exists, so a subclass can change what
            // is reported only by overriding Type.
            mType = type;
        }

        //=======================================================================

        /// <summary>Report data source holding the event</summary>
        /// <value>Report data source</value>
        /// <remarks>This property stores the report data source holding the event.</remarks>
        internal ReportDataSource DataSource {
            get { return(mDataSource); }
            set { mDataSource = value; }
        }// DataSource

        //=======================================================================

        /// <summary>Event type</summary>
        /// <value>Event type</value>
        /// <remarks>Returns the event type.</remarks>
        public virtual ReportEventType Type {
            get { return(mType); }
        }// Type

        //=======================================================================

        /// <summary>Event information</summary>
        /// <value>Event information</value>
        /// <remarks>Event informations depends on the <b>Type</b> of event. This can
        /// e.g. be the defect class.</remarks>
        public string Info {
            get { return(mInfo); }
            set {
                if (mInfo != value) {
                    mInfo = value;
                    // The notification goes out only on a real change and only once the event is
                    // attached to a data source, so values set before attachment raise nothing.
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// Info

        //=======================================================================

        /// <summary>Event state</summary>
        /// <value>Event state</value>
        /// <remarks>The event state defines if an event has been added later, or if it has been
        /// removed (deleted) again.</remarks>
        public virtual ReportEventState State {
            get { return(mState); }
            set {
                if (mState != value) {
                    mState = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// State

        //=======================================================================

        /// <summary>Reel number of the event</summary>
        /// <value>Reel number</value>
        /// <remarks>Each event belongs to a reel. With this property you can
        /// set the reel number.</remarks>
        public virtual int ReelNumber {
            get { return(mReelNumber); }
            set {
                if (mReelNumber != value) {
                    mReelNumber = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// ReelNumber

        //=======================================================================

        /// <summary>Lane number of the event</summary>
        /// <value>Lane number</value>
        /// <remarks>Each event can belong to a lane (an image can contain
        /// more than one lane = cross direction strip).</remarks>
        public virtual int LaneNumber {
            get { return(mLaneNumber); }
            set {
                if (mLaneNumber != value) {
                    mLaneNumber = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// LaneNumber

        //=======================================================================

        /// <summary>Position of the defect in the underlying repeat</summary>
        /// <value>Position in repeat</value>
        /// <remarks>This property holds the position of the defect in the underlying
        /// repeat.</remarks>
        public virtual Point PositionInRepeat {
            get { return(mPositionInRepeat); }
            set {
                if (mPositionInRepeat != value) {
                    mPositionInRepeat = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// PositionInRepeat

        //=======================================================================
        
        /// <summary>Position on the web in mm (web only)</summary>
        /// <value>Position on the web in meter</value>
        /// <remarks>This property is only valid for web inspections with the possibility
        /// to have more than one lane. It defines the position of a defect on the web.</remarks>
        public virtual double PositionOnWeb {
            get { return(mPositionOnWeb); }
            set {
                if (mPositionOnWeb != value) {
                    // The value is stored as float, so the stored value can differ from the one
                    // compared; setting a double that does not round-trip through float raises the
                    // change notification again on every repeated assignment.
                    mPositionOnWeb = (float) value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// PositionOnWeb

        //=======================================================================
        
        /// <summary>Image path</summary>
        /// <value>Image path</value>
        /// <remarks>Path to the defect image. This is the connection between the report and
        /// the image files.</remarks>
        public virtual string ImagePath {
            get { return(mImagePath); }
            set {
                if (mImagePath != value) {
                    mImagePath = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// ImagePath

        //=======================================================================

        /// <summary>The distance from the beginning of the job</summary>
        /// <value>Distance</value>
        /// <remarks>This property returns the distance from the beginning of the job. This property must be filled, because
        /// every event stores the distance location. </remarks>
        public virtual double DistanceFromJobStart {
            get { return(mDistanceFromJobStart); }
            set {
                if (mDistanceFromJobStart != value) {
                    mDistanceFromJobStart = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// DistanceFromJobStart

        //=======================================================================

        /// <summary>Distance from the end of the reel</summary>
        /// <value>Distance from end of reel</value>
        /// <remarks>Distance in mm from the end of the reel.</remarks>
        public virtual double DistanceFromReelEnd {
            get { return(mDistanceFromReelEnd); }
            set {
                if (mDistanceFromReelEnd != value) {
                    mDistanceFromReelEnd = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// DistanceFromReelEnd

        //=======================================================================

        /// <summary>(read-only) Get end position for defect</summary>
        /// <value>Distance</value>
        /// <remarks>Returns the end position for the defect from the beginning of the job. This for example is important for
        /// defects resulting from duplication of other defects.</remarks>
        public double EndDistanceFromJobStart {
            get { 
                if (IsMasterDefect) {
                    // For a master defect the end lies at its Duplicate, so the range runs from
                    // this event's start to that event's position.
                    return(Defect.Duplicate.DistanceFromJobStart);
                }
                return(DistanceFromJobStart);
            }
        }// EndDistanceFromJobStart

        //=======================================================================
        
        /// <summary>(read-only) Get end position for defect</summary>
        /// <value>Distance</value>
        /// <remarks>Returns the end position for the defect from the beginning of the reel. This for example is important for
        /// defects resulting from duplication of other defects.</remarks>
        public double EndDistanceFromReelEnd {
            get { 
                if (IsMasterDefect) {
                    return(Defect.Duplicate.DistanceFromReelEnd);
                }
                return(DistanceFromReelEnd);
            }
        }// EndDistanceFromReelEnd

        //=======================================================================

        /// <summary>(read-only) Get row number for defect</summary>
        /// <value>Row</value>
        /// <remarks>Returns the row number for the end position for the defect. This for example is important for
        /// defects resulting from duplication of other defects.</remarks>
        public int EndRowFromJobStart {
            get { 
                if (IsMasterDefect) {
                    // Non-master events report 0 here rather than their own row number, unlike the
                    // distance properties, which fall back to the event's own value.
                    return(Defect.Duplicate.RowNumber);
                }
                return(0);
            }
        }// EndRowFromJobStart

        //=======================================================================
        
        /// <summary>(read-only) Get repeat number for defect</summary>
        /// <value>Repeat</value>
        /// <remarks>Returns the repeat number for the end position fro the defect. This for example is important for
        /// defects resulting from duplication of other defects.</remarks>
        public int EndRepeatFromJobStart {
            get { 
                if (IsMasterDefect) {
                    // As with the end row, non-master events report 0 instead of their own repeat
                    // number.
                    return(Defect.Duplicate.RepeatNumber);
                }
                return(0);
            }
        }// EndRepeatFromJobStart

        //=======================================================================

        /// <summary>Time of event</summary>
        /// <value>Time</value>
        /// <remarks>The time the event ocurred.</remarks>
        public virtual DateTime Time {
            get { return(mTime); }
            set {
                if (mTime != value) {
                    mTime = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// Time

        //=======================================================================
        
        /// <summary>Row number</summary>
        /// <value>Row number</value>
        /// <remarks>The row number (absolute row number from start of job).</remarks>
        public virtual int RowNumber {
            get { return (mRowNumber); }
            set {
                if (mRowNumber != value) {
                    mRowNumber = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// RowNumber

        //=======================================================================

        /// <summary>Repeat number</summary>
        /// <value>Repeat number</value>
        /// <remarks>The repeat number (absolute repeat number from start of job).</remarks>
        public virtual int RepeatNumber {
            get { return(mRepeatNumber); }
            set {
                if (mRepeatNumber != value) {
                    mRepeatNumber = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// RepeatNumber

        //=======================================================================

        /// <summary>Operator comment</summary>
        /// <value>Comment</value>
        /// <remarks>Every defect can get an operator comment which is stored in this
        /// property.</remarks>
        public virtual string Comment {
            get { return(mComment); }
            set {
                if (mComment != value) {
                    mComment = value;
                    if (mDataSource != null) mDataSource.OnEventContentsChanged(this);
                }
            }
        }// Comment

        //=======================================================================
        
        /// <summary>Is event defect?</summary>
        /// <value>Defect</value>
        /// <remarks>Returns the report event set as <b>ReportDefect</b>. Returns <b>null</b> if the 
        /// report event is not <i>defect</i> type. This property is merely useful because it avoids 
        /// costly type casting.</remarks>
        public virtual ReportDefect Defect {
            // Subclasses may override this, so IsMasterDefect, IsDuplicateDefect and Master follow
            // the override rather than the runtime type.
            get { return (this as ReportDefect); }
        }// Defect

        //=======================================================================

        /// <summary>Is event selected?</summary>
        /// <value>Selected</value>
        /// <remarks>Defines if the event is selected.</remarks>
        public virtual bool Selected {
            get { return(mSelected); }
            set {
                // Events that cannot be selected silently ignore the assignment and raise no
                // notification, so Selected stays false for them.
                if (CanSelect && (mSelected != value)) {
                    mSelected = value;
                    if (mDataSource != null) mDataSource.OnEventSelectionChanged(this);
                }
            }
        }// Selected

        //=======================================================================

        /// <summary>Is defect master defect?</summary>
        /// <value>Master defect or not</value>
        /// <remarks>Defines if this event (defect) is the master defect for duplicates.</remarks>
        public bool IsMasterDefect {
            // Master status depends only on DuplicateCount being non-zero, not on Duplicate being
            // set; the End... properties read Defect.Duplicate directly and rely on it being set
            // whenever this is true.
            get { return (Defect != null && Defect.DuplicateCount != 0); }
        }// IsMasterDefect

        //=======================================================================

        /// <summary>Is defect duplicated defect?</summary>
        /// <value>Duplicated defect or not</value>
        /// <remarks>Defines if this event (defect) is a duplicated defect (from master defect).</remarks>
        public bool IsDuplicateDefect {
            // A duplicate is a defect that points to another event but has no duplicates of its
            // own; a defect with DuplicateCount above zero counts as master even when it also has
            // a Duplicate.
            get { return (Defect != null && Defect.Duplicate != null && Defect.DuplicateCount == 0); }
        }// IsDuplicateDefect

        //=======================================================================

        /// <summary>Find master defect</summary>
        /// <value>Master defect</value>
        /// <remarks>Returns the master defect for this event (defect). if IsDuplicateDefect is false, this returns <b>this</b>.</remarks>
        public ReportEvent Master {
            get { 
                if (IsDuplicateDefect) {
                    ReportEvent e = this;
                    // follow the duplicate chain until an event with duplicates (the master) is reached
                    while (e.Defect.DuplicateCount == 0) {
                        e = e.Defect.Duplicate;
                    }
                    return(e);
                } else {
                    return(this);
                }
            }// get
        }// Master

        //=======================================================================

        /// <summary>[Virtual] Can event be selected?</summary>
        /// <value>Can select or not</value>
        /// <remarks>Some report events cannot be selected (like the section begin and end event).</remarks>
        public virtual bool CanSelect {
            // Range begin and end markers are excluded; every other event type, including
            // subclasses that do not override this, is selectable.
            get { return ((Type != ReportEventType.DefectiveRangeBegin) && (Type != ReportEventType.DefectiveRangeEnd)); }
        }// CanSelect

        //=======================================================================

        /// <summary>Returns information of event</summary>
        /// <returns>Information stored in the event</returns>
        /// <remarks>Overloaded ToString() method. Returns the information of the event in the report event.</remarks>
        public override string ToString() {
            StringBuilder s = new StringBuilder();

            // Format example: type Defect, info "A", reel 2, 12.5 and 340 give "Defect A
            // R2:12.50    340.00  " with both distances left-aligned in 8 characters.
            s.AppendFormat("{0} {1}   R{2}:{3,-8:0.00} {4,-8:0.00}", Type.ToString(), Info, ReelNumber, DistanceFromReelEnd, DistanceFromJobStart);
            return(s.ToString());
        }// ToString

        //=======================================================================

    }// ReportEvent
}
