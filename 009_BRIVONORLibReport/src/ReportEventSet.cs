using System;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Represents a subset of report data.
	/// Provides properties and methods to access and filter report events and defect events.
	/// Serves as base class for a full report as well as a subset after using filters.
	/// </summary>
	public class ReportEventSet : IEnumerable<ReportEvent>
	{
		/// <summary>
		/// Events are expected in ascending distance order; the range and navigation methods search
		/// the array in order and depend on it.
		/// </summary>
		private readonly ReportDataSource mDataSource;
		private readonly ReportEvent[] mEvents;

		/// <summary>
		/// Initializes a new (empty) instance.
		/// </summary>
		/// <param name="dataSource">The parent ReportDataSource.</param>
		public ReportEventSet(ReportDataSource dataSource)
		{
			mDataSource = dataSource;
			mEvents = new ReportEvent[0];
		}

		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="dataSource">The parent ReportDataSource.</param>
		/// <param name="events">The contained events.</param>
		public ReportEventSet(ReportDataSource dataSource, ReportEvent[] events)
		{
			mDataSource = dataSource;
			mEvents = events;
		}

		/// <summary>
		/// Returns the all ReportEvents.
		/// </summary>
		public ReportEvent[] Events
		{
			get { return mEvents; }
		}

		/// <summary>
		/// Returns the number of ReportEvents.
		/// </summary>
		public int Count
		{
			get { return mEvents.Length; }
		}

		/// <summary>
		/// Returns the ReportEvent at a certain index.
		/// Returns null if the index is out of bounds.
		/// </summary>
		/// <param name="index">The index of the ReportEvent.</param>
		/// <returns>The ReportEvent at a specific index.</returns>
		public ReportEvent this[int index]
		{
			get
			{
				// Out-of-range indices return null rather than throwing.
				if (index < 0 || index >= mEvents.Length)
					return null;
				return mEvents[index];
			}
		}

		#region Enumerator
		/// <summary>
		/// Get a standard enumerator for the defect events.
		/// </summary>
		public IEnumerator<ReportEvent> GetEnumerator()
		{
			return ((IEnumerable<ReportEvent>)mEvents).GetEnumerator();
		}

		/// <summary>
		/// Get a standard enumerator for the defect events.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)mEvents).GetEnumerator();
		}
		#endregion

		/// <summary>
		/// Whether the set contains the specified defect.
		/// </summary>
		/// <param name="evnt">The defect to look for.</param>
		/// <returns><c>true</c> if the specified defect is contained in the set; otherwise <c>false</c>.</returns>
		public bool Contains(ReportEvent evnt)
		{
			if (evnt == null)
				return false;
			// Uses Equals, while GetIndexOfEvent uses Array.IndexOf; both compare with the
			// element's Equals, so a null entry in the array would throw here.
			return Array.Exists(mEvents, delegate(ReportEvent e) { return e.Equals(evnt); });
		}

		/// <summary>
		/// Find the index of the specified defect in this set.
		/// </summary>
		/// <param name="evnt">The defect to look for.</param>
		/// <returns>The index of the specified defect; or <c>-1</c> if event is not found.</returns>
		public int GetIndexOfEvent(ReportEvent evnt)
		{
			return Array.IndexOf(mEvents, evnt);
		}

		/// <summary>
		/// Find first defect in the set, or null.
		/// </summary>
		public ReportEvent GetFirstEvent()
		{
			if (mEvents.Length > 0)
				return mEvents[0];
			else
				return null;
		}

		/// <summary>
		/// Find last defect in the set, or null.
		/// </summary>
		public ReportEvent GetLastEvent()
		{
			if (mEvents.Length > 0)
				return mEvents[mEvents.Length - 1];
			else
				return null;
		}

		/// <summary>
		/// Find a defect at the specified distance from the report origin,
		/// or null.
		/// </summary>
		/// <param name="distance">Event must be at this distance or further away from the report origin</param>
		/// <returns>The defect at the specified distance; or <c>null</c> if no event is found.</returns>
		public ReportEvent GetEventAt(double distance)
		{
			// Returns the first event whose distance, from the origin the data source uses, is at
			// least the given value, or null if none is that far.
			if (mDataSource.PositionOrigin == ReportPositionOrigin.JobStart)
				return Array.Find(mEvents, delegate(ReportEvent e) { return e.DistanceFromJobStart >= distance; });
			return Array.Find(mEvents, delegate(ReportEvent e) { return e.DistanceFromReelEnd >= distance; });
		}

		/// <summary>
		/// Get all events of this set that lie in the specified range ([from] - [to]).
		/// </summary>
		/// <param name="minDistance">lower end of range in meter, inclusive</param>
		/// <param name="maxDistance">upper end of range in meter, inclusive</param>
		/// <returns>The events in the specified range; may be an empty array.</returns>
		public ReportEvent[] GetEvents(double minDistance, double maxDistance)
		{
			int idxMin, idxMax, length;
			ReportEvent[] events;

			if (mDataSource.PositionOrigin == ReportPositionOrigin.JobStart)
			{
				// The first index at or above minDistance and the last index at or below
				// maxDistance bound the slice; this only matches the range when the array is
				// sorted by the same distance.
				idxMin = Array.FindIndex(mEvents, delegate(ReportEvent e) { return e.DistanceFromJobStart >= minDistance; });
				idxMax = Array.FindLastIndex(mEvents, delegate(ReportEvent e) { return e.DistanceFromJobStart <= maxDistance; });
			}
			else
			{
				idxMin = Array.FindIndex(mEvents, delegate(ReportEvent e) { return e.DistanceFromReelEnd >= minDistance; });
				idxMax = Array.FindLastIndex(mEvents, delegate(ReportEvent e) { return e.DistanceFromReelEnd <= maxDistance; });
			}

			// If either end of the range matches no event, the result is empty.
			if (idxMin < 0 || idxMax < 0)
				return new ReportEvent[0];

			// Example: idxMin 2 and idxMax 5 copy 4 events. If min is greater than max, idxMax can
			// be below idxMin and the length becomes zero or negative.
			length = idxMax - idxMin + 1;
			events = new ReportEvent[length];
			Array.Copy(mEvents, idxMin, events, 0, length);
			return events;
		}

		/// <summary>
		/// Find the next event after a certain event.
		/// Can skip duplicate defects.
		/// Events must be in chronological/distance order, i.e.
		/// the event list must not be reduced.
		/// </summary>
		/// <param name="evnt">Event to start search</param>
		/// <param name="skipDuplicates">Skip duplicate defect</param>
		/// <returns>The first event after the specified event; the specified event if there is none; or <c>null</c> if the set is empty.</returns>
		public ReportEvent GetNextEvent(ReportEvent evnt, bool skipDuplicates)
		{
			int index;

			if (mEvents.Length == 0)
				return null;
			// An event not in the set gives -1, which the increment turns into 0, so the first
			// event is returned.
			index = Array.IndexOf(mEvents, evnt);
			// return the event itself if it is the last event
			if (++index >= mEvents.Length)
				return evnt;
			if (skipDuplicates)
			{
				// Searches forward from the next index for the first event that is not a
				// duplicate; if every remaining event is a duplicate, the start event is returned.
				index = Array.FindIndex(mEvents, index, delegate(ReportEvent e)
				{
					return !e.IsDuplicateDefect;
				});
				if (index < 0)
					return evnt;
			}
			return mEvents[index];
		}

		/// <summary>
		/// Find the previous event before a certain event.
		/// Can skip duplicate defects.
		/// Events must be in chronological/distance order, i.e.
		/// the event list must not be reduced.
		/// </summary>
		/// <param name="evnt">Event to start search</param>
		/// <param name="skipDuplicates">Skip duplicate defect</param>
		/// <returns>The first event before the specified event; the specified event if there is none; or <c>null</c> if the set is empty.</returns>
		public ReportEvent GetPreviousEvent(ReportEvent evnt, bool skipDuplicates)
		{
			int index;

			if (mEvents.Length == 0)
				return null;
			// A missing event gives -1, which the decrement turns into -2; the search then starts
			// at the last element.
			index = Array.IndexOf(mEvents, evnt);
			// decrement index and deal with startindex = 0
			if (--index == -1)
				return evnt;
			if (index == -2)
				index = mEvents.Length - 1;
			if (skipDuplicates)
			{
				// Searches backward from index toward the start for an event that is not a
				// duplicate.
				index = Array.FindLastIndex(mEvents, index,  delegate(ReportEvent e)
				{
					return !e.IsDuplicateDefect;
				});
				if (index < 0)
					return evnt;
			}
			return mEvents[index];
		}

		/// <summary>
		/// After reducing the visible events (e.g. for a report summary), 
		/// the import/export ranges get lost.
		/// This method re-inserts them, using the original (not reduced) event array.
		/// </summary>
		/// <param name="reducedEventSet"></param>
		/// <returns>Event array containing import/export ranges</returns>
		public ReportEvent[] InsertRangeEvents(ReportEventSet reducedEventSet)
		{
			// This set is treated as the unreduced source and the argument as the reduced one.
			return InsertRangeEvents(reducedEventSet.Events, this.Events);
		}

		/// <summary>
		/// After reducing the visible events (e.g. for a report summary), the import/export ranges get lost.
		/// This method re-inserts them, using the original (not reduced) event array.
		/// </summary>
		/// <param name="reducedEvents">Reduced event array</param>
		/// <param name="unreducedEvents">The original event array</param>
		/// <returns>Event array containing defective ranges</returns>
		public ReportEvent[] InsertRangeEvents(ReportEvent[] reducedEvents, ReportEvent[] unreducedEvents)
		{
			// Lists of indices, in reducedEvents, of range-begin and range-end markers, kept in
			// order and used from the front.
			List<int> importIndices = new List<int>();
			List<int> exportIndices = new List<int>();

			// find import/export events in reduced array
			for (int i = 0; i < reducedEvents.Length; i++)
			{
				ReportEvent evnt = reducedEvents[i];
				if (evnt.Type == ReportEventType.DefectiveRangeBegin)
					importIndices.Add(i);
				if (evnt.Type == ReportEventType.DefectiveRangeEnd)
					exportIndices.Add(i);
			}

			ReportEvent[] events;
			// The array is sized for every unreduced event plus every marker found, and cut to
			// the events placed.
			int length = unreducedEvents.Length + importIndices.Count + exportIndices.Count;
			// events or ImportExport markers present - create a new events array
			if (length > 0)
			{
				events = new ReportEvent[length];
			}
			// nothing at all - return original events array
			else
			{
				// Reached only when both arrays hold no relevant entries; the unreduced array
				// itself is returned, not a copy.
				return unreducedEvents;
			}

			int j = 0;
			// traverse all unreduced events
			for (int i = 0; i < unreducedEvents.Length; i++)
			{
				ReportEvent evnt = unreducedEvents[i];

				/* To determine whether the event may have been reduced out in the original
				 * array, check if it's defect with coordinates between a pair of ImportExport markers.
				 * If this is true, bring back the next ImportExport markers.
				 * 
				 * Create a new events array by copying original unreduced 
				 * events and inserting ImportExport markers at appropriate positions.
				 */ 
				if (evnt.Type == ReportEventType.Defect)
				{
					// Only defect events decide marker placement; each event consumes at most one
					// begin and one end marker.
					double x = mDataSource.GetDistance(evnt);

					bool copyEvent = true;
					if (importIndices.Count > 0)
					{
						ReportEvent import = reducedEvents[importIndices[0]];
						double xImport = mDataSource.GetDistance(import);
						// The begin marker goes just before the first defect at or beyond its
						// distance.
						if (x >= xImport)
						{
							events[j++] = import;
							importIndices.RemoveAt(0);
						}
					}

					if (exportIndices.Count > 0)
					{
						ReportEvent export = reducedEvents[exportIndices[0]];
						double xExport = mDataSource.GetDistance(export);
						// The end marker goes just after the first defect at or beyond its
						// distance, so that defect stays inside the range.
						if (x >= xExport)
						{
							events[j++] = evnt;
							events[j++] = export;
							exportIndices.RemoveAt(0);
							copyEvent = false;
						}
					}

					if (copyEvent)
					{
						events[j++] = evnt;
					}
				}
				else
				{
					events[j++] = evnt;
				}
			}
			// markers beyond the last defect are appended in their original order
			while (importIndices.Count > 0 || exportIndices.Count > 0)
			{
				if (exportIndices.Count == 0 || (importIndices.Count > 0 && importIndices[0] < exportIndices[0]))
				{
					events[j++] = reducedEvents[importIndices[0]];
					importIndices.RemoveAt(0);
				}
				else
				{
					events[j++] = reducedEvents[exportIndices[0]];
					exportIndices.RemoveAt(0);
				}
			}
			Array.Resize(ref events, j);
			return events;
		}

	}
}
