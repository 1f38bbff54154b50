using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

using BRIVONOR.Lib.Gui.Styles;
using BRIVONOR.Lib.Gui.Drawing;

namespace BRIVONOR.Lib.Gui
{
	public abstract class ButtonPainter : IDisposable
	{
		protected float mDisabledStateTransparencyFactor;
		protected Button mButton;
		
		public ButtonPainter()
		{
			// Alpha factor for the disabled look: 0.3 keeps 30% opacity.
			mDisabledStateTransparencyFactor = 0.3f;	/* 70% transparency */
		}
		
		public virtual void Dispose()
		{
		}
		
		internal virtual Button ImageButton
		{
			get { return mButton; }
			set { mButton = value; }
		}
		
		public virtual Size GetPreferredSize()
		{
			int width;
			int height;
			using (Graphics grfx = mButton.CreateGraphics()) {
				SizeF size = grfx.MeasureString(mButton.Text, mButton.ScaledFont);
				width = (int)Math.Ceiling(size.Width);				
				height = (int)Math.Ceiling(size.Height);
			}
			return new Size(width, height);
		}
		
		public virtual Color GetPixelAt (Point pt)
		{
			return Color.Black;
		}
		
		public abstract void PaintEnabledUpButton(Graphics grfx);
		public abstract void PaintEnabledDownButton(Graphics grfx);
		public abstract void PaintDisabledUpButton(Graphics grfx);
		public abstract void PaintDisabledDownButton(Graphics grfx);
	}
	

	
	
	public abstract class ImageButtonPainter : ButtonPainter
	{
		protected Bitmap mEnabledUpImage;
		protected Bitmap mEnabledDownImage;
		protected Bitmap mDisabledUpImage;
		protected Bitmap mDisabledDownImage;
		protected Bitmap mCurrentlyShownImage;
		
		protected string mImageMissingText;
		protected Size mFallbackImageSize;
		protected int mDistanceButtonToText;
		protected bool mRebuildImages;
		
		protected readonly Size mDefaultFallbackImageSize = new Size(48, 48);
		protected readonly int mDefaultDistanceButtonToText = 5;
		
		protected readonly Color mImageMissingColorEnabledUp = Color.FromArgb(0, 255, 0);
		protected readonly Color mImageMissingColorEnabledDown = Color.FromArgb(255, 0, 0);
		protected readonly Color mImageMissingColorDisabledUp = Color.FromArgb(0, 128, 0);
		protected readonly Color mImageMissingColorDisabledDown = Color.FromArgb(128, 0, 0);
		
		public ImageButtonPainter()
		{
			mFallbackImageSize = mDefaultFallbackImageSize;
			mDistanceButtonToText = mDefaultDistanceButtonToText;
			mRebuildImages = true;
		}
		
		public ImageButtonPainter(string text) : this()
		{
			mImageMissingText = text;
		}

		public ImageButtonPainter(string missingImageText, Size defaultImageSize) : this()
		{
			mImageMissingText = missingImageText;
			mFallbackImageSize = defaultImageSize;
		}
		
		public override void Dispose()
		{
			if (mEnabledUpImage != null) {
				mEnabledUpImage.Dispose();
			}
			if (mEnabledDownImage != null) {
				mEnabledDownImage.Dispose();
			}
			if (mDisabledUpImage != null) {
				mDisabledUpImage.Dispose();
			}
			if (mDisabledDownImage != null) {
				mDisabledDownImage.Dispose();
			}
		}
		
		public string ImageMissingText
		{
			get { return mImageMissingText; }
			set { 
				if (Helper.SetString (ref mImageMissingText, value) && mButton != null) {
					mButton.Invalidate();
				}
			}
		}
		
		internal override Button ImageButton
		{
			get { return mButton; }
			set
			{
				if (mButton != value) {
					if (mButton != null) {
						/* detach old button */
						mButton.Resize -= new EventHandler(EH_Button_Changed);
						mButton.FontChanged -= new EventHandler(EH_Button_Changed);
						mButton.TextChanged -= new EventHandler(EH_Button_Changed);
						mButton.ForeColorChanged -= new EventHandler(EH_Button_Changed);
						mButton.BackColorChanged -= new EventHandler(EH_Button_Changed);
					}

					mButton = value;
					
					if (mButton != null) {
						/* attach to new button */
						mButton.Resize += new EventHandler(EH_Button_Changed);
						mButton.FontChanged += new EventHandler(EH_Button_Changed);
						mButton.TextChanged += new EventHandler(EH_Button_Changed);
						mButton.ForeColorChanged += new EventHandler(EH_Button_Changed);
						mButton.BackColorChanged += new EventHandler(EH_Button_Changed);
					}
				}
			}
		}

		public override Size GetPreferredSize()
		{
			/* determine width and height */
			Size iconSize = IconSize;
			// Icon and text sit side by side; e.g. 48x48 icon and 60x16 text give width
			// max(48,48)+5+60 = 113, height 48.
			int width = iconSize.Width;
			int height = iconSize.Height;

			using (Graphics grfx = mButton.CreateGraphics()) {
				SizeF size = grfx.MeasureString(mButton.Text, mButton.ScaledFont);
				if (size.Width > 0){
					height = Math.Max (height, (int)Math.Ceiling(size.Height));
					// Width is at least the height, so the icon area stays square even when the
					// text is taller.
					width = Math.Max (width, height);
					width += mDistanceButtonToText;
					width += (int)Math.Ceiling(size.Width);
				}
			}
			
			return new Size(width, height);
		}

		public virtual Size IconSize
		{
			get { return mFallbackImageSize; }
		}
		
		/* text rectangle is to the right of the image */
		public virtual Rectangle TextRect
		{
			get
			{
				Rectangle r = new Rectangle();
				Size s = IconSize;
				r.X = s.Width + mDistanceButtonToText;
				r.Y = 0;
				Size bs = mButton.ClientSize;
				r.Width = bs.Width - r.X;
				r.Height = mButton.ClientSize.Height;
				return r;
			}
		}
	
		/// <summary>
		/// Only flags the images for rebuild; the rebuild itself happens in derived classes.
		/// </summary>
		private void EH_Button_Changed(object sender, EventArgs e)
		{
			mRebuildImages = true;
		}
	
		public override void PaintEnabledUpButton(Graphics grfx)
		{
			// Recorded so GetPixelAt samples the image painted last.
			mCurrentlyShownImage = mEnabledUpImage;
			
			PaintButton(grfx, mEnabledUpImage);
			DrawText(grfx, true);
		}
	
		public override void PaintEnabledDownButton(Graphics grfx)
		{
			mCurrentlyShownImage = mEnabledDownImage;
			
			PaintButton(grfx, mEnabledDownImage);
			DrawText(grfx, true);
		}
		
		public override void PaintDisabledUpButton(Graphics grfx)
		{
			mCurrentlyShownImage = mDisabledUpImage;
			
			PaintButton(grfx, mDisabledUpImage);
			DrawText(grfx, false);
		}
		
		public override void PaintDisabledDownButton(Graphics grfx)
		{
			mCurrentlyShownImage = mDisabledDownImage;
			
			PaintButton(grfx, mDisabledDownImage);
			DrawText(grfx, false);
		}

		private void PaintButton(Graphics grfx, Bitmap image)
		{
			// Source and destination are the same client rectangle, so the bitmap is drawn
			// unscaled and clipped to the button size.
			grfx.DrawImage(image,
			               mButton.ClientRectangle,
			               mButton.ClientRectangle,
			               GraphicsUnit.Pixel);
		}

		protected void DrawText(Graphics grfx, bool enabled)
		{
			SizeF size = grfx.MeasureString(mButton.Text, mButton.ScaledFont);
			// Empty or null text draws nothing.
			if (mButton.Text != null && mButton.Text.Length > 0) {
				Color color = mButton.ForeColor;
				if (!enabled) {
					/* > grey out the text */
					color = ColorHelper.Dim(ColorHelper.ToGrey(color), mDisabledStateTransparencyFactor);
				} 

				using (Brush foreBrush = new SolidBrush(color)) {
					StringFormat stringFormat = new StringFormat();
					stringFormat.Alignment = StringAlignment.Near;
					stringFormat.LineAlignment = StringAlignment.Center;
					stringFormat.FormatFlags = StringFormatFlags.NoWrap;
					grfx.DrawString(mButton.Text,
					                mButton.ScaledFont,
					                foreBrush, 
					                (RectangleF)TextRect,
					                stringFormat);
				}
			}
		}

		public override Color GetPixelAt(Point pt)
		{
			// Throws when nothing has been painted yet or the point lies outside the shown image.
			return mCurrentlyShownImage.GetPixel(pt.X, pt.Y);
		}

		public virtual ImageAttributes CreateImageAttributesForDisabledState()
		{
			float trans= mDisabledStateTransparencyFactor;
			// Rows weight red, green and blue by 0.30, 0.59 and 0.11 into all three channels,
			// giving luminance grey; alpha is scaled by the disabled factor.
			float[][] colorMatrixElements = {
				new float[]{0.30f,  0.30f,  0.30f,  0,	0},	/* convert color to gray */
				new float[]{0.59f,  0.59f,  0.59f,  0,	0},	/* convert color to gray */
				new float[]{0.11f,  0.11f,  0.11f,  0,	0},	/* convert color to gray */
				new float[]{0   ,  0   ,  0   ,  trans,	0},	/* change alpha */
				new float[]{0   ,  0   ,  0   ,  0,	1}
			};
			
			ColorMatrix colorMatrix = new ColorMatrix(colorMatrixElements);
			ImageAttributes imageAttributes = new ImageAttributes();
			imageAttributes.SetColorMatrix(colorMatrix, ColorMatrixFlag.Default, ColorAdjustType.Default);
			
			return imageAttributes;
		}
		
		protected Bitmap CreateDisabledButtonImage(Bitmap image)
		{
			// The copy keeps the source size and pixel format; the caller owns and must dispose
			// the result.
			Bitmap resultImage = new Bitmap(image.Width, image.Height, image.PixelFormat);
			Rectangle r = new Rectangle(0, 0, resultImage.Width, resultImage.Height);
			Graphics resultImageGraphics = Graphics.FromImage(resultImage);
			ImageAttributes imageAttributes = CreateImageAttributesForDisabledState();
			resultImageGraphics.DrawImage(image,
			                        r,
			                        0, 0,
			                        image.Width,
			                        image.Height,
			                        GraphicsUnit.Pixel,
			                        imageAttributes);
			resultImageGraphics.Dispose();
			imageAttributes.Dispose();
			
			return resultImage;
		}
		
		protected void CreateImageMissingBitmap (Bitmap image, Color color)
		{
			Rectangle area = new Rectangle (0, 0, image.Width, image.Height);
			using (Graphics imgGrfx = Graphics.FromImage (image)) {
				using (Brush brush = new SolidBrush (color)) {
					imgGrfx.FillRectangle (brush, area);
				}
				using (Brush brush = new SolidBrush (mButton.ForeColor)) {
					// Falls back to a fixed label when no missing-image text is set.
					string text = (mImageMissingText != null && mImageMissingText.Length > 0)? mImageMissingText : "no img";
					imgGrfx.DrawString (text, BRIVONORFont.Regular.M, brush, area);
				}
			}
		}
	}
}
