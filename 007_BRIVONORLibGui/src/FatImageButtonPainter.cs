/*
 * Paints an image button from a bitmap file, falling back to a generated placeholder when the file
 * cannot be loaded. Each paint override first calls RebuildButtonImages, which does work only
 * while the inherited mRebuildImages flag is set. In that case it redraws the two enabled state
 * images from the icon, derives both disabled images from them with CreateDisabledButtonImage, and
 * clears the flag. The inherited paint methods then draw from those cached bitmaps.
 */
using System;
using System.Drawing;

using BRIVONOR.Lib.Gui;

namespace BRIVONOR.Lib.Gui
{
	public class FatImageButtonPainter : ImageButtonPainter
	{
		/// <summary>
		/// Stays null when LoadIcon fails; DrawIcon checks it to choose between the icon and the
		/// placeholder.
		/// </summary>
		private Bitmap mIcon;

		public FatImageButtonPainter(string filename)
		{
			LoadIcon(filename);
		}

		public FatImageButtonPainter(string filename, string imageMissingText)
			: base(imageMissingText)
		{
			LoadIcon(filename);
		}

		public FatImageButtonPainter(string filename, string imageMissingText, Size defaultSize)
			: base(imageMissingText, defaultSize)
		{
			LoadIcon(filename);
		}

		public override void PaintEnabledUpButton(Graphics grfx)
		{
			// Runs before the base paint so that any pending rebuild finishes before a cached
			// image is drawn.
			RebuildButtonImages();
			base.PaintEnabledUpButton(grfx);
		}

		public override void PaintEnabledDownButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintEnabledDownButton(grfx);
		}

		public override void PaintDisabledUpButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintDisabledUpButton(grfx);
		}

		public override void PaintDisabledDownButton(Graphics grfx)
		{
			RebuildButtonImages();
			base.PaintDisabledDownButton(grfx);
		}

		private void RebuildButtonImages()
		{
			if (mRebuildImages)
			{
				// The enabled images must be created first, because the disabled ones are derived
				// from them.
				CreateEnabledUpButtonImage();
				CreateEnabledDownButtonImage();
				CreateDisabledUpButtonImage();
				CreateDisabledDownButtonImage();
				mRebuildImages = false;
			}
		}

		private void CreateEnabledUpButtonImage()
		{
			// The previous bitmap is disposed before it is replaced, which releases its GDI+
			// resources.
			if (mEnabledUpImage != null)
			{
				mEnabledUpImage.Dispose();
				mEnabledUpImage = null;
			}

			// Sized to the button's client area, with an alpha channel so the icon's own
			// transparency is kept.
			mEnabledUpImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics grfx = Graphics.FromImage(mEnabledUpImage))
			{
                DrawIcon(grfx, false, mImageMissingColorEnabledUp);
			}
		}

		private void CreateEnabledDownButtonImage()
		{
			if (mEnabledDownImage != null)
			{
				mEnabledDownImage.Dispose();
				mEnabledDownImage = null;
			}

			mEnabledDownImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			using (Graphics grfx = Graphics.FromImage(mEnabledDownImage))
			{
                // Passing true crops the source, so the pressed state shows the icon slightly
                // enlarged.
                DrawIcon(grfx, true, mImageMissingColorEnabledDown);
			}
		}

		private void CreateDisabledUpButtonImage()
		{
			if (mDisabledUpImage != null)
			{
				mDisabledUpImage.Dispose();
				mDisabledUpImage = null;
			}

			mDisabledUpImage = CreateDisabledButtonImage(mEnabledUpImage);
		}

		private void CreateDisabledDownButtonImage()
		{
			if (mDisabledDownImage != null)
			{
				mDisabledDownImage.Dispose();
				mDisabledDownImage = null;
			}

			mDisabledDownImage = CreateDisabledButtonImage(mEnabledDownImage);
		}

        private void DrawIcon(Graphics grfx, bool bStreched, Color imageMissingColor)
        {
            Size iconSize = (mIcon != null) ? mIcon.Size : mFallbackImageSize;

            Size clientSize = mButton.ClientSize;

            // The smaller client dimension; only the vertical offset uses it.
            int sizeIcon = Math.Min(clientSize.Width, mButton.ClientSize.Height);

            // The icon is left-aligned at native size and centred vertically within sizeIcon. A
            // 100x40 client with a 32x32 icon gives sizeIcon 40 and a top of (40 - 32) / 2 = 4; an
            // icon taller than sizeIcon is clamped to a top of 0.
            Rectangle iconCenterRect = new Rectangle(0,
                            Math.Max(0, (sizeIcon - iconSize.Height) / 2),
                            iconSize.Width, iconSize.Height);

            if (mIcon != null)
            {
                Rectangle iconSourceRect;
                if (bStreched)
                {
                    // Drops a 2-pixel border from the source and scales the rest into the
                    // unchanged destination, so a 32x32 icon draws its 28x28 centre into 32x32.
                    iconSourceRect = new Rectangle(2, 2, mIcon.Width - 4, mIcon.Height - 4);
                }
                else
                {
                    iconSourceRect = new Rectangle(0, 0, mIcon.Width, mIcon.Height);
                }
                grfx.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                grfx.DrawImage(mIcon, iconCenterRect, iconSourceRect, GraphicsUnit.Pixel);
            }
            else
            {
                // Use fallback icon.
                Bitmap iconFallback = new Bitmap(mFallbackImageSize.Width, mFallbackImageSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                // The placeholder is regenerated on every call and disposed right after drawing.
                CreateImageMissingBitmap(iconFallback, imageMissingColor);
                
                Rectangle iconSourceRect = new Rectangle(0, 0, mFallbackImageSize.Width, mFallbackImageSize.Height);
                grfx.DrawImage(iconFallback, iconCenterRect, iconSourceRect, GraphicsUnit.Pixel);
                iconFallback.Dispose();             
            }
        }

		private void LoadIcon(string filename)
		{
			try
			{
				// Any exception from the constructor leaves mIcon null.
				mIcon = new Bitmap(filename);
			}
			catch (Exception)
			{
				// Missing icon, the fallback image is drawn instead.
			}
		}
	}
}
