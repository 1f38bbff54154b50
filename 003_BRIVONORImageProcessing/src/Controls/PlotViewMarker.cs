/*
 * Describes a set of marker positions along one axis, with the pen and coordinate system used to
 * draw them.
 */
using System.Collections.Generic;
using System.Drawing;
using System;

namespace BRIVONOR.ImageProcessing.Controls
{
    public class PlotViewMarker
	{
		#region Members

		private MarkerAxis mAxis;
		private MarkerCoordinateSystem mCoordinateSystem;
		private Pen mPen;
		private float[] mPositions;

		#endregion

		public PlotViewMarker (MarkerAxis axis, MarkerCoordinateSystem coordinateSystem, Pen pen, int count)
		{
			mAxis = axis;
			mCoordinateSystem = coordinateSystem;
			mPen = pen;
			// The array has exactly count entries, all starting at zero.
			mPositions = new float[count];
		}

		public MarkerAxis Axis
		{
			get { return mAxis; }
			set { mAxis = value; }
		}

		public MarkerCoordinateSystem CoordinateSystem
		{
			get { return mCoordinateSystem; }
			set { mCoordinateSystem = value; }
		}

		public Pen Pen
		{
			get { return mPen; }
			set { mPen = value; }
		}

		public int Count
		{
			get { return mPositions.Length; }
			// Resizing keeps the existing positions up to the new length; added slots are zero.
			set { Array.Resize(ref mPositions, value); }
		}

		public IEnumerable<Single> Positions
		{
			// Returns the internal array itself rather than a copy.
			get { return mPositions; }
		}

		public float this[int i]
		{
			get { return mPositions[i]; }
			set { mPositions[i] = value; }
		}
	}
}
