/*
 * Holds one overlay shape for an image view: a GraphicsPath that callers fill with figures, the
 * pen to draw it with, the coordinate system its points are given in, and a ZoomPen flag that
 * starts false. The path is created once and exposed read-only, so markers are built by adding
 * figures to it.
 */
using System.Drawing;
using System.Drawing.Drawing2D;

namespace BRIVONOR.ImageProcessing.Controls
{
  public class ImageViewMarker
  {
    public ImageViewMarker (MarkerCoordinateSystem coordinateSystem, Pen pen)
    {
      mCoordinateSystem = coordinateSystem;
      mPen              = pen;
      mZoomPen          = false;
      mPath             = new GraphicsPath();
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


    public bool ZoomPen
    {
      get { return mZoomPen; }
      set { mZoomPen = value; }
    }


    public GraphicsPath Path
    {
      get { return mPath; }
    }


    #region --- Internals ---

    private MarkerCoordinateSystem    mCoordinateSystem;
    private Pen                       mPen;
    private bool                      mZoomPen;
    private GraphicsPath              mPath;

    #endregion
  }
}
