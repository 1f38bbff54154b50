/*
 * Wraps an image stored in unmanaged IPP memory as one to three separate planes of byte or float
 * samples, with each row padded to a 128-byte-aligned stride. A single pointer block holds each
 * plane's row table (BytePixel[p][y][x]) and each plane's start pointer (BytePlanes[p]). Init
 * fills these, and FreePixelBuffers releases them while keeping the GC's memory-pressure count in
 * step. The nested Operation prepares a destination for one processing step; for disallowed
 * in-place use it first moves the source pixels into a temporary image.
 */
using System;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;

using BRIVONOR.ImageProcessing.Ipp;

namespace BRIVONOR.ImageProcessing
{
  public partial class BrivonorImage : IDisposable
  {
    /// <summary>
    /// Runs once, before the type is first used. It turns on IPP flush-to-zero and
    /// denormals-are-zero, so tiny float results become 0. Any failure is rethrown as a plain
    /// Exception carrying the original message, and the type then fails to initialize.
    /// </summary>
    static unsafe BrivonorImage()
    {
      try
      {
        ipp.SetFlushToZero (1, (uint*) null);
        ipp.SetDenormAreZeros(1);
      }
      catch (Exception ex)
      {
        string msg = "Initializing IPP library failed:\n\n";
        msg += ex.Message;
        throw new Exception (msg);
      }
    }


    /// <summary>
    /// Creates an empty image (NumPlanes 0) with no pixels. Only the pointer tables are allocated,
    /// so Init must run before any pixel access.
    /// </summary>
    public unsafe BrivonorImage()
    {
      mPlaneBuffer = new byte*[3];
      // Allocates one IPP block of six pointer slots. Slots 0-2 hold each plane's row table; slots
      // 3-5, reached through mPlaneOrigins, hold each plane's first-sample pointer.
      mLineOrigins = (byte***) ipp.Malloc (6 * sizeof(byte**));
      mPlaneOrigins = (byte**) mLineOrigins + 3;

      if ((IntPtr)mLineOrigins == IntPtr.Zero)
      {
        // Nothing has been allocated that needs freeing, so the finalizer is skipped for this
        // half-built object.
        GC.SuppressFinalize (this);
        throw new OutOfMemoryException ("Could not allocate pixel buffers.");
      }
      // All slots start null, so Dispose and FreePixelBuffers find unused planes empty.
      for (int i = 0; i < 6; i++)
        mLineOrigins[i] = null;
    }

    public BrivonorImage (int sizeX, int sizeY, PixelType type, int planes) : this()
    {
      Init (sizeX, sizeY, type, planes);
    }



    #region --- IDisposable members ---

    ~BrivonorImage()
    {
      Dispose (false);
    }

    public void Dispose()
    {
      Dispose (true);
    }

    /// <summary>
    /// Releases the pixel buffers first, because they are reached through the pointer block, and
    /// then frees the block itself. The fields are nulled so a later call does not free the block
    /// again.
    /// </summary>
    protected virtual unsafe void Dispose (bool disposing)
    {
      FreePixelBuffers();

      if ((IntPtr)mLineOrigins != IntPtr.Zero)
        ipp.Free (mLineOrigins);
      mLineOrigins  = null;
      mPlaneOrigins = null;

      GC.SuppressFinalize (this);
    }

    #endregion



    #region --- Attributes ---

    public string Title
    {
      get { return mTitle; }
      set { mTitle = value; }
    }

    public ImageViewAttributes ViewAttributes
    {
      get { return mViewAttributes; }
      set { mViewAttributes = value; }
    }

    public int SizeX
    {
      get { return mSizeX; }
    }

    public int SizeY
    {
      get { return mSizeY; }
    }

    public IppiSize Size
    {
      get { return new IppiSize (SizeX, SizeY); }
    }

    public PixelType PixelType
    {
      get { return mPixelType; }
    }

    public int NumPlanes
    {
      get { return mNumPlanes; }
    }

    public bool IsEmpty
    {
      get { return mNumPlanes == 0; }
    }

    public int Stride
    {
      get { return mStride; }
    }

    /// <summary>
    /// Gives row-pointer access as BytePixel[plane][y][x]. It is valid only for planes below
    /// NumPlanes and only until Init or Dispose replaces the buffers.
    /// </summary>
    public unsafe byte*** BytePixel
    {
      get { return mLineOrigins; }
    }

    /// <summary>
    /// Returns the same table reinterpreted as float; the caller must check PixelType before using
    /// it.
    /// </summary>
    public unsafe float*** FloatPixel
    {
      get { return (float***) mLineOrigins; }
    }

    /// <summary>
    /// Returns the plane start pointers, the form IPP planar functions take together with Stride.
    /// </summary>
    public unsafe byte** BytePlanes
    {
      get { return mPlaneOrigins; }
    }

    public unsafe float** FloatPlanes
    {
      get { return (float**) mPlaneOrigins; }
    }

    public override string ToString()
    {
      // Produces, for example, "Image: 640 x 480 byte, 3 planes"; an empty image gives only the
      // title.
      StringBuilder sb = new StringBuilder (Title);
      if (mNumPlanes != 0)
        sb.AppendFormat (": {0} x {1} {2}, {3} planes", SizeX, SizeY,
                         PixelType.ToString().ToLower(), NumPlanes);
      return sb.ToString();
    }


    public bool Contains (Point p)
    {
      return (p.X >= 0) && (p.X < mSizeX) && (p.Y >= 0) && (p.Y < mSizeY);
    }

    /// <summary>
    /// Right and bottom edges are exclusive. For example, x 90 with width 10 fits a 100-pixel-wide
    /// image, because 100 &lt;= 100.
    /// </summary>
    public bool Contains (IppiRect roi)
    {
      return (roi.x >= 0) && (roi.x + roi.width  <= SizeX) &&
             (roi.y >= 0) && (roi.y + roi.height <= SizeY);
    }


    public string ColorName (int plane)
    {
      if (plane < 0  ||  plane >= mNumPlanes)
        throw new ArgumentException ("Invalid plane number.");

      // Only three-plane images get color names, in Blue, Green, Red index order. One- and
      // two-plane images report gray for every plane.
      if (mNumPlanes == 3)
        switch (plane)
        {
          case Blue:  return "blue";
          case Green: return "green";
          case Red:   return "red";
        }

      return "gray";
    }

    #endregion



    #region --- Helper classes ---

    /// <summary>
    /// Wraps one processing step: construct it before writing dst and dispose it afterwards. It may
    /// replace the caller's source reference with a temporary image that holds the original pixels,
    /// so the step reads the old data while writing into fresh dst buffers. Result sizes of 0 or
    /// less are offsets from the source size.
    /// </summary>
    public class Operation : IDisposable
    {
      public Operation (ref BrivonorImage src, BrivonorImage dst, bool inplaceAllowed)
      {
        // The result keeps the source's size, type and plane count. With inplaceAllowed set, src
        // and dst may be the same object and stay untouched.
        Prepare (ref src, dst, 0, 0, src.PixelType, src.NumPlanes, inplaceAllowed);
      }

      public Operation (ref BrivonorImage src, BrivonorImage dst,
                        int resultSizeX, int resultSizeY)
      {
        Prepare (ref src, dst, resultSizeX, resultSizeY, src.PixelType, src.NumPlanes, false);
      }

      public Operation (ref BrivonorImage src, BrivonorImage dst,
                        PixelType resultType, int resultPlanes)
      {
        Prepare (ref src, dst, 0, 0, resultType, resultPlanes, false);
      }

      public Operation (ref BrivonorImage src, BrivonorImage dst,
                        int resultSizeX, int resultSizeY,
                        PixelType resultType, int resultPlanes)
      {
        Prepare (ref src, dst, resultSizeX, resultSizeY, resultType, resultPlanes, false);
      }


      /// <summary>
      /// Two-source form; the result takes its size, type and plane count from src1.
      /// </summary>
      public Operation (ref BrivonorImage src1, ref BrivonorImage src2, BrivonorImage dst,
                        bool inplaceAllowed1, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, 0, 0, src1.PixelType, src1.NumPlanes,
                 inplaceAllowed1, inplaceAllowed2);
      }

      /// <summary>
      /// The constructors that take a result size or type never allow src1 to be dst in place,
      /// because dst is reallocated when its shape changes.
      /// </summary>
      public Operation (ref BrivonorImage src1, ref BrivonorImage src2, BrivonorImage dst,
                        int resultSizeX, int resultSizeY, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, resultSizeX, resultSizeY,
                 src1.PixelType, src1.NumPlanes, false, inplaceAllowed2);
      }

      public Operation (ref BrivonorImage src1, ref BrivonorImage src2, BrivonorImage dst,
                        PixelType resultType, int resultPlanes, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, 0, 0, resultType, resultPlanes,
                 false, inplaceAllowed2);
      }

      public Operation (ref BrivonorImage src1, ref BrivonorImage src2, BrivonorImage dst,
                        int resultSizeX, int resultSizeY,
                        PixelType resultType, int resultPlanes, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, resultSizeX, resultSizeY,
                 resultType, resultPlanes, false, inplaceAllowed2);
      }


      #region --- IDisposable members ---

      /// <summary>
      /// Frees the temporary source, which owns the pixels dst held before the step. Those pixels
      /// stay allocated until this call.
      /// </summary>
      public void Dispose()
      {
        if (mTempSrc != null)
          mTempSrc.Dispose();
      }

      #endregion
      
      
      /// <summary>
      /// Created at most once per Operation; it holds the buffers taken from an in-place source.
      /// </summary>
      private BrivonorImage mTempSrc;

      private void Prepare (ref BrivonorImage src, BrivonorImage dst,
                            int resultSizeX, int resultSizeY,
                            PixelType resultType, int resultPlanes,
                            bool inplaceAllowed)
      {
        if (src.NumPlanes == 0)
          throw new InvalidOperationException ("No planes allocated in source image.");
        // For example, resultSizeX -4 with a 100-wide source gives 96, and 0 keeps 100.
        if (resultSizeX <= 0)
          resultSizeX = src.SizeX + resultSizeX;
        if (resultSizeY <= 0)
          resultSizeY = src.SizeY + resultSizeY;

        // The swap leaves dst empty (NumPlanes 0), so the check below always calls Init. dst then
        // gets new buffers instead of overwriting the ones src now reads.
        if (src == dst  &&  !inplaceAllowed)
          src = CreateTempCopyOfSource (src);
        // When dst already matches the result shape, Init is skipped and its existing buffers are
        // written over.
        if (dst.SizeX != resultSizeX || dst.SizeY != resultSizeY ||
            dst.PixelType != resultType || dst.NumPlanes != resultPlanes)
          dst.Init (resultSizeX, resultSizeY, resultType, resultPlanes);
      }

      private void Prepare (ref BrivonorImage src1, ref BrivonorImage src2, BrivonorImage dst,
                            int resultSizeX, int resultSizeY,
                            PixelType resultType, int resultPlanes,
                            bool inplaceAllowed1, bool inplaceAllowed2)
      {
        if (src1.NumPlanes == 0 || src2.NumPlanes == 0)
          throw new InvalidOperationException ("No planes allocated in source image.");
        if (resultSizeX <= 0)
          resultSizeX = src1.SizeX + resultSizeX;
        if (resultSizeY <= 0)
          resultSizeY = src1.SizeY + resultSizeY;

        // One temporary copy of dst serves both sources. Each source that is dst is redirected to
        // it, even one whose in-place flag is set.
        if ((src1 == dst  &&  !inplaceAllowed1) ||
            (src2 == dst  &&  !inplaceAllowed2))
        {
          CreateTempCopyOfSource (dst);
          if (src1 == dst)
            src1 = mTempSrc;
          if (src2 == dst)
            src2 = mTempSrc;
        }

        if (dst.SizeX != resultSizeX || dst.SizeY != resultSizeY ||
            dst.PixelType != resultType || dst.NumPlanes != resultPlanes)
          dst.Init (resultSizeX, resultSizeY, resultType, resultPlanes);
      }

      /// <summary>
      /// Moves rather than copies. The temp takes src's pixel buffers, row tables and
      /// memory-pressure count, and src receives the temp's fresh, all-null pointer block, so no
      /// pixel data is duplicated.
      /// </summary>
      private unsafe BrivonorImage CreateTempCopyOfSource (BrivonorImage src)
      {
        if (mTempSrc == null)
        {
          mTempSrc = new BrivonorImage();
          mTempSrc.mTitle       = string.Format ("Temp copy of '{0}' for in-place operation", src.Title);
          mTempSrc.mPixelType   = src.mPixelType;
          mTempSrc.mNumPlanes   = src.mNumPlanes;
          mTempSrc.mSizeX       = src.mSizeX;
          mTempSrc.mSizeY       = src.mSizeY;
          mTempSrc.mStride      = src.mStride;

          byte*[] buf = src.mPlaneBuffer;
          src.mPlaneBuffer = mTempSrc.mPlaneBuffer;
          mTempSrc.mPlaneBuffer = buf;

          byte*** orig       = src.mLineOrigins;
          src.mLineOrigins   = mTempSrc.mLineOrigins;
          mTempSrc.mLineOrigins = orig;

          byte** planeorig = src.mPlaneOrigins;

          src.mPlaneOrigins = mTempSrc.mPlaneOrigins;
          mTempSrc.mPlaneOrigins = planeorig;
          // The pressure count moves with the buffers, so the object that later frees them also
          // removes it.
          mTempSrc.mMemPressure = src.mMemPressure;

          src.mMemPressure      = 0;
          // NumPlanes 0 marks src as empty, so FreePixelBuffers on it touches no plane and the
          // next Init allocates anew.
          src.mNumPlanes        = 0;
        }
        return mTempSrc;
      }
    }

    #endregion



    #region --- Buffer management ---

    /// <summary>
    /// Keeps the type and plane count. On an empty image the plane count is 0, so this call throws.
    /// </summary>
    public void Init (int sizeX, int sizeY)
    {
      Init (sizeX, sizeY, mPixelType, mNumPlanes);
    }

    public void Init (PixelType type, int planes)
    {
      Init (SizeX, SizeY, type, planes);
    }

    /// <summary>
    /// Reallocates every plane unless size, type and plane count all match, in which case the
    /// existing pixels are kept. Whenever anything differs, the old pixels are discarded, not
    /// carried over.
    /// </summary>
    public unsafe void Init (int sizeX, int sizeY, PixelType type, int planes)
    {
      if (mSizeX==sizeX  &&  mSizeY==sizeY  &&
          mPixelType==type  &&  mNumPlanes==planes)
        return;

      if (sizeX <= 0  ||  sizeY <= 0)
        throw new ArgumentException ("Size must be positive.");

      switch (type)
      {
        case PixelType.Byte:
        case PixelType.Float:
          if (planes < 1  ||  planes > 3)
            throw new ArgumentException("Number of planes must be between 1 and 3.");

          // Must run before the fields are overwritten, because it loops over the old plane count.
          FreePixelBuffers();

          mSizeX      = sizeX;
          mSizeY      = sizeY;
          mPixelType  = type;
          mNumPlanes  = planes;

          int memsize = 0;
          try
          {
            for (int i = 0; i < planes; i++)
            {
              // Rounds the row's byte count up to a multiple of BufferAlignment by adding 127 and
              // masking off the low bits. The enum's integer value serves as bytes per sample; for
              // example, 400 bytes becomes 512.
              mStride = (sizeX * (int)PixelType + BufferAlignment - 1) & (-BufferAlignment);
              mPlaneBuffer[i] = (byte*) ipp.Malloc (sizeY * mStride);
              if ((IntPtr)mPlaneBuffer[i] == IntPtr.Zero)
                throw new OutOfMemoryException("Could not allocate pixel buffers.");
              memsize += sizeY * mStride;

              mLineOrigins[i] = (byte**) ipp.Malloc (sizeY * sizeof (void*));
              if ((IntPtr)mLineOrigins[i] == IntPtr.Zero)
                throw new OutOfMemoryException ("Could not allocate pixel buffers.");
              memsize += sizeY * sizeof (void*);

              byte** buflines = (byte**) mLineOrigins[i];
              byte*  buf      = mPlaneBuffer[i];
              // Fills the row table so that BytePixel[i][l] points at row l, with rows Stride
              // bytes apart.
              for (int l = 0; l < sizeY; l++)
                 buflines[l] = buf + mStride * l;

              mPlaneOrigins[i] = mPlaneBuffer[i];
            }

            // The bytes reported here are also added to mMemPressure, so FreePixelBuffers removes
            // the same total.
            if (memsize > 0)
              GC.AddMemoryPressure (memsize);
            mMemPressure += memsize;
          }
          catch
          {
            // mNumPlanes is already set, so this walks every plane slot and leaves the image empty
            // before the exception propagates.
            FreePixelBuffers();
            throw;
          }
          break;

        default:
          throw new ArgumentException ("Pixel type must be byte or float.");
      }
    }

    /// <summary>
    /// Loops over the current NumPlanes only; slots of higher-numbered planes are left as they are.
    /// </summary>
    private unsafe void FreePixelBuffers()
    {
      for (int i = 0; i < mNumPlanes; i++)
      {
        ippi.Free (mPlaneBuffer[i]);
        mPlaneBuffer[i] = null;
        ipp.Free (mLineOrigins[i]);
        mLineOrigins[i] = null;
        mPlaneOrigins[i] = null;
      }

      if (mMemPressure > 0)
        GC.RemoveMemoryPressure (mMemPressure);
      mMemPressure = 0;
      mNumPlanes  = 0;
    }

    #endregion



    #region --- File I/O ---

    /// <summary>
    /// Removes borderX from the left and right and borderY from the top and bottom. For example,
    /// 100 x 80 with 10, 5 becomes 80 x 70 starting at (10, 5).
    /// </summary>
    public void CutBorders (int borderX, int borderY)
    {
      CutBorders (new IppiRect (borderX, borderY, mSizeX - 2 * borderX, mSizeY - 2 * borderY));
    }

    /// <summary>
    /// Crops without copying or freeing. The row pointers are shifted into the ROI and the size
    /// shrinks, while Stride and the buffers stay the same, so repeated cuts apply to the current
    /// view.
    /// </summary>
    public unsafe void CutBorders (IppiRect roi)
    {
      Img.AssureRoiValid (this, roi);

      mSizeX = roi.width;
      mSizeY = roi.height;

      for (int p = 0; p < mNumPlanes; p++)
      {
        byte** lines = mLineOrigins[p];

        // Ascending y is valid because each row reads the entry at y + roi.y, which is at or after
        // y and has not yet been rewritten.
        for (int y = 0; y < mSizeY; y++)
          lines[y] = lines[y + roi.y] + roi.x * (int)PixelType;

        // Keeps BytePlanes consistent with the shifted rows for later IPP calls.
        mPlaneOrigins[p] = lines[0];
      }
    }

    public unsafe void LoadFromPackedRGB24Buffer (byte[] src, int srcStride, int sizeX, int sizeY)
    {
      fixed (byte* data = src)
        LoadFromPackedRGB24Buffer (data, srcStride, sizeX,  sizeY);
    }

    /// <summary>
    /// Always reinitializes the image as 3-plane byte data and splits the interleaved 3-byte pixels
    /// into planes in their stored order. The source must hold sizeY rows of srcStride bytes each.
    /// </summary>
    public unsafe void LoadFromPackedRGB24Buffer (byte* src, int srcStride, int sizeX, int sizeY)
    {
      Init (sizeX, sizeY, PixelType.Byte, 3);
      ippi.Copy_8u_C3P3R (src, srcStride, BytePlanes, Stride, Size);
    }

    public unsafe void LoadFromPackedRGB32Buffer (byte[] src, int srcStride, int sizeX, int sizeY)
    {
      fixed (byte* data = src)
        LoadFromPackedRGB32Buffer (data, srcStride, sizeX,  sizeY);
    }

    public unsafe void LoadFromBitmap (Bitmap bmp)
    {
      Rectangle     rect = new Rectangle (0, 0, bmp.Width, bmp.Height);
      // LockBits converts any bitmap format to 24-bit. GDI+ stores those pixels as blue, green,
      // red, which matches the Blue, Green, Red plane constants.
      BitmapData    bmpd = bmp.LockBits (rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
      try
      {
        LoadFromPackedRGB24Buffer ((byte*) bmpd.Scan0, bmpd.Stride, bmp.Width, bmp.Height);
      }
      finally
      {
        bmp.UnlockBits (bmpd);
      }
    }

    public void LoadFromFile (string filename)
    {
      // Opening and closing the file first makes a missing or unreadable file fail with the
      // file-system exception.
      File.OpenRead (filename).Close();    // check existance
      using (Bitmap bmp = new Bitmap (filename))
        LoadFromBitmap (bmp);
      // Title is set only after a successful load.
      Title = Path.GetFileName (filename);
    }


    public Bitmap StoreToBitmap()
    {
      return StoreToBitmap (1.0f);
    }

    public void StoreToFile (string filename, ImageFormat format)
    {
      using (Bitmap bmp = StoreToBitmap (1.0f))
        bmp.Save (filename, format);
    }


    public void DumpToFile (string filename)
    {
      DumpToFile (filename, new IppiRect (0, 0, SizeX, SizeY));
    }

    /// <summary>
    /// Writes a text table for each plane: a header of x indices, then one line per row prefixed
    /// with its y. Byte samples use width 3, and float samples go through Tools.FormatFloat.
    /// </summary>
    public unsafe void DumpToFile (string filename, IppiRect roi)
    {
      Img.AssureRoiValid (this, roi);

      // The writer is closed in the finally block, so the file is released even if a write throws.
      TextWriter  tw   = new StreamWriter (filename);
      int         maxx = roi.x + roi.width;
      int         maxy = roi.y + roi.height;
      try
      {
        tw.WriteLine (ToString());
        for (int p = 0; p < NumPlanes; p++)
        {
          tw.WriteLine();
          tw.WriteLine ("Channel {0} ({1})", p, ColorName (p));
          tw.Write ("       ");
          for (int x = roi.x; x < maxx; x++)
            tw.Write (PixelType == PixelType.Byte ? "{0,3:d}:" : "{0,9:d}:", x);
          tw.WriteLine();
          tw.WriteLine();
          for (int y = roi.y; y < maxy; y++)
          {
            tw.Write ("{0,4:d}:  ", y);
            for (int x = roi.x; x < maxx; x++ )
              if (PixelType == PixelType.Byte)
                tw.Write ("{0,3:d} ", BytePixel[p][y][x]);
              else
                tw.Write (Tools.FormatFloat (FloatPixel[p][y][x], 3, 10));
            tw.WriteLine();
          }
        }
      }
      finally
      {
        tw.Close();
      }
    }

    #endregion



    #region --- fields ---

    /// <summary>
    /// Must be a power of two for the masking in Init to work.
    /// </summary>
    public const int                  BufferAlignment = 128;
    /// <summary>
    /// Plane indices that ColorName uses for three-plane images.
    /// </summary>
    public const int                  Blue   = 0;
    public const int                  Green  = 1;
    public const int                  Red    = 2;

    /// <summary>
    /// 0 means the image is empty. This value also bounds every loop over planes, so it must match
    /// the allocated planes.
    /// </summary>
    private int                       mNumPlanes;
    /// <summary>
    /// Start of each plane's allocation, kept for freeing even after CutBorders moves the row
    /// pointers.
    /// </summary>
    private unsafe byte*[]            mPlaneBuffer;
    private unsafe byte***            mLineOrigins;
    private unsafe byte**             mPlaneOrigins;

    private string                    mTitle          = "Image";
    private ImageViewAttributes       mViewAttributes = new ImageViewAttributes();
    private int                       mSizeX;
    private int                       mSizeY;
    private int                       mStride;
    private PixelType                 mPixelType      = PixelType.Byte;
    /// <summary>
    /// Bytes currently reported to the GC through AddMemoryPressure.
    /// </summary>
    private int                       mMemPressure;

    #endregion
  }
}
