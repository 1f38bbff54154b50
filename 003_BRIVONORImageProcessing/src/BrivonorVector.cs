/*
 * Holds a one-dimensional float signal in unmanaged IPP memory. The nested Operation mirrors the
 * image helper: it sizes the destination and, for disallowed in-place use, moves the source buffer
 * into a temporary vector kept until disposal. mBuffer is the allocation and mDataOrigin the
 * visible start, which CutBorders advances without copying. Init allocates and reports memory
 * pressure, and FreeDataBuffer undoes both.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Drawing;

using BRIVONOR.ImageProcessing.Ipp;

namespace BRIVONOR.ImageProcessing
{
  public class BrivonorVector : IDisposable
  {
    /// <summary>
    /// Wrap one processing step in this and dispose it afterwards. A resultLength of 0 or less is
    /// an offset from the source length; for example, -2 on a 50-sample source gives 48.
    /// </summary>
    public class Operation : IDisposable
    {
      public Operation (ref BrivonorVector src, BrivonorVector dst, bool inplaceAllowed)
      {
        Prepare (ref src, dst, 0, inplaceAllowed);
      }

      public Operation (ref BrivonorVector src, BrivonorVector dst, int resultLength)
      {
        Prepare (ref src, dst, resultLength, false);
      }

      public Operation (ref BrivonorVector src1, ref BrivonorVector src2, BrivonorVector dst,
                        bool inplaceAllowed1, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, 0, inplaceAllowed1, inplaceAllowed2);
      }

      public Operation (ref BrivonorVector src1, ref BrivonorVector src2, BrivonorVector dst,
                        int resultLength, bool inplaceAllowed2)
      {
        Prepare (ref src1, ref src2, dst, resultLength, false, inplaceAllowed2);
      }


      #region --- IDisposable members ---

      public void Dispose()
      {
        if (mTempSrc != null)
          mTempSrc.Dispose();
      }

      #endregion


      private BrivonorVector mTempSrc;

      private void Prepare (ref BrivonorVector src, BrivonorVector dst, int resultLength, bool inplaceAllowed)
      {
        if (src.Length == 0)
          throw new InvalidOperationException ("No data buffer allocated in source vector.");
        if (resultLength <= 0)
          resultLength = src.Length + resultLength;

        // Moving the buffer leaves dst with Length 0, so Init below always allocates a fresh
        // buffer for the result.
        if (src == dst  && !inplaceAllowed)
          src = CreateTempCopyOfSource (src);
        if (dst.Length != resultLength)
          dst.Init (resultLength);
      }

      private void Prepare (ref BrivonorVector src1, ref BrivonorVector src2, BrivonorVector dst,
                            int resultLength, bool inplaceAllowed1, bool inplaceAllowed2)
      {
        if (src1.Length == 0  ||  src2.Length == 0)
          throw new InvalidOperationException ("No data buffer allocated in source vector.");
        if (resultLength <= 0)
          resultLength = src1.Length + resultLength;

        // Every source that is dst is redirected to the one temporary copy.
        if ((src1 == dst  &&  !inplaceAllowed1) ||
            (src2 == dst  &&  !inplaceAllowed2))
        {
          CreateTempCopyOfSource (dst);
          if (src1 == dst)
            src1 = mTempSrc;
          if (src2 == dst)
            src2 = mTempSrc;
        }

        if (dst.Length != resultLength)
          dst.Init (resultLength);
      }

      /// <summary>
      /// Transfers ownership of the buffer, including a shifted mDataOrigin, to the temp without
      /// copying any data.
      /// </summary>
      private unsafe BrivonorVector CreateTempCopyOfSource (BrivonorVector src)
      {
        if (mTempSrc == null)
        {
          mTempSrc = new BrivonorVector();
          mTempSrc.mTitle       = string.Format ("Temp copy of '{0}' for in-place operation", src.Title);
          mTempSrc.mLength      = src.mLength;
          mTempSrc.mBuffer      = src.mBuffer;
          mTempSrc.mDataOrigin  = src.mDataOrigin;
          mTempSrc.mMemPressure = src.mMemPressure;

          src.mBuffer       = null;
          src.mDataOrigin   = null;
          src.mMemPressure  = 0;
          src.mLength       = 0;
        }
        return mTempSrc;
      }
    }

    /// <summary>
    /// Sets the IPP flush-to-zero and denormals-are-zero modes. Unlike the image class, any failure
    /// here is not wrapped.
    /// </summary>
    static unsafe BrivonorVector()
    {
      ipp.SetFlushToZero (1, (uint*) null);
      ipp.SetDenormAreZeros (1);
    }


    public BrivonorVector()
    {}

    public unsafe BrivonorVector (int length)
    {
      Init (length);
    }


    #region --- IDisposable members ---

    ~BrivonorVector()
    {
      Dispose (false);
    }

    public void Dispose()
    {
      Dispose (true);
    }

    protected virtual void Dispose (bool disposing)
    {
      FreeDataBuffer();
      GC.SuppressFinalize (this);
    }

    #endregion



    #region --- Attributes ---

    public string Title
    {
      get { return mTitle; }
      set { mTitle = value; }
    }

    public PlotViewAttributes ViewAttributes
    {
      get { return mViewAttributes; }
      set { mViewAttributes = value; }
    }

    public int Length
    {
      get { return mLength; }
    }

    public unsafe float* Data
    {
      get { return mDataOrigin; }
    }

    public unsafe float this [int index]     // indexer
    {
      get { return Data[index]; }
      set { Data[index] = value; }
    }

    public override string ToString()
    {
      return string.Format ("{0}[{1}]", Title, Length);
    }


    /// <summary>
    /// Gives successive vectors opaque blue, green, then red by shifting the color mask one byte
    /// each time. A fourth vector gets 0xff000000 (opaque black), and later ones are also black
    /// because the mask has shifted to 0.
    /// </summary>
    public static void SetPlotColorsRGB (BrivonorVector[] src)
    {
      int   color = 0xff;
      foreach (BrivonorVector v in src)
      {
        v.ViewAttributes.Color = (Color.FromArgb (unchecked ((int) 0xff000000) | color));
        color <<= 8;
      }
    }
    #endregion
    


    #region --- Buffer management ---

    /// <summary>
    /// If the length is unchanged, the existing data is kept. Otherwise the old buffer is freed,
    /// and for length 0 the vector stays empty with no allocation.
    /// </summary>
    public unsafe void Init (int length)
    {
      if (mLength == length)
        return;

      if (length < 0)
        throw new ArgumentException ("Length must not be negative.");
      FreeDataBuffer();
      mLength = length;
      if (length == 0)
        return;

      try
      {
        // For example, 1000 samples need 4000 bytes.
        int memsize   = length * sizeof (float);
        mBuffer       = (float*) ipp.Malloc (memsize);
          
        if ((IntPtr) mBuffer == IntPtr.Zero)
          throw new OutOfMemoryException ("Could not allocate data buffer.");

        mDataOrigin   = mBuffer;
        GC.AddMemoryPressure (memsize);
        mMemPressure  += memsize;
      }
      catch
      {
        FreeDataBuffer();
        throw;
      }
    }

    /// <summary>
    /// Frees from mBuffer, not mDataOrigin, because CutBorders may have moved mDataOrigin.
    /// </summary>
    private unsafe void FreeDataBuffer()
    {
      if ((IntPtr) mBuffer != IntPtr.Zero)
        ipp.Free (mBuffer);
      mBuffer   = null;
      mDataOrigin = null;
      mLength   = 0;
      if (mMemPressure > 0)
        GC.RemoveMemoryPressure (mMemPressure);
      mMemPressure = 0;
    }
    #endregion
    
    

    #region --- File I/O ---

    /// <summary>
    /// Trims border samples from both ends. For example, Length 100 with border 5 gives start 5 and
    /// length 90.
    /// </summary>
    public void CutBorders (int border)
    {
      CutBorders (border, Length - 2 * border);
    }

    /// <summary>
    /// Narrows only the visible range: Length shrinks and Data moves forward by start, while
    /// mBuffer stays in place for freeing.
    /// </summary>
    public unsafe void CutBorders (int start, int length)
    {
      Vec.AssureRoiValid (this, start, length);

      mLength       = length;
      mDataOrigin   = mDataOrigin + start;
    }

    /// <summary>
    /// Init keeps the buffer when the lengths already match; the array is then copied in.
    /// </summary>
    public unsafe void LoadFromArray (float[] data)
    {
      int length = data.Length;
      Init (length);

      fixed (float* src = data)
        ipps.Copy_32f (src, Data, length);
    }

    /// <summary>
    /// Reads one zero-based column of numbers from a text file, splitting lines on spaces, tabs,
    /// commas or semicolons. Lines with too few fields or an unparsable value, such as headers, are
    /// skipped. Values are parsed with the invariant culture, so '.' is the decimal mark.
    /// </summary>
    public unsafe void LoadFromFile (string filename, int column)
    {
      FileInfo file = new FileInfo (filename);
      // The initial capacity guesses about one value per 8 bytes of file.
      List<float> buf = new List<float> ((int) (file.Length / 8));

      using (StreamReader sr = new StreamReader (filename))
      {
        string line;

        while ((line = sr.ReadLine()) != null)
        {
          string[] parts = line.Split (new char[] {' ', '\t', ',', ';'},
                                       StringSplitOptions.RemoveEmptyEntries);
          float val;
          if (parts.Length > column  &&  float.TryParse (parts[column], NumberStyles.Float,
                                                         CultureInfo.InvariantCulture, out val))
            buf.Add (val);
        }
      }

      // If nothing was parsed, the vector ends up empty.
      Init (buf.Count);
      for (int s = 0; s < buf.Count; s++)
        Data[s] = buf[s];
      Title = Path.GetFileName (filename);
    }


    public void DumpToFile (string filename)
    {
      DumpToFile (filename, 0, Length);
    }

    /// <summary>
    /// Writes the title line, a blank line, then one line per sample with its index.
    /// </summary>
    public unsafe void DumpToFile (string filename, int start, int length)
    {
      TextWriter tw = new StreamWriter (filename);
      try
      {
        tw.WriteLine (ToString());
        tw.WriteLine();
        for (int s = start; s < start + length; s++)
          tw.WriteLine ("{0,4:d}:{1}", s, Tools.FormatFloat (Data[s], 5, 12));
      }
      finally
      {
        tw.Close();
      }
    }
    #endregion

    #region --- internals ---

    private int        mLength;
    /// <summary>
    /// Allocation start used for freeing; mDataOrigin is the start seen through Data.
    /// </summary>
    private unsafe float*      mBuffer         = null;
    private unsafe float*      mDataOrigin     = null;

    private string    mTitle          = "Vector";
    private PlotViewAttributes mViewAttributes = new PlotViewAttributes();
    private int       mMemPressure;

    #endregion
  }
}
