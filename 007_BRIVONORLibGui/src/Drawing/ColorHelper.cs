/*
 * Colour adjustments on System.Drawing.Color. Dim scales only the alpha channel.
 * DecreaseSaturation mixes each channel with the other two, MakeBrighter blends toward white, and
 * ToGrey produces a weighted grey. All methods except Dim keep the input's alpha and change only
 * the colour channels.
 */
namespace BRIVONOR.Lib.Gui.Drawing
{
	public static class ColorHelper
	{
		public const float DefaultDisabledStateTransparencyFactor = 0.3f;
		public static System.Drawing.Color Dim(this System.Drawing.Color color, float factor)
		{
			// Example: alpha 200 with factor 0.3 becomes 60, while R, G and B pass through
			// unchanged.
			byte alpha = (byte)System.Math.Round((double)((float)color.A * factor));
			return System.Drawing.Color.FromArgb((int)alpha, (int)color.R, (int)color.G, (int)color.B);
		}

		public static System.Drawing.Color Dim(this System.Drawing.Color color)
		{
			byte alpha = (byte)System.Math.Round((double)((float)color.A * DefaultDisabledStateTransparencyFactor));
			return System.Drawing.Color.FromArgb((int)alpha, (int)color.R, (int)color.G, (int)color.B);
		}

		public static System.Drawing.Color DecreaseSaturation(System.Drawing.Color color, double factor)
		{
			// With factor 1 the off-diagonal weight is 0 and the colour is unchanged. With factor
			// 0 each channel becomes the mean of the other two, so R 200, G 100, B 0 gives red
			// 0.5*100 + 0.5*0 + 0.5 = 50.
			double matrixElement = (1.0 - factor) / 2.0;
			// The added 0.5 makes the later int cast round to nearest instead of truncating.
			System.Double red = (double)factor * (double)color.R + matrixElement * (double)color.G + matrixElement * (double)color.B + 0.5;
			System.Double green = (double)matrixElement * (double)color.R + factor * (double)color.G + matrixElement * (double)color.B + 0.5;
			System.Double blue = (double)matrixElement * (double)color.R + matrixElement * (double)color.G + factor * (double)color.B + 0.5;
			return System.Drawing.Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
		}

		public static System.Drawing.Color MakeBrighter(System.Drawing.Color color, double factor)
		{
			// Factor 1 keeps the colour and factor 0 gives white. R 100 at factor 0.5 becomes 50 +
			// 127.5 + 0.5 = 178.
			System.Double red = (double)factor * (double)color.R + (1f - factor) * 255 + 0.5;
			System.Double green = (double)factor * (double)color.G + (1f - factor) * 255 + 0.5;
			System.Double blue = (double)factor * (double)color.B + (1f - factor) * 255 + 0.5;
			return System.Drawing.Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
		}

		public static System.Drawing.Color ToGrey(this System.Drawing.Color color)
		{
			// The weights sum to 1, so white stays 255 and black stays 0.
			byte grey = (byte)System.Math.Round((double)0.3 * color.R + 0.59 * color.G + 0.11 * color.B);
			return System.Drawing.Color.FromArgb(color.A, grey, grey, grey);
		}
	}
}
