using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace BRIVONOR.ImageProcessing
{
  public partial class BrivonorImage
  {
    /// <summary>
    /// Loads 32-bit pixels (blue, green, red and an unused byte) into a three-plane byte image.
    /// </summary>
    public unsafe void LoadFromPackedRGB32Buffer (byte* src, int srcStride, int sizeX, int sizeY)
    {
      Init (sizeX, sizeY, PixelType.Byte, 3);
      for (int y = 0; y < sizeY; y++)
      {
        byte* line = src + (long)y * srcStride;
        for (int x = 0; x < sizeX; x++)
          for (int p = 0; p < 3; p++)
            BytePixel[p][y][x] = line[4 * x + p];
      }
    }

    /// <summary>
    /// A 24-bit bitmap of the image: a float image, or any image at a brightness other than 1, is
    /// first converted as Img.ConvertToByte does; a one-plane image becomes grey.
    /// </summary>
    public unsafe Bitmap StoreToBitmap (float brightness)
    {
      BrivonorImage img = this;
      BrivonorImage converted = null;
      if (PixelType != PixelType.Byte || Math.Abs (brightness - 1) >= 0.004)
      {
        converted = new BrivonorImage();
        Img.ConvertToByte (this, converted, brightness);
        img = converted;
      }
      try
      {
        Bitmap bmp = new Bitmap (SizeX, SizeY, PixelFormat.Format24bppRgb);
        BitmapData bmpd = bmp.LockBits (new Rectangle (0, 0, SizeX, SizeY), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
        try
        {
          for (int y = 0; y < SizeY; y++)
          {
            byte* line = (byte*)bmpd.Scan0 + (long)y * bmpd.Stride;
            for (int x = 0; x < SizeX; x++)
              for (int c = 0; c < 3; c++)
                line[3 * x + c] = img.BytePixel[img.NumPlanes == 3 ? c : 0][y][x];
          }
        }
        finally
        {
          bmp.UnlockBits (bmpd);
        }
        return bmp;
      }
      finally
      {
        if (converted != null)
          converted.Dispose();
      }
    }
  }
}
