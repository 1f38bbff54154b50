/*
 * Vertical axis scale: its extent is the client height, values grow downward from the top, OnPaint
 * draws one label per entry in Marks, and a mouse press reports the value under the cursor through
 * OnScaleClick. GetBestFittingInterval picks the mark spacing by iteration. From the value per
 * pixel times MinimumDistance it chooses a spacing of 2, 5 or 10 times a power of ten and rounds
 * the bounds out to that spacing. It then widens the bounds by half the measured label heights and
 * repeats until the spacing stops growing.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using BRIVONOR.Lib.Gui.Localization;

namespace BRIVONOR.Lib.Gui
{
	public class VAxisScale : AxisScaleBase
	{
		public VAxisScale()
		{
		}

		public VAxisScale(UnitType converter)
			: base(converter)
		{
		}

		protected override int ScaleExtent
		{
			get { return ClientSize.Height; }
		}

        protected override MinMaxDecimal GetBestFittingInterval(MinMaxDecimal prop, out decimal markDistance)
        {
            MinMaxDecimal interval = new MinMaxDecimal(prop.Min, prop.Max);

            IUnitConverter converter;

            decimal lastMarkIntervalPerPixelDecimal;
            double lastMarkIntervalPerPixelDouble;
            double markIntervalPerPixelDouble;
            double markingMagnitude;
            double markingDistanceFactor;
            decimal markingDistanceValue;

            string formatString;
            string markMin;
            string markMax;
            StringFormat stringFormat;
            Graphics grfx;
            SizeF boundsMin;
            SizeF boundsMax;

            double freeExtent;

            // A height of 0 or 1 returns the input unchanged with zero spacing, before any
            // division by the height.
            if (ClientSize.Height <= 1)
            {
                markDistance = 0;
                return interval;
            }

            converter = UnitConverters.Instance[this.UnitType];
            // Starts at zero so that a first pass with a positive spacing never stops at the
            // convergence test.
            lastMarkIntervalPerPixelDecimal = 0.0m;

            // Determine interval per pixel
            while (true)
            {
                decimal realDataExtentDecimal = interval.Max - interval.Min;
                lastMarkIntervalPerPixelDouble = (double)(realDataExtentDecimal / (decimal)ClientSize.Height);
                // Value per pixel scaled to MinimumDistance pixels: a range of 0..100 over 200
                // pixels gives 0.5, and with MinimumDistance 40 this becomes 20.
                markIntervalPerPixelDouble = lastMarkIntervalPerPixelDouble * MinimumDistance;

                // Set desired distance
                markingMagnitude = Math.Pow(10, Math.Floor((Math.Log10(markIntervalPerPixelDouble))));
                markingDistanceFactor = markIntervalPerPixelDouble / markingMagnitude;
                // The factor lies in [1, 10); up to 2 gives 2 times the magnitude, up to 5 gives 5
                // times, otherwise 10 times. For 20, the magnitude is 10 and the factor 2.0,
                // giving a spacing of 20.
                if (markingDistanceFactor <= 2.0)
                {
                    markingDistanceValue = (decimal)(2.0 * markingMagnitude);
                }
                else if (markingDistanceFactor <= 5.0)
                {
                    markingDistanceValue = (decimal)(5.0 * markingMagnitude);
                }
                else
                {
                    markingDistanceValue = (decimal)(10.0 * markingMagnitude);
                }

                // A spacing wider than the whole input range returns the input interval unchanged
                // together with that spacing.
                if (markingDistanceValue > (prop.Max - prop.Min))
                {
                    markDistance = markingDistanceValue;
                    return new MinMaxDecimal(prop.Min, prop.Max);
                }

                markDistance = markingDistanceValue;

                // Do not accept lower values, sign for converging.
                if (lastMarkIntervalPerPixelDecimal >= markingDistanceValue)
                {
                    return interval;
                }

                lastMarkIntervalPerPixelDecimal = markingDistanceValue;

                // Build initial value.
                interval.Min = prop.Min - Math.Abs(prop.Min % markingDistanceValue);
                // Rounds the maximum up unless it is already a multiple: 95 with spacing 20
                // becomes 100, and 100 stays 100.
                interval.Max = prop.Max + ((prop.Max % markingDistanceValue == 0) ? 0 : (markingDistanceValue - Math.Abs(prop.Max % markingDistanceValue)));

                // Try to fit the label within the client area. 
                formatString = (FormattingString != null) ? "{0:" + FormattingString + "} {1}" : "{0} {1}";
                markMin = string.Format(formatString, Decimal.ToDouble(interval.Min), converter.Unit);
                markMax = string.Format(formatString, Decimal.ToDouble(interval.Max), converter.Unit);
                stringFormat = new StringFormat();
                stringFormat.Alignment = MarkAlignment;
                stringFormat.FormatFlags = StringFormatFlags.NoFontFallback | StringFormatFlags.NoWrap;
                grfx = this.CreateGraphics();
                // Measured within the same width OnPaint uses, the client width less the scaled
                // horizontal padding.
                boundsMin = grfx.MeasureString(markMin, ScaledFont, (ClientSize.Width - Scale(this.Padding.Horizontal)), stringFormat);
                boundsMax = grfx.MeasureString(markMax, ScaledFont, (ClientSize.Width - Scale(this.Padding.Horizontal)), stringFormat);
                grfx.Dispose();
                freeExtent = ClientSize.Height - (boundsMin.Height + boundsMax.Height) / 2.0f;
                if (freeExtent > 0)
                {
                    // Widens each end by half its label height in value units so the end labels
                    // fit inside the control. At 0..100 over 200 pixels the rate is 0.5 per pixel,
                    // so a 14-pixel label adds 3.5, giving -3.5..103.5.
                    lastMarkIntervalPerPixelDouble = (double)(interval.Max - interval.Min) / ClientSize.Height;
                    interval.Min -= (decimal)(lastMarkIntervalPerPixelDouble * boundsMin.Height / 2.0);
                    interval.Max += (decimal)(lastMarkIntervalPerPixelDouble * boundsMax.Height / 2.0);
                }
                else
                {
                    // The labels do not fit, so the loop ends and the input range comes back with
                    // zero spacing.
                    break;
                }
            }

            markDistance = 0;

            return new MinMaxDecimal(prop.Min, prop.Max);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grfx = e.Graphics;

            int x;
            int y;
            int width;
            int height;

            IUnitConverter converter = UnitConverters.Instance[this.UnitType];

            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = MarkAlignment;
            stringFormat.FormatFlags = StringFormatFlags.NoFontFallback | StringFormatFlags.NoWrap;

            using (Brush brush = new SolidBrush(this.ForeColor))
            {
                foreach (decimal mark in Marks)
                {
                    x = Scale(this.Padding.Left);
                    y = GetMarkPosition(mark);
                    string formatString = (FormattingString != null) ? "{0:" + FormattingString + "} {1}" : "{0} {1}";
                    // The label text is the value, formatted with FormattingString when set,
                    // followed by the converter's unit.
                    string strMark = string.Format(formatString, Decimal.ToDouble(mark), converter.Unit);
                    SizeF size = grfx.MeasureString(strMark, ScaledFont);
                    // Centres the label box on the mark, rounded to the nearest pixel: a mark at
                    // 100 with a 14-pixel label gives a top of 93.
                    y = (int)(y - size.Height / 2.0f + 0.5);

                    width = ClientSize.Width - Scale(this.Padding.Horizontal);
                    height = (int)(size.Height + 0.5);

                    RectangleF rectF = new RectangleF(x, y, width, height);

                    grfx.DrawString(strMark, ScaledFont, brush, rectF, stringFormat);
                }
            }

            base.OnPaint(e);
        }

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// Maps pixel Y linearly, with the top edge at RealInterval.Min: a range of 0..100 over
			// 200 pixels and a press at Y = 50 gives 25.
			double intervalPerPixel = (RealInterval.Max - RealInterval.Min) / ClientSize.Height;
			double selectedValue = RealInterval.Min + intervalPerPixel * (e.Location.Y);

			OnScaleClick(new ScaleClickEventArgs(selectedValue));

			base.OnMouseDown(e);
		}

		private int GetMarkPosition(decimal mark)
		{
			// The offset from InternalRealInterval.Min divided by ValuePerPixel, rounded to the
			// nearest pixel by adding 0.5 before truncating.
			return (int)(((double)(mark - InternalRealInterval.Min) / ValuePerPixel) + 0.5);
		}
	}
}
