using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace BRIVONOR.ImageProcessing.Controls
{
	public partial class ImageView
	{
		/// <summary>
		/// Draws a byte image of outRoi's size into the device context at outRoi, as 32-bit
		/// top-down DIB bits; a one-plane image is drawn grey.
		/// </summary>
		private unsafe void PaintImage (IntPtr hdc, BrivonorImage img, Rectangle outRoi)
		{
			int width = Math.Min(outRoi.Width, img.SizeX);
			int height = Math.Min(outRoi.Height, img.SizeY);
			if (width <= 0 || height <= 0)
				return;

			IntPtr bits = Marshal.AllocHGlobal(4 * width * height);
			try
			{
				uint* pixel = (uint*)bits;
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
					{
						byte b = img.BytePixel[0][y][x];
						byte g = img.NumPlanes == 3 ? img.BytePixel[1][y][x] : b;
						byte r = img.NumPlanes == 3 ? img.BytePixel[2][y][x] : b;
						*pixel++ = 0xff000000u | (uint)r << 16 | (uint)g << 8 | b;
					}

				Gdi.BitmapInfo bmi = new Gdi.BitmapInfo(width, height, 32);
				Gdi.SetDIBitsToDevice(hdc, outRoi.X, outRoi.Y, width, height, 0, 0, 0, height, bits, ref bmi, 0);
			}
			finally
			{
				Marshal.FreeHGlobal(bits);
			}
		}

		/// <summary>
		/// Shows a one-plane float image as colour: positive values in PosColor, negative ones in
		/// NegColor, each as bright as the value times Brightness, full at 255.
		/// </summary>
		private static unsafe void ScaleMapSignToColor (BrivonorImage src, BrivonorImage dst, ImageViewAttributes atts)
		{
			dst.Init(src.SizeX, src.SizeY, PixelType.Byte, 3);
			for (int y = 0; y < src.SizeY; y++)
				for (int x = 0; x < src.SizeX; x++)
				{
					float v = src.FloatPixel[0][y][x];
					Color color = v >= 0 ? atts.PosColor : atts.NegColor;
					float level = Math.Min(1f, Math.Abs(v) * atts.Brightness / 255f);
					dst.BytePixel[BrivonorImage.Blue][y][x] = (byte)Math.Round(color.B * level);
					dst.BytePixel[BrivonorImage.Green][y][x] = (byte)Math.Round(color.G * level);
					dst.BytePixel[BrivonorImage.Red][y][x] = (byte)Math.Round(color.R * level);
				}
		}
	}
}
