/*
 * Holds the display settings for one image: interpolation (nearest neighbour by default), a
 * brightness factor starting at 1, an optional sign-to-color mode with separate colors for
 * positive and negative values, and a list of overlay markers. The helper methods build a marker's
 * path, append the marker to Markers and return it so the caller can adjust it further.
 */
using System.Collections.Generic;
using System.Drawing;

using BRIVONOR.ImageProcessing.Ipp;
using BRIVONOR.ImageProcessing.Controls;

namespace BRIVONOR.ImageProcessing
{
  public class ImageViewAttributes
  {
    public IppiInterpolationType     Interpolation
    {
      get { return mInterpolation; }
      set { mInterpolation = value; }
    }


    public float     Brightness
    {
      get { return mBrightness; }
      set { mBrightness = value; }
    }


    public bool     SignToColor
    {
      get { return mSignToColor; }
      set { mSignToColor = value; }
    }


    public Color     PosColor
    {
      get { return mPosColor; }
      set { mPosColor = value; }
    }


    public Color     NegColor
    {
      get { return mNegColor; }
      set { mNegColor = value; }
    }


    #region --- Markers ---

    public List<ImageViewMarker>     Markers
    {
      get { return mMarkers; }
    }


    /// <summary>
    /// rect is given in the chosen coordinate system, and the new marker is appended at the end of
    /// Markers.
    /// </summary>
    public ImageViewMarker AddRectangleMarker (MarkerCoordinateSystem coordinateSystem, Pen pen, RectangleF rect)
    {
      ImageViewMarker   mark = new ImageViewMarker (coordinateSystem, pen);
      mark.Path.AddRectangle (rect);
      Markers.Add (mark);
      return mark;
    }


    /// <summary>
    /// size is the full arm length; for example, xc 10 with size 6 draws from 7 to 13. StartFigure
    /// keeps the two lines as separate strokes instead of joining them.
    /// </summary>
    public ImageViewMarker AddCrossMarker (MarkerCoordinateSystem coordinateSystem, Pen pen,
                               float xc, float yc, float size)
    {
      ImageViewMarker   mark = new ImageViewMarker (coordinateSystem, pen);
      size /= 2;
      mark.Path.AddLine (xc - size, yc, xc + size, yc);
      mark.Path.StartFigure();
      mark.Path.AddLine (xc, yc - size, xc, yc + size);
      Markers.Add (mark);
      return mark;
    }
    #endregion

    #region --- internals ---

    private IppiInterpolationType     mInterpolation   = IppiInterpolationType.NearestNeighbor;
    private float             mBrightness      = 1.0f;
    private bool        mSignToColor     = false;
    private Color             mPosColor        = Color.FromArgb (20, 128, 255);
    private Color             mNegColor        = Color.FromArgb (255, 128, 20);

    private List<ImageViewMarker>   mMarkers         = new List<ImageViewMarker>();

    #endregion
  }
}
