using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui {
	/// <summary>
	/// The expandable converter lets the painter's settings be edited as a nested group in a
	/// property grid.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class CheckBoxImageButtonPainter : ImageButtonPainter {
		#region Fields
		/// <summary>
		/// The check box background color.
		/// </summary>
		private Color mBoxBackColor;

		/// <summary>
		/// The check box border color.
		/// </summary>
		private Color mBoxBorderColor;

		/// <summary>
		/// The check box border width.
		/// </summary>
		private float mBoxBorderWidth;
		#endregion

		#region Defaults
		private readonly Color mDefaultBoxBackColor = BRIVONORColor.White;
		private readonly Color mDefaultBoxBorderColor = BRIVONORColor.Black;
		private readonly float mDefaultBoxBorderWidth = 2f;
		#endregion

		#region Constructors and Destructor
		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="BRIVONOR.Lib.Gui.CheckBoxImageButtonPainter"/> class.
		/// </summary>
		public CheckBoxImageButtonPainter() {
			Construct();
		}

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="BRIVONOR.Lib.Gui.CheckBoxImageButtonPainter"/> class of the
		/// specified size. The Image file name is null.
		/// </summary>
		/// <param name="size">The size of the images.</param>
		public CheckBoxImageButtonPainter(Size size) : base(null, size) {
			Construct();
		}

		private void Construct() {
			mBoxBackColor = mDefaultBoxBackColor;
			mBoxBorderColor = mDefaultBoxBorderColor;
			mBoxBorderWidth = mDefaultBoxBorderWidth;
		}
		#endregion

		#region Properties
		/// <summary>
		/// The check box background color.
		/// </summary>
		[Description("The check box background color.")]
		public Color BoxBackColor {
			get { return mBoxBackColor; }
			set {
				if (mBoxBackColor != value) {
					mBoxBackColor = value;
					mRebuildImages = true;

					// Update
					if (mButton != null) mButton.Invalidate();
				}
			}
		}

		/// <summary>
		/// The check box border color.
		/// </summary>
		[Description("The check box border color.")]
		public Color BoxBorderColor {
			get { return mBoxBorderColor; }
			set {
				if (mBoxBorderColor != value) {
					mBoxBorderColor = value;
					mRebuildImages = true;

					// Update
					if (mButton != null) mButton.Invalidate();
				}
			}
		}

		/// <summary>
		/// The check box border width.
		/// </summary>
		[Description("The check box border width.")]
		public float BoxBorderWidth {
			get { return mBoxBorderWidth; }
			set {
				if (mBoxBorderWidth != value) {
					mBoxBorderWidth = value;
					mRebuildImages = true;

					// Update
					if (mButton != null) mButton.Invalidate();
				}
			}
		}

		/// <summary>
		/// The text rectangle.
		/// </summary>
		public override Rectangle TextRect {
			get {
				Rectangle textRect = new Rectangle();
				// The box is a square whose side equals the shorter client side, and the text
				// starts after it; for example, 120x30 gives a 30 pixel box, so the text starts at
				// 30 plus the spacing.
				int buttonWidth = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
				textRect.X = buttonWidth + mDistanceButtonToText;
				textRect.Y = 0;
				// If the button is narrower than the box plus the spacing, this width becomes
				// negative.
				textRect.Width = mButton.ClientSize.Width - textRect.X;
				textRect.Height = mButton.ClientSize.Height;
				return textRect;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Paints the normal state of the button.
		/// </summary>
		/// <param name="grfx">The graphics to paint on.</param>
		public override void PaintEnabledUpButton(Graphics grfx) {
			// Images are rebuilt lazily just before painting, so several property changes in a row
			// cause only one rebuild.
			RebuildButtonImages();
			base.PaintEnabledUpButton(grfx);
		}

		/// <summary>
		/// Paints the button in its pressed state.
		/// </summary>
		/// <param name="grfx">The graphics to paint on.</param>
		public override void PaintEnabledDownButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintEnabledDownButton(grfx);
		}

		/// <summary>
		/// Paints the normal state of the disabled button.
		/// </summary>
		/// <param name="grfx">The graphics to paint on.</param>
		public override void PaintDisabledUpButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintDisabledUpButton(grfx);
		}

		/// <summary>
		/// Paints the the disabled button in its pressed state.
		/// </summary>
		/// <param name="grfx">The graphics to paint on.</param>
		public override void PaintDisabledDownButton(Graphics grfx) {
			RebuildButtonImages();
			base.PaintDisabledDownButton(grfx);
		}

		/// <summary>
		/// Creates the button images if they need to be created.
		/// </summary>
		private void RebuildButtonImages() {
			// The disabled images are made from the enabled ones, so the enabled images must be
			// built first.
			if (mRebuildImages) {
				CreateEnabledUpButtonImage();
				CreateEnabledDownButtonImage();
				CreateDisabledUpButtonImage();
				CreateDisabledDownButtonImage();
				mRebuildImages = false;
			}
		}

		/// <summary>
		/// Creates the enabled normal image.
		/// </summary>
		private void CreateEnabledUpButtonImage() {
			if (mEnabledUpImage != null) {
				mEnabledUpImage.Dispose();
				mEnabledUpImage = null;
			}
			// 32 bits per pixel with alpha keeps the area outside the box transparent, which lets
			// the button test pixels for transparency.
			mEnabledUpImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			// Paint into the image.
			Graphics tempGrfx = Graphics.FromImage(mEnabledUpImage);
			try {
				DrawBox(tempGrfx);
			}
			finally {
				tempGrfx.Dispose();
			}
		}

		/// <summary>
		/// Creates the enabled button's down image.
		/// </summary>
		private void CreateEnabledDownButtonImage() {
			if (mEnabledDownImage != null) {
				mEnabledDownImage.Dispose();
				mEnabledDownImage = null;
			}
			mEnabledDownImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			// Paint into the image.
			Graphics tempGrfx = Graphics.FromImage(mEnabledDownImage);
			try {
				DrawBox(tempGrfx);
				DrawCheck(tempGrfx);
			}
			finally {
				tempGrfx.Dispose();
			}
		}

		/// <summary>
		/// Creates the disabled normal image from the enabled normal image.
		/// </summary>
		private void CreateDisabledUpButtonImage() {
			if (mDisabledUpImage != null) {
				mDisabledUpImage.Dispose();
				mDisabledUpImage = null;
			}
			mDisabledUpImage = CreateDisabledButtonImage(mEnabledUpImage);
		}

		/// <summary>
		/// Creates the disabled down image from the enabled down image.
		/// </summary>
		private void CreateDisabledDownButtonImage() {
			if (mDisabledDownImage != null) {
				mDisabledDownImage.Dispose();
				mDisabledDownImage = null;
			}
			mDisabledDownImage = CreateDisabledButtonImage(mEnabledDownImage);
		}

		private void DrawBox(Graphics grfx) {
			// Draw the box.
			Rectangle box = new Rectangle();
			box.X = 0;
			box.Y = 0;
			box.Width = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			box.Height = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			using (Brush brush = new SolidBrush(mBoxBackColor)) {
				// Smoothing is turned off so the square box edges land on whole pixels.
				grfx.SmoothingMode = SmoothingMode.None;
				grfx.FillRectangle(brush, box);
			}
			using (Pen pen = new Pen(mBoxBorderColor, mBoxBorderWidth)) {
				grfx.SmoothingMode = SmoothingMode.None;
				// An inset pen draws the border inside the box, so it is never clipped by the
				// bitmap edge at any width.
				pen.Alignment = PenAlignment.Inset;
				grfx.DrawRectangle(pen, box);
			}
		}

		private void DrawCheck(Graphics grfx) {
			// Draw the check.
			int width = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			int height = Math.Min(mButton.ClientSize.Width, mButton.ClientSize.Height);
			// The check is designed on a 24x24 grid and centred in the box; for example, a 30
			// pixel box gives an offset of 3, and a box under 24 pixels gives a negative offset.
			int xshift = (width - 24) / 2;
			int yshift = (height - 24) / 2;
			// The shape of the check with no appreciable rotation.
			Point[] check = new Point[6] {
											 new Point(xshift + 2, 11 + yshift),  // Counter-clockwise, starting to the left.
											 new Point(xshift + 10, 20 + yshift),
											 new Point(xshift + 21, 6 + yshift),
											 new Point(xshift + 19, 4 + yshift),
											 new Point(xshift + 10, 14 + yshift),
											 new Point(xshift + 4, 10 + yshift),
										 };
			using (Brush brush = new SolidBrush(BRIVONORColor.Green1)) {
				grfx.SmoothingMode = SmoothingMode.AntiAlias;
				grfx.FillPolygon(brush, check);
			}
		}
		#endregion
	}
}
