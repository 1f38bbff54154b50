using System;
using System.Runtime.InteropServices;

namespace BRIVONOR.ImageProcessing.Controls
{
	public class Gdi
	{
		#region GDI API (with resizing)
		//
		// GDI API.
		//
		[DllImport("gdi32.dll")]
		public static extern IntPtr CreateSolidBrush(int crColor);

		[DllImport("gdi32.dll", ExactSpelling = true, SetLastError = true)]
		public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

		[DllImport("gdi32.dll", SetLastError = true)]
		public static extern bool PatBlt(IntPtr hdc, int nXLeft, int nYLeft, int nWidth, int nHeight, TernaryROP dwRop);

		[DllImport("gdi32.dll")]
		public static extern bool DeleteObject(IntPtr hObject);


		[DllImport("gdi32.dll")]
		public static extern int SetDIBitsToDevice(
			IntPtr hdc,              // handle to DC
			int XDest,               // x-coord of destination upper-left corner
			int YDest,               // y-coord of destination upper-left corner
			int Width,               // source rectangle width
			int Height,              // source rectangle height
			int XSrc,                // x-coord of source lower-left corner
			int YSrc,                // y-coord of source lower-left corner
			int uStartScan,          // first scan line in array
			int cScanLines,          // number of scan lines
			IntPtr lpvBits,				// array of DIB bits
			ref BitmapInfo bmi, // bitmap data
			int fuColorUse		// type of color indexes to use
		);

		[StructLayout(LayoutKind.Sequential)]
		public struct BitmapInfo
		{
			public int biSize;
			public int biWidth;
			public int biHeight;
			public short biPlanes;
			public short biBitCount;
			public int biCompression;
			public int biSizeImage;
			public int biXPelsPerMeter;
			public int biYPelsPerMeter;
			public int biClrUsed;
			public int biClrImportant;

			public unsafe BitmapInfo(int width, int height, int bpp)
			{
				// biSize must be the byte size of this struct.
				biSize = sizeof(BitmapInfo);
				biWidth = width;
				// A negative height marks a top-down bitmap, so row 0 is the top of the image.
				biHeight = -height;
				biPlanes = 1;
				biBitCount = (short)bpp;
				// Zero stands for uncompressed RGB, which also allows biSizeImage to be 0.
				biCompression = (int)0;
				biSizeImage = 0;
				biXPelsPerMeter = 0;
				biYPelsPerMeter = 0;
				biClrUsed = (int)0;
				biClrImportant = (int)0;
			}
		}

		public enum TernaryROP : uint
		{
			SRCCOPY = (uint)0x00CC0020, /* dest = source                   */
			SRCPAINT = (uint)0x00EE0086, /* dest = source OR dest           */
			SRCAND = (uint)0x008800C6, /* dest = source AND dest          */
			SRCINVERT = (uint)0x00660046, /* dest = source XOR dest          */
			SRCERASE = (uint)0x00440328, /* dest = source AND (NOT dest )   */
			NOTSRCCOPY = (uint)0x00330008, /* dest = (NOT source)             */
			NOTSRCERASE = (uint)0x001100A6, /* dest = (NOT src) AND (NOT dest) */
			MERGECOPY = (uint)0x00C000CA, /* dest = (source AND pattern)     */
			MERGEPAINT = (uint)0x00BB0226, /* dest = (NOT source) OR dest     */
			PATCOPY = (uint)0x00F00021, /* dest = pattern                  */
			PATPAINT = (uint)0x00FB0A09, /* dest = DPSnoo                   */
			PATINVERT = (uint)0x005A0049, /* dest = pattern XOR dest         */
			DSTINVERT = (uint)0x00550009, /* dest = (NOT dest)               */
			BLACKNESS = (uint)0x00000042, /* dest = BLACK                    */
			WHITENESS = (uint)0x00FF0062, /* dest = WHITE                    */
		};

		#endregion
	}
}
