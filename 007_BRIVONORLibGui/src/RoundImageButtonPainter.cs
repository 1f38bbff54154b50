using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
	/// <summary>
	/// ButtonPainter, which creates buttons with round edges.
	/// The painter creates ImageButtons with a size that depends
	/// on the height and is always as high as the height.
	/// If an icon is specified as input file, this icon will be drawn within
	/// the button.
	/// </summary>
	public class RoundImageButtonPainter : ImageButtonPainter
	{
		#region Fields
		private Color mShadowColor;
		private Color mButtonColor;
		private readonly Color mDefaultShadowColor = BRIVONORColor.Grey6;
		private readonly Color mDefaultButtonColor = BRIVONORColor.White;
		private readonly Size mDefaultIconSize = BRIVONORSize.Button.L;
		private readonly int mShadowShift = 2;
		private Bitmap mIcon;
		private bool mTextIsButtonPart;
		#endregion

		#region Construction
		/// <summary>
		/// Buils a new instance of the BRIVONORRoundImageButtonPainter class.
		/// </summary>
		/// <param name="filename">
		/// The file of the icon, which has to be drawn on the button.
		/// If this parameter is null or if the file can't be loaded, no
		/// icon is drawn.
		/// </param>
		public RoundImageButtonPainter(string filename)
		{
			Construct(filename);
		}

		/// <summary>
		/// Buils a new instance of the BRIVONORRoundImageButtonPainter class.
		/// </summary>
		/// <param name="filename">
		/// The file of the icon, which has to be drawn on the button.
		/// If this parameter is null or if the file can't be loaded, a
		/// fallback icon, which includes the given text.
		/// </param>
		/// <param name="imageMissingText">
		/// The text, which has to be drawn on the fallback icon.
		/// </param>		
		public RoundImageButtonPainter(string filename, 
			string imageMissingText) : base(imageMissingText)
		{
			Construct(filename);
		}

		/// <summary>
		/// Buils a new instance of the BRIVONORRoundImageButtonPainter class.
		/// </summary>
		/// <param name="filename">
		/// The file of the icon, which has to be drawn on the button.
		/// If this parameter is null or if the file can't be loaded, a
		/// fallback icon, which includes the given text.
		/// </param>
		/// <param name="imageMissingText">
		/// The text, which has to be drawn on the fallback icon.
		/// </param>
		/// <param name="defaultSize">
		/// The default size of the fallback image, if the icon can't be
		/// loaded from the given file.
		/// </param>		
		public RoundImageButtonPainter(string filename, 
			string imageMissingText, Size defaultSize) : 
			base(imageMissingText, defaultSize)
		{
			Construct(filename);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the color of the button shadow.
		/// </summary>
		public Color ShadowColor
		{
			get
			{
				return mShadowColor;
			}
			set
			{					
				if(mShadowColor != value)
				{
					mShadowColor = value;
					mRebuildImages = true;
					if(mButton != null)
					{
						mButton.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Sets the value, which indicates, wether the text is part of the button.
		/// </summary>
		public bool TextIsButtonPart
		{
			get
			{
				return mTextIsButtonPart;
			}
			set
			{
				if(mTextIsButtonPart != value)
				{
					mTextIsButtonPart = value;
					mRebuildImages = true;
					if(mButton != null)
					{
						mButton.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// If icon was set, the clientsize of this icon is returned. Otherwise
		/// the fallbackimage size is returned.
		/// </summary>
		public override Size IconSize
		{
			get
			{
				if(mIcon == null)
				{
					return mFallbackImageSize;
				}
				else
				{
					return mIcon.Size;
				}
			}
		}

		/// <summary>
		/// Returns the Rect, ment for the button text.
		/// This rect is calculated on the size of the icon and how the text should
		/// be positioned.
		/// </summary>
		public override Rectangle TextRect
		{
			get
			{						
				Size iconSize = mIcon != null ? mIcon.Size : mFallbackImageSize;
				Rectangle textRect = new Rectangle();
				// The button occupies a square whose side is the smaller client dimension, so text
				// starts to its right. Example: client 120x40 gives height 40, so without
				// TextIsButtonPart the text starts at 40 plus the distance.
				int height = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			
				if(mTextIsButtonPart)
				{
					// When the text is part of the button, it starts at the right edge of an icon
					// centred in the square. Example: square 40, icon 24 gives X = 32 plus the
					// distance.
					textRect.X = (height + iconSize.Width) / 2 + mDistanceButtonToText;
					textRect.Y = 0;
					textRect.Width = mButton.ClientSize.Width - textRect.X;
					textRect.Height = mButton.ClientSize.Height;
				}
				else
				{
					textRect.X = height + mDistanceButtonToText;
					textRect.Y = 0;
					textRect.Width = mButton.ClientSize.Width - textRect.X;
					textRect.Height = mButton.ClientSize.Height;
				}

				return textRect;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Paints the enabled, up button.
		/// </summary>
		/// <param name="grfx">The drawing Area where the filling will take place.</param>
		public override void PaintEnabledUpButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintEnabledUpButton(grfx);			
		}

		/// <summary>
		/// Paints the enabled, down button.
		/// </summary>
		/// <param name="grfx">The drawing Area where the filling will take place.</param>
		public override void PaintEnabledDownButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintEnabledDownButton(grfx);	
		}
		
		/// <summary>
		/// Paints the disabled, up button.		
		/// </summary>
		/// <param name="grfx">The drawing Area where the filling will take place.</param>
		public override void PaintDisabledUpButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintDisabledUpButton(grfx);	
		}

		/// <summary>
		/// Paints the disabled, down button.
		/// </summary>
		/// <param name="grfx">The drawing Area where the filling will take place.</param>		
		public override void PaintDisabledDownButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintDisabledDownButton(grfx);	
		}

		#region Private Methods
		private void RebuildButtonImages()
		{
			// The four images are regenerated only after a property change set the flag, so
			// repeated paints reuse the cached bitmaps.
			if(mRebuildImages)
			{
				CreateEnabledUpButtonImage();
				CreateEnabledDownButtonImage();
				// The disabled images are derived from the enabled ones, so both enabled images
				// must be created first.
				CreateDisabledUpButtonImage();
				CreateDisabledDownButtonImage();
				mRebuildImages = false;
			}
		}

		private void CreateEnabledUpButtonImage()
		{
			// The previous bitmap is disposed before being replaced so that its GDI handle is
			// released on every rebuild.
			if(mEnabledUpImage != null)
			{
				mEnabledUpImage.Dispose();
				mEnabledUpImage = null;
			}

			// The image always has the full client size and a 32-bit ARGB format, so areas left
			// unpainted stay transparent.
			mEnabledUpImage = new Bitmap(mButton.ClientSize.Width, 
				mButton.ClientSize.Height, 
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);			

			using(Graphics grfx = Graphics.FromImage(mEnabledUpImage))
			{
				DrawIcon(grfx, mImageMissingColorEnabledUp);
			}			
		}

		private void CreateEnabledDownButtonImage()
		{
			if(mEnabledDownImage != null)
			{
				mEnabledDownImage.Dispose();
				mEnabledDownImage = null;
			}

			mEnabledDownImage = new Bitmap(mButton.ClientSize.Width, 
				mButton.ClientSize.Height, 
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			using(Graphics grfx = Graphics.FromImage(mEnabledDownImage))
			{
				DrawButtonDown(grfx, mImageMissingColorEnabledDown);
			}
			
		}

		private void CreateDisabledUpButtonImage()
		{
			if(mDisabledUpImage != null)
			{
				mDisabledUpImage.Dispose();
				mDisabledUpImage = null;
			}

			mDisabledUpImage = CreateDisabledButtonImage(mEnabledUpImage);			
		}

		private void CreateDisabledDownButtonImage()
		{
			if(mDisabledDownImage != null)
			{
				mDisabledDownImage.Dispose();
				mDisabledDownImage = null;
			}

			mDisabledDownImage = CreateDisabledButtonImage(mEnabledDownImage);
			
		}

		private void DrawIcon(Graphics grfx, Color imageMissingColor)
		{
			Size iconSize = mIcon != null ? mIcon.Size : mFallbackImageSize;
			// Both dimensions use the smaller client side, because the icon is centred in the
			// square button area rather than in the whole control.
			int buttonWith = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			int buttonHeight = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			Rectangle srcRect = new Rectangle();
			Rectangle destRect = new Rectangle();

			// define position of icon
			destRect.X = Math.Max(0, (buttonWith - iconSize.Width) / 2);
			destRect.Y = Math.Max(0, (buttonHeight - iconSize.Height) / 2);
			destRect.Width = iconSize.Width;
			destRect.Height = iconSize.Height;

			// if icon is available, draw icon, else draw image missing icon
			if(mIcon != null)
			{
				srcRect = new Rectangle(0, 0, mIcon.Width, mIcon.Height);
				grfx.DrawImage(mIcon, destRect, srcRect, GraphicsUnit.Pixel);
			}
			else
			{
				// The fallback bitmap is created again on every draw and disposed immediately, so
				// it never outlives this call.
				Bitmap bmp = new Bitmap(mFallbackImageSize.Width, mFallbackImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
				CreateImageMissingBitmap(bmp, imageMissingColor);
				srcRect = new Rectangle(0, 0, mFallbackImageSize.Width, mFallbackImageSize.Height);
				grfx.DrawImage(bmp, destRect, srcRect, GraphicsUnit.Pixel);
				bmp.Dispose();
			}
		}

		private void DrawButtonDown(Graphics grfx, Color imageMissingColor)
		{
			grfx.SmoothingMode = SmoothingMode.AntiAlias;

			Rectangle textRect = TextRect;
			// When the text is part of the button, the pressed shape stretches across the icon,
			// the gap and the text width; otherwise it covers only the icon.
			Size iconRect = mIcon != null ? mIcon.Size : mFallbackImageSize;
			int width;
			int height;
			
			if(mTextIsButtonPart)
			{
				width = iconRect.Width + mDistanceButtonToText + textRect.Width;
				height = Math.Max(iconRect.Height, textRect.Height);
			}
			else
			{
				width = iconRect.Width;
				height = iconRect.Height;
			}
		
			Rectangle rectF = new Rectangle();			
			
			rectF.X = mButton.ClientRectangle.X;
			rectF.Y = mButton.ClientRectangle.Y;			
			// The shape is shrunk by the shadow shift so that the offset copy still fits inside
			// the same area.
			rectF.Width = width - mShadowShift;
			rectF.Height = height - mShadowShift;

			Rectangle rectFShadow = new Rectangle();
			rectFShadow.X = rectF.X + mShadowShift;
			rectFShadow.Y = rectF.Y + mShadowShift;
			rectFShadow.Width = rectF.Width;
			rectFShadow.Height = rectF.Height;			

			// A wide shape is built from a left half-disc, a right half-disc and a centre
			// rectangle. The rectangle overlaps each arc by one pixel so that no seam appears
			// between them.
			if(width > height)
			{
				Rectangle leftRoundRectF = new Rectangle();
				leftRoundRectF.X = rectF.X;
				leftRoundRectF.Y = rectF.Y;
				leftRoundRectF.Width = Math.Min(rectF.Width, rectF.Height);
				leftRoundRectF.Height = rectF.Height;

				Rectangle rightRoundRectF = new Rectangle();
				// Example: rectF 100x38 gives end circles 38 wide, the right one at X 62, and a
				// centre rectangle from X 18 that is 64 wide.
				rightRoundRectF.X = leftRoundRectF.X + rectF.Width - leftRoundRectF.Width;
				rightRoundRectF.Y = leftRoundRectF.Y;
				rightRoundRectF.Width = leftRoundRectF.Width;
				rightRoundRectF.Height = leftRoundRectF.Height;

				Rectangle centerRectF = new Rectangle();
				centerRectF.X = leftRoundRectF.X + leftRoundRectF.Width / 2 - 1;
				centerRectF.Y = leftRoundRectF.Y;
				centerRectF.Width = rectF.Width - leftRoundRectF.Width + 2;
				centerRectF.Height = leftRoundRectF.Height;

				// The shadow-coloured shape is drawn first and the button-coloured shape second,
				// shifted by mShadowShift. Reversing this order would hide the offset.
				using(Brush brush = new SolidBrush(mShadowColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillPie(brush, leftRoundRectF, (float)90, (float)180);
					grfx.FillPie(brush, rightRoundRectF, (float)90, (float)-180);
					grfx.FillRectangle(brush, centerRectF);
				}                

				// The same rectangles are reused for the second shape, moved by the shadow offset.
				leftRoundRectF.X = leftRoundRectF.X + mShadowShift;
				leftRoundRectF.Y = leftRoundRectF.Y + mShadowShift;
				rightRoundRectF.X = rightRoundRectF.X + mShadowShift;
				rightRoundRectF.Y = rightRoundRectF.Y + mShadowShift;
				centerRectF.X = centerRectF.X + mShadowShift;
				centerRectF.Y = centerRectF.Y + mShadowShift;

				using(Brush brush = new SolidBrush(mButtonColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillPie(brush, leftRoundRectF, (float)90, (float)180);
					grfx.FillPie(brush, rightRoundRectF, (float)90, (float)-180);
					grfx.FillRectangle(brush, centerRectF);
				}
			}
			else if(width < height)
			{
				Rectangle upRoundRectF = new Rectangle();
				upRoundRectF.X = rectF.X;
				upRoundRectF.Y = rectF.Y;
				upRoundRectF.Width = rectF.Width;
				upRoundRectF.Height = Math.Min(rectF.Width, rectF.Height);

				Rectangle downRoundRectF = new Rectangle();
				downRoundRectF.X = upRoundRectF.X;
				downRoundRectF.Y = upRoundRectF.Y + rectF.Height - upRoundRectF.Height;
				downRoundRectF.Width = upRoundRectF.Width;
				downRoundRectF.Height = upRoundRectF.Height;

				Rectangle centerRectF = new Rectangle();
				centerRectF.X = upRoundRectF.X;
				centerRectF.Y = upRoundRectF.Y + upRoundRectF.Height / 2 - 1;
				centerRectF.Width = rectF.Width;
				centerRectF.Height = rectF.Height - upRoundRectF.Height + 2;

				using(Brush brush = new SolidBrush(mShadowColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillPie(brush, upRoundRectF, (float)180, (float)180);
					grfx.FillPie(brush, downRoundRectF, (float)0, (float)180);
					grfx.FillRectangle(brush, centerRectF);
				}

				upRoundRectF.X = upRoundRectF.X + mShadowShift;
				upRoundRectF.Y = upRoundRectF.Y + mShadowShift;
				downRoundRectF.X = downRoundRectF.X + mShadowShift;
				downRoundRectF.Y = downRoundRectF.Y + mShadowShift;
				centerRectF.X = centerRectF.X + mShadowShift;
				centerRectF.Y = centerRectF.Y + mShadowShift;

				using(Brush brush = new SolidBrush(mButtonColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillPie(brush, upRoundRectF, (float)180, (float)180);
					grfx.FillPie(brush, downRoundRectF, (float)0, (float)180);
					grfx.FillRectangle(brush, centerRectF);
				}
			}
			else
			{
				// When width equals height, the shape is a plain circle drawn at the base position
				// and then again at the shifted position.
				using(Brush brush = new SolidBrush(mShadowColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillEllipse(brush, rectF);
				}
				using(Brush brush = new SolidBrush(mButtonColor))
				{
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillEllipse(brush, rectFShadow);
				}
			}

			// The icon is drawn last so that it stays on top of the pressed-button shape.
			DrawIcon(grfx, imageMissingColor);
		}

		/// <summary>
        /// Loads the Icon which shall be used.
        /// </summary>
        private void LoadIcon(string filename)
        {            
			try
			{
				// The loaded Bitmap keeps the file open for as long as it exists.
				mIcon = new Bitmap(filename);
			}
			catch(Exception)
			{
			}
        }
		#endregion

		#region Private Construct Methods		
		private void Construct(string filename)
		{
			// The icon is loaded after the base constructor has run, so the fallback size set by
			// the chosen base overload is already in place when mIcon stays null.
			LoadIcon(filename);
			mShadowColor = mDefaultShadowColor;
			mButtonColor = mDefaultButtonColor;
			mTextIsButtonPart = false;
		}

	#endregion
	#endregion
	}
}
