/*
 * A tool strip that drives an ImageView and reports what lies under the mouse. The constructor
 * builds the buttons and labels; assigning ImgView moves the image-list and mouse-move
 * subscriptions to the new view, and each button handler changes that view's zoom, brightness or
 * current image. The mouse handlers store the last image or plot location and pass it to
 * UpdateImageLabels or UpdateVectorLabels, which write a coordinate and up to three plane values
 * into the labels. The list-changed handlers reuse the stored location to refresh those values
 * when the content changes under a still mouse.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BRIVONOR.ImageProcessing.Controls
{
    public class ImageViewToolbar : ToolStrip
    {
        // Members
        private ImageView mImgView;
        private ToolStripButton mZoomInBtn = new ToolStripButton();
        private ToolStripButton mZoomOutBtn = new ToolStripButton();
        private ToolStripButton mZoomFitBtn = new ToolStripButton();
        private ToolStripButton mZoom1to1Btn = new ToolStripButton();
        private ToolStripButton mShadeBrighterBtn = new ToolStripButton();
        private ToolStripButton mShadeDarkerBtn = new ToolStripButton();

        private ToolStripButton mNextImageBtn = new ToolStripButton();
        private ToolStripButton mPrevImageBtn = new ToolStripButton();
        private ToolStripButton mNameBtn = new ToolStripButton();
        private ToolStripButton mSaveImageBtn = new ToolStripButton();

        private ToolStripButton mShadeFitBtn = new ToolStripButton();
        private ToolStripButton mShade1to1Btn = new ToolStripButton();

        private ToolStripLabel mCoordLabel = new ToolStripLabel();
        /// <summary>
        /// One label per plane, for at most three planes; further planes are not shown.
        /// </summary>
        private ToolStripLabel[] mPlaneLabels = new ToolStripLabel[3];
        
        /// <summary>
        /// Zero shows X unchanged; a non-zero value splits X into numbered segments of
        /// |ModuloWidth| pixels, with the offset mirrored inside each segment when the value is
        /// negative.
        /// </summary>
        private int mModuloWidth;
        /// <summary>
        /// Last mouse position in image coordinates, reused by ImageView_ImageListChanged when the
        /// image changes but the mouse has not moved.
        /// </summary>
        private Point mLastImageLocation;
        /// <summary>
        /// Last mouse position in plot coordinates, reused by PlotView_VectorListChanged in the
        /// same way.
        /// </summary>
        private PointF mLastPlotLocation;

        public ImageViewToolbar()
        {
            // Layout is suspended while items are added and resumed once at the end.
            this.SuspendLayout();

            //
            // ImageViewToolbar
            //
            this.GripStyle = ToolStripGripStyle.Hidden;
            this.RenderMode = ToolStripRenderMode.Professional;

            //
            // mPrevImageBtn
            //
            this.mPrevImageBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mPrevImageBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.PreviousImage;
            this.mPrevImageBtn.ImageTransparentColor = Color.Magenta;
            this.mPrevImageBtn.Enabled = false;
            this.mPrevImageBtn.Text = "Previous (Alt+Left)";
            // The lambdas discard sender and args and call the protected virtual handlers, so a
            // subclass can change what a button does by overriding them.
            this.mPrevImageBtn.Click += new EventHandler((a, b) => this.OnPrevImageButtonClicked());
            // Assigning Owner adds the item to this strip's Items, so the order of these
            // assignments sets the order of the buttons.
            this.mPrevImageBtn.Owner = this;

            //
            // mNextImageBtn
            //
            this.mNextImageBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mNextImageBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.NextImage;
            this.mNextImageBtn.ImageTransparentColor = Color.Magenta;
            this.mNextImageBtn.Enabled = false;
            this.mNextImageBtn.Text = "Next (Alt+Right)";
            this.mNextImageBtn.Click += new EventHandler((a, b) => this.OnNextImageButtonClicked());
            this.mNextImageBtn.Owner = this;

            //
            // mNameBtn
            //
            this.mNameBtn.DisplayStyle = ToolStripItemDisplayStyle.Text;
            this.mNameBtn.Font = new Font("Tahoma", 8.25f, FontStyle.Bold);
            this.mNameBtn.ImageTransparentColor = Color.Magenta;
            this.mNameBtn.Text = "";
            this.mNameBtn.Click += new EventHandler((a, b) => this.OnNameButtonClicked());
            this.mNameBtn.Owner = this;

            //
            // mSaveImageBtn
            //
            this.mSaveImageBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mSaveImageBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.SaveImage;
            this.mSaveImageBtn.ImageTransparentColor = Color.Magenta;
            this.mSaveImageBtn.Text = "Save Image";
            this.mSaveImageBtn.Click += new EventHandler((a, b) => this.OnSaveImageButtonClicked());
            this.mSaveImageBtn.Owner = this;

            // Separators go straight into Items between the Owner assignments, which places them
            // between the button groups.
            this.Items.Add(new ToolStripSeparator());

            //
            // mZoomInBtn
            //
            this.mZoomInBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mZoomInBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ZoomIn;
            this.mZoomInBtn.ImageTransparentColor = Color.Magenta;
            this.mZoomInBtn.Text = "Zoom In (+)";
            this.mZoomInBtn.Click += new EventHandler((a, b) => this.OnZoomInButtonClicked());
            this.mZoomInBtn.Owner = this;

            //
            // mZoomOutBtn
            //
            this.mZoomOutBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mZoomOutBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ZoomOut;
            this.mZoomOutBtn.ImageTransparentColor = Color.Magenta;
            this.mZoomOutBtn.Text = "Zoom Out (-)";
            this.mZoomOutBtn.Click += new EventHandler((a, b) => this.OnZoomOutButtonClicked());
            this.mZoomOutBtn.Owner = this;

            //
            // mZoomFitBtn
            //
            this.mZoomFitBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mZoomFitBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ZoomFit;
            this.mZoomFitBtn.ImageTransparentColor = Color.Magenta;
            this.mZoomFitBtn.Text = "Fit to full View";
            this.mZoomFitBtn.Click += new EventHandler((a, b) => this.OnZoomFitButtonClicked());
            this.mZoomFitBtn.Owner = this;

            //
            // mZoom1to1Btn
            //
            this.mZoom1to1Btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mZoom1to1Btn.Image = BRIVONOR.ImageProcessing.Properties.Resources.Zoom1To1;
            this.mZoom1to1Btn.ImageTransparentColor = Color.Magenta;
            this.mZoom1to1Btn.Text = "Zoom 1:1";
            this.mZoom1to1Btn.Click += new EventHandler((a, b) => this.OnZoom1to1ButtonClicked());
            this.mZoom1to1Btn.Owner = this;

            this.Items.Add(new ToolStripSeparator());

            //
            // mShadeBrighterBtn
            //
            this.mShadeBrighterBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mShadeBrighterBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ShadeBrighter;
            this.mShadeBrighterBtn.ImageTransparentColor = Color.Magenta;
            this.mShadeBrighterBtn.Text = "Brighter (PgUp)";
            this.mShadeBrighterBtn.Click += new EventHandler((a, b) => this.OnShadeBrighterButtonClicked());
            this.mShadeBrighterBtn.Owner = this;

            //
            // mShadeDarkerBtn
            //
            this.mShadeDarkerBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mShadeDarkerBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ShadeDarker;
            this.mShadeDarkerBtn.ImageTransparentColor = Color.Magenta;
            this.mShadeDarkerBtn.Text = "Darker (PgDown)";
            this.mShadeDarkerBtn.Click += new EventHandler((a, b) => this.OnShadeDarkerButtonClicked());
            this.mShadeDarkerBtn.Owner = this;

            //
            // mShadeFitBtn
            //
            this.mShadeFitBtn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mShadeFitBtn.Image = BRIVONOR.ImageProcessing.Properties.Resources.ShadeFit;
            this.mShadeFitBtn.ImageTransparentColor = Color.Magenta;
            this.mShadeFitBtn.Text = "Fit Shading to Max";
            this.mShadeFitBtn.Click += new EventHandler((a, b) => this.OnShadeFitButtonClicked());
            this.mShadeFitBtn.Owner = this;

            //
            // mShade1to1Btn
            //
            this.mShade1to1Btn.DisplayStyle = ToolStripItemDisplayStyle.Image;
            this.mShade1to1Btn.Image = BRIVONOR.ImageProcessing.Properties.Resources.Zoom1To1;
            this.mShade1to1Btn.ImageTransparentColor = Color.Magenta;
            this.mShade1to1Btn.Text = "Shade 1:1";
            this.mShade1to1Btn.Click += new EventHandler((a, b) => this.OnShade1to1ButtonClicked());
            this.mShade1to1Btn.Owner = this;

            // plane labels
            int col = 0xB0;
            for (int i = 0; i < this.mPlaneLabels.Length; i++)
            {
                ToolStripLabel tsl = new ToolStripLabel();
                // The unchecked cast sets the alpha byte to 0xFF so the color is opaque.
                tsl.ForeColor = Color.FromArgb(unchecked((int)0xFF000000) | col);
                col <<= 8;
                tsl.Alignment = ToolStripItemAlignment.Right;
                tsl.Owner = this;
                this.mPlaneLabels[i] = tsl;
            }

            // coordinate label
            this.mCoordLabel.ForeColor = this.mPlaneLabels[0].ForeColor;
            this.mCoordLabel.Alignment = ToolStripItemAlignment.Right;
            this.mCoordLabel.Owner = this;

            this.ResumeLayout();
        }

        public ImageView ImgView
        {
            get
            {
                return this.mImgView;
            }
            set
            {
                // Unsubscribe from the previous view first so only the current view updates this
                // toolbar; removing a freshly created delegate works because delegates compare
                // equal by target and method.
                if (this.mImgView != null)
                {
                    this.mImgView.ImageListChanged -= new EventHandler<EventArgs>(this.ImageView_ImageListChanged);
                    this.mImgView.MouseMove -= new MouseEventHandler(this.ImageView_MouseMove);
                }
                this.mImgView = value;
                if (this.mImgView != null)
                {
                    this.mImgView.ImageListChanged += new EventHandler<EventArgs>(this.ImageView_ImageListChanged);
                    this.mImgView.MouseMove += new MouseEventHandler(this.ImageView_MouseMove);
                }
            }
        }

        public BrivonorImage Image
        {
            get
            {
                // Null when no view is attached, and also when the view holds no image.
                return this.mImgView == null ? null : this.mImgView.Image;
            }
        }

        public int ModuloWidth 
        {
            get
            {
                return this.mModuloWidth;
            }
            set
            {
                this.mModuloWidth = value;
            }
        }

        public virtual void ImageView_ImageListChanged(object sender, EventArgs e)
        {
            // The sender must be an ImageView; the cast throws otherwise.
            ImageView imgView = (ImageView)sender;

            String title = "";
            // Without an image, the title is cleared but the navigation buttons and plane labels
            // keep their current state.
            if (imgView.Image != null)
            {
                // With more than one image, the title gets the 1-based index as a prefix
                // (ImageIndex 2 gives "3:  ") and both navigation buttons are enabled; a single
                // image disables them.
                if (imgView.Count > 1)
                {
                    title += (imgView.ImageIndex + 1) + ":  ";
                    this.mPrevImageBtn.Enabled = true;
                    this.mNextImageBtn.Enabled = true;
                }
                else
                {
                    this.mPrevImageBtn.Enabled = false;
                    this.mNextImageBtn.Enabled = false;
                }

                title += imgView.Image.Title;

                // update pixel values
                if (imgView.ClientRectangle.Contains(imgView.PointToClient(Control.MousePosition)))
                {
                    this.UpdateImageLabels(imgView, this.mLastImageLocation);
                }
            }
            this.mNameBtn.Text = title;
        }

        /// <summary>
        /// Plot counterpart of ImageView_ImageListChanged. The ImgView setter does not attach it,
        /// so it runs only where a PlotView event is wired to it.
        /// </summary>
        public virtual void PlotView_VectorListChanged(object sender, EventArgs e)
        {
            PlotView plotView = (PlotView)sender;

            if (plotView.Count > 0)
            {
                // update pixel values
                if (plotView.ClientRectangle.Contains(plotView.PointToClient(Control.MousePosition)))
                {
                    this.UpdateVectorLabels(plotView, this.mLastPlotLocation);
                }
            }
        }

        public void ImageView_MouseMove(object sender, MouseEventArgs e)
        {
            // store location and call event handler for redrawing
            ImageView imgView = (ImageView)sender;
            // The position is converted to image coordinates before it is stored, so it stays
            // meaningful for later list changes.
            this.mLastImageLocation = imgView.ScreenToImage(e.Location);

            this.UpdateImageLabels(imgView, this.mLastImageLocation);
        }

        public void PlotView_MouseMove(object sender, MouseEventArgs e)
        {
            // store location and call event handler for redrawing
            PlotView plotView = (PlotView)sender;
            this.mLastPlotLocation = plotView.ScreenToVector(e.Location, 0);

            this.UpdateVectorLabels(plotView, this.mLastPlotLocation);
        }

        /// <summary>
        /// The coordinate label is always written, but plane values only when the point lies inside
        /// the image; outside it, the plane labels keep their last text.
        /// </summary>
        private unsafe void UpdateImageLabels(ImageView imgView, Point imageLocation)
        {
            BrivonorImage img = imgView.Image;
            if (img == null)
            {
                this.mCoordLabel.Text = "";
                foreach (ToolStripLabel tsl in this.mPlaneLabels)
                {
                    tsl.Text = "";
                }
            }
            else
            {
                if (this.ModuloWidth != 0)
                {
                    // With long outputs, y is the segment index and x the offset within it. For
                    // example, ModuloWidth 100 and X 250 give y = 2 and x = 50, shown as "[3]
                    // 50,Y:".
                    long x, y;
                    y = Math.DivRem(imageLocation.X, this.ModuloWidth, out x);
                    // For a negative width the quotient is negative and the remainder keeps the
                    // sign of X, so both are flipped. For example, ModuloWidth -100 and X 250 give
                    // y = -2 and x = 50, then x = 100 - 1 - 50 = 49 and y = 2, shown as "[3]
                    // 49,Y:".
                    if (this.ModuloWidth < 0)
                    {
                        x = -this.ModuloWidth - 1 - x;
                        y = -y;
                    }
                    this.mCoordLabel.Text = String.Format("[{0}] {1},{2}:", y + 1, x, imageLocation.Y);
                }
                else
                {
                    this.mCoordLabel.Text = String.Format("{0},{1}:", imageLocation.X, imageLocation.Y);
                }

                if (img.Contains(imageLocation))
                {
                    // The limit of three matches mPlaneLabels; labels for planes beyond NumPlanes
                    // are hidden, so a one-plane image shows a single value.
                    for (int i = 0; i < 3; i++)
                    {
                        if (i < img.NumPlanes)
                        {
                            // Byte images show the raw integer; any other pixel type is read from
                            // FloatPixel. Both are indexed by plane, then row Y, then column X.
                            if (img.PixelType == PixelType.Byte)
                                this.mPlaneLabels[i].Text = String.Format("{0}", img.BytePixel[i][imageLocation.Y][imageLocation.X]);
                            else
                                this.mPlaneLabels[i].Text = Tools.FormatFloat(img.FloatPixel[i][imageLocation.Y][imageLocation.X], 3, 0);
                            this.mPlaneLabels[i].Visible = true;
                        }
                        else
                            this.mPlaneLabels[i].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the plot's vector count in place of image planes and rounds the plot X to an index
        /// into each vector.
        /// </summary>
        private void UpdateVectorLabels(PlotView plotView, PointF plotLocation)
        {
            if (plotView.Count == 0)
            {
                this.mCoordLabel.Text = "";
                foreach (ToolStripLabel tsl in this.mPlaneLabels)
                {
                    tsl.Text = "";
                }
            }
            else
            {
                // Adds 0.5 and then truncates toward zero: 2.6 gives 3, 2.4 gives 2, and -0.7
                // gives 0.
                int coordX = (int)(plotLocation.X + 0.5f);
                if (this.ModuloWidth != 0)
                {
                    long x, y;
                    // Same segment split as in UpdateImageLabels, but without a Y part.
                    y = Math.DivRem(coordX, this.ModuloWidth, out x);
                    if (this.ModuloWidth < 0)
                    {
                        x = -this.ModuloWidth - 1 - x;
                        y = -y;
                    }
                    this.mCoordLabel.Text = String.Format("[{0}] {1}:", y + 1, x);
                }
                else
                {
                    this.mCoordLabel.Text = String.Format("{0}:", coordX);
                }

                for (int i = 0; i < 3; i++)
                {
                    if (i < plotView.Count)
                    {
                        // An index outside a vector leaves that label's text and visibility as
                        // they were.
                        if (coordX >= 0 && coordX < plotView[i].Length)
                        {
                            float val = plotView[i][coordX];
                            this.mPlaneLabels[i].Text = Tools.FormatFloat(val, 3, 0);
                            this.mPlaneLabels[i].Visible = true;
                        }
                    }
                    else
                        this.mPlaneLabels[i].Visible = false;
                }
            }
        }

        protected virtual void OnZoomInButtonClicked()
        {
            if (this.mImgView == null) return;
            // 1.414 is about the square root of 2, so two clicks roughly double the zoom; Zoom Out
            // divides by the same factor.
            this.mImgView.Zoom *= 1.414f;
        }

        protected virtual void OnZoomOutButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.Zoom /= 1.414f;
        }

        protected virtual void OnZoomFitButtonClicked()
        {
            if (this.mImgView == null) return;
            // After applying the fit zoom, SrcCenterX and SrcCenterY are also set to 0; Zoom 1:1
            // leaves them unchanged.
            this.mImgView.Zoom = this.mImgView.FitImageZoom;
            this.mImgView.SrcCenterX = 0;
            this.mImgView.SrcCenterY = 0;
        }

        protected virtual void OnZoom1to1ButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.Zoom = 1;
        }

        protected virtual void OnShadeBrighterButtonClicked()
        {
            if (this.mImgView == null) return;
            // Brightness changes by 10% per click; Darker divides by the same factor, so the two
            // cancel out.
            this.mImgView.Brightness *= 1.1f;
        }

        protected virtual void OnShadeDarkerButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.Brightness /= 1.1f;
        }

        protected virtual void OnShadeFitButtonClicked()
        {
            if (this.mImgView == null) return;

            BrivonorImage img = this.Image;
            // Scales the image so the largest absolute value across all planes maps to 255, e.g. a
            // maximum of 1020 gives 0.25 and 51 gives 5. With float division, a maximum of 0 gives
            // infinity.
            if (img != null) this.mImgView.Brightness = 255f / Img.MaximumAbsAllPlanes(img);
        }

        protected virtual void OnShade1to1ButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.Brightness = 1;
        }

        protected virtual void OnPrevImageButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.ShowPreviousImage();
        }

        protected virtual void OnNextImageButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.ShowNextImage();
        }

        protected virtual void OnNameButtonClicked()
        {
            if (this.mImgView == null) return;
            this.mImgView.ShowLastViewedImage();
        }

        protected virtual void OnSaveImageButtonClicked()
        {
            // Returns when there is no view or no image, since Image is null in both cases.
            if (this.Image == null) return;
            SaveFileDialog saveDlg = new SaveFileDialog();
            // Suggests the image title with a .jpg extension as the file name.
            saveDlg.FileName = this.Image.Title + ".jpg";
            saveDlg.Filter = "Jpeg (*.jpg)|*.jpg|Bitmap (*.bmp)|*.bmp|All Files (*.*)|*.*";
            saveDlg.FilterIndex = 0;
            if (saveDlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Only a .bmp extension, in any letter case, selects BMP; every other
                    // extension, including one chosen under All Files, is written as JPEG.
                    ImageFormat fmt = (String.Compare(Path.GetExtension(saveDlg.FileName), ".bmp", true) == 0 ? ImageFormat.Bmp : ImageFormat.Jpeg);
                    this.Image.StoreToFile(saveDlg.FileName, fmt);
                }
                catch (Exception ex)
                {
                    string msg = "Saving image failed.\n\n" + ex.Message;
                    MessageBox.Show(msg, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
