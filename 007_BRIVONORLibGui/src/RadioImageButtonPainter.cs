/*
 * Paints a round radio button from four cached bitmaps. The up state is a shadow disc with a
 * surface disc offset over it, and the down state adds a centred dot. The disabled versions are
 * derived from those two. Each appearance setter only flags mRebuildImages on a real change, and
 * each Paint override rebuilds lazily before handing drawing to the base ImageButtonPainter.
 * Rebuild order matters because the down image copies the up image and the disabled images derive
 * from the enabled ones.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui {
	public class RadioImageButtonPainter : ImageButtonPainter {
		#region Private fields
		private readonly int mDefaultShadowToButtonOffsetX = 2;
		private readonly int mDefaultShadowToButtonOffsetY = 2;
		private readonly float mDefaultCheckedDotScaleFactor = 0.75f;
		private readonly Color mDefaultCheckedDotColor = BRIVONORColor.Black;
		private readonly Color mDefaultShadowColor = BRIVONORColor.Grey6;
		private readonly Color mDefaultSurfaceColor = BRIVONORColor.White;

		private int mShadowToButtonOffsetX;
		private int mShadowToButtonOffsetY;
		private float mCheckedDotScaleFactor;
		private Color mCheckedDotColor;
		private Color mShadowColor;
		private Color mSurfaceColor;
		#endregion

		#region Public methods
		/// <summary>
		/// The string cast picks the base constructor overload; the readonly defaults are then
		/// copied into the mutable settings.
		/// </summary>
		public RadioImageButtonPainter(Size size) : base((string)null, size) {
			mShadowToButtonOffsetX = mDefaultShadowToButtonOffsetX;
			mShadowToButtonOffsetY = mDefaultShadowToButtonOffsetY;
			mCheckedDotScaleFactor = mDefaultCheckedDotScaleFactor;
			mCheckedDotColor = mDefaultCheckedDotColor;
			mShadowColor = mDefaultShadowColor;
			mSurfaceColor = mDefaultSurfaceColor;
		}

		public int ShadowToButtonOffsetX {
			get {
				return mShadowToButtonOffsetX;
			}
			set {
				if (mShadowToButtonOffsetX != value) {
					mShadowToButtonOffsetX = value;
					mRebuildImages = true;
				}
			}
		}

		public int ShadowToButtonOffsetY {
			get {
				return mShadowToButtonOffsetY;
			}
			set {
				if (mShadowToButtonOffsetY != value) {
					mShadowToButtonOffsetY = value;
					mRebuildImages = true;
				}
			}
		}

		public float CheckedDotScaleFactor {
			get {
				return mCheckedDotScaleFactor;
			}
			set {
				if (mCheckedDotScaleFactor != value) {
					mCheckedDotScaleFactor = value;
					mRebuildImages = true;
				}
			}
		}

		public Color CheckedDotColor {
			get {
				return mCheckedDotColor;
			}
			set {
				if (mCheckedDotColor != value) {
					mCheckedDotColor = value;
					mRebuildImages = true;
				}
			}
		}

		public Color ShadowColor {
			get {
				return mShadowColor;
			}
			set {
				if (mShadowColor != value) {
					mShadowColor = value;
					mRebuildImages = true;
				}
			}
		}

		public Color SurfaceColor {
			get {
				return mSurfaceColor;
			}
			set {
				if (mSurfaceColor != value) {
					mSurfaceColor = value;
					mRebuildImages = true;
				}
			}
		}

		/// <summary>
		/// Writes a base field and, like the other setters, schedules a rebuild so the disabled
		/// images pick up the new factor.
		/// </summary>
		public float DisabledStateTransparencyFactor {
			get {
				return mDisabledStateTransparencyFactor;
			}
			set {
				if (mDisabledStateTransparencyFactor != value) {
					mDisabledStateTransparencyFactor = value;
					mRebuildImages = true;
				}
			}
		}

		/// <summary>
		/// Starts from the fallback image width and adds the gap and the text width when the text
		/// measures wider than zero; height is the taller of the two. A 20x20 fallback, a gap of 5
		/// and 40.3x14.2 text give 66x20.
		/// </summary>
		public override Size GetPreferredSize() {
			int width = mFallbackImageSize.Width, height = mFallbackImageSize.Height;

			using (Graphics grfx = mButton.CreateGraphics()) {
				SizeF textSize = grfx.MeasureString(mButton.Text, mButton.ScaledFont);
				if (textSize.Width > 0) {
					width += mDistanceButtonToText;
					width += (int)Math.Ceiling(textSize.Width);
					height = Math.Max(height, (int)Math.Ceiling(textSize.Height));
				}
			}

			return new Size(width, height);
		}

		public override Size IconSize {
			get {
				// Largest square that fits the client area; a 30x24 client gives 24x24.
				int sideLength = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
				return new Size(sideLength, sideLength);
			}
		}

		public override void PaintEnabledUpButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintEnabledUpButton(grfx);
		}

		public override void PaintEnabledDownButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintEnabledDownButton(grfx);
		}

		public override void PaintDisabledUpButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintDisabledUpButton(grfx);
		}

		public override void PaintDisabledDownButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintDisabledDownButton(grfx);
		}
		#endregion

		#region Private methods
		private void RebuildButtonImages() {
			// Nothing is redrawn until a setter has flagged a change, so repeated paints reuse the
			// same bitmaps.
			if (mRebuildImages) {
				CreateEnabledUpButtonImage();
				CreateEnabledDownButtonImage();
				CreateDisabledUpButtonImage();
				CreateDisabledDownButtonImage();
				mRebuildImages = false;
			}
		}

		private void CreateEnabledUpButtonImage() {
			// The old bitmap is disposed before it is replaced, to release its GDI+ resources.
			if (mEnabledUpImage != null) {
				mEnabledUpImage.Dispose();
				mEnabledUpImage = null;
			}

			// Bitmaps match the client size, not the icon square; a client with zero width or
			// height makes this constructor throw.
			mEnabledUpImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics grfx = Graphics.FromImage(mEnabledUpImage)) {
				using (var brush = new SolidBrush(mShadowColor)) {
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillEllipse(brush, ShadowRect);
				}
				using (var brush = new SolidBrush(SurfaceColor)) {
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillEllipse(brush, SurfaceRect);
				}
			}
		}

		private void CreateEnabledDownButtonImage() {
			if (mEnabledDownImage != null) {
				mEnabledDownImage.Dispose();
				mEnabledDownImage = null;
			}

			mEnabledDownImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			using (Graphics grfx = Graphics.FromImage(mEnabledDownImage)) {
				RectangleF rectF = new RectangleF(0, 0, mEnabledDownImage.Width, mEnabledDownImage.Height);
				grfx.SmoothingMode = SmoothingMode.AntiAlias;
				// Copies the up image pixel for pixel as the base, so the dot lands on an
				// identical shadow and surface.
				grfx.DrawImage(mEnabledUpImage, rectF, rectF, GraphicsUnit.Pixel);

				RectangleF checkedDotRect = SurfaceRect;
				// Inflate moves every side, so the width shrinks by twice this value: with 0.75,
				// an 18 px surface loses 4.5 px per side, leaving a centred 9 px dot.
				float scaleFactor = -(1.0f - CheckedDotScaleFactor);
				checkedDotRect.Inflate(scaleFactor * checkedDotRect.Width, scaleFactor * checkedDotRect.Height);
				using (var brush = new SolidBrush(CheckedDotColor)) {
					grfx.SmoothingMode = SmoothingMode.AntiAlias;
					grfx.FillEllipse(brush, checkedDotRect);
				}
			}
		}

		private void CreateDisabledUpButtonImage() {
			if (mDisabledUpImage != null) {
				mDisabledUpImage.Dispose();
				mDisabledUpImage = null;
			}

			// Built from the enabled up image that was just created, so the disabled and enabled
			// looks stay in step.
			mDisabledUpImage = CreateDisabledButtonImage(mEnabledUpImage);
		}

		private void CreateDisabledDownButtonImage() {
			if (mDisabledDownImage != null) {
				mDisabledDownImage.Dispose();
				mDisabledDownImage = null;
			}

			mDisabledDownImage = CreateDisabledButtonImage(mEnabledDownImage);
		}

		private Rectangle ShadowRect {
			get {
				// Because IconSize is square, both Min terms are the same: the icon side minus 6,
				// so 24 gives an 18 px shadow disc at (1, 1).
				Size sizeBounds = IconSize;
				return new Rectangle {
					X = 1,
					Y = 1,
					Width = Math.Min(sizeBounds.Width - 6, sizeBounds.Height - 6),
					Height = Math.Min(sizeBounds.Width - 6, sizeBounds.Height - 6)
				};
			}
		}

		private Rectangle SurfaceRect {
			get {
				// Same diameter as the shadow but shifted by the offsets; with the default of 2, a
				// 24 px icon puts the surface at (3, 3), ending at 21. Offsets above 5 push it
				// past the icon square.
				Size sizeBounds = IconSize;
				return new Rectangle {
					X = 1 + ShadowToButtonOffsetX,
					Y = 1 + ShadowToButtonOffsetY,
					Width = Math.Min(sizeBounds.Width - 6, sizeBounds.Height - 6),
					Height = Math.Min(sizeBounds.Width - 6, sizeBounds.Height - 6)
				};
			}
		}
		#endregion
	}
}
