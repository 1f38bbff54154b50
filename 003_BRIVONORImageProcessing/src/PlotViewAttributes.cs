/*
 * Holds display settings for a plot: a scale factor starting at 1, a color starting at blue, a
 * flag for fixing the position, and a source center.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace BRIVONOR.ImageProcessing
{
	public class PlotViewAttributes
	{
		private float mScale = 1;
	    private Color mColor = Color.Blue;
	    private bool mFixPosition;
	    private float mSrcCenter;

		public float Scale
		{
			get { return mScale; }
			set { mScale = value; }
		}

		public Color Color
		{
			get { return mColor; }
			set { mColor = value; }
		}

		public bool FixPosition
		{
			get { return mFixPosition; }
			set { mFixPosition = value; }
		}

		public float SrcCenter
		{
			get { return mSrcCenter; }
			set { mSrcCenter = value; }
		}
	}
}
