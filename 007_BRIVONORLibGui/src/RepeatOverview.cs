using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using BRIVONOR.Lib.Collections;

namespace BRIVONOR.Lib.Gui
{
    /// <summary>
    /// Shows an overview of an image. Optionally, markers can be highlighted
    /// in the overview to show a selected area.
    /// </summary>
    public class RepeatOverview : DialogControl
    {
        #region Member variables
        private Image mImage;
        private Image mCachedImage;

        /// <summary>
        /// NotificationList raises ItemInserted, ItemRemoving and Clearing, which this control uses
        /// to keep its marker event subscriptions in step with the collection contents.
        /// </summary>
        private NotificationList<RepeatOverviewMarker> mMarkerRects;

        private string mRepeatImagePath = "";

        private readonly Color mDefaultBackColor = Styles.BRIVONORColor.Black;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public RepeatOverview()
        {
            AutoSize    = false;
            BorderWidth = 1;
            BackColor   = mDefaultBackColor;

            mMarkerRects = new NotificationList<RepeatOverviewMarker>();
            // The marker is unsubscribed on ItemRemoving, while it is still in the list and
            // reachable, so removing an item never leaves a handler that keeps this control alive.
            mMarkerRects.ItemRemoving += new EventHandler<ItemRemovingArgs<RepeatOverviewMarker>>(EH_MarkerRects_ItemRemoving);
            // Clearing fires before the list is emptied, so the handler can still enumerate every
            // marker and unsubscribe it.
            mMarkerRects.Clearing += new EventHandler(EH_MarkerRects_Clearing);
            mMarkerRects.ItemInserted += new EventHandler<ItemInsertedArgs<RepeatOverviewMarker>>(EH_MarkerRects_ItemInserted);
        }
        #endregion

        /// <summary>
        /// Only the scaled copy is disposed here; the image assigned through Image is left to its
        /// owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (mCachedImage != null) {
                mCachedImage.Dispose();
                mCachedImage = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Raises the MouseDown event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) {
                // Capturing the mouse keeps the matching MouseUp on this control even if the
                // pointer leaves it while the viewer starts.
                Capture = true;

                // An empty path means no full image is available, so a click only captures the
                // mouse.
                if (mRepeatImagePath.Length > 0) {
                    try {
                        // Starting the path hands it to the shell, which opens the file with its
                        // associated program; any failure to start is swallowed so a bad path
                        // never breaks the overview.
                        Process.Start(mRepeatImagePath);
                    }
                    catch {}
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Gets or sets the image for which an overview shall appear in the 
        /// control.
        /// </summary>
        public Image Image
        {
            get {
                return mImage;
            }
            set {
                mImage = value;
                // The scaled copy must be rebuilt before the repaint, because OnPaint takes the
                // drawing size and position from it.
                RebuildCachedImage();
                Invalidate();
            }
        }

        /// <summary>
        /// Write-only; the path is read only when the control is clicked.
        /// </summary>
        public string RepeatImagePath
        {
            set
            {
                mRepeatImagePath = value;
            }
        }

        /// <summary>
        /// The collection of marker rects to show.
        /// </summary>
        public ICollection<RepeatOverviewMarker> MarkerRects
        {
            get {
                return mMarkerRects;
            }
        }

        /// <summary>
        /// Gets the factor by which the image has been scaled.
        /// </summary>
        public double ScalingFactor
        {
            get {
                double result;
                if (mImage != null) {
                    double factorX, factorY;
                    // The smaller of the two axis factors is used so the whole image fits without
                    // distortion. Example: a 200x100 client area and a 400x400 image give 0.5 and
                    // 0.25, so the factor is 0.25.
                    factorX = ClientSize.Width / ((double) mImage.Width);
                    factorY = ClientSize.Height / ((double) mImage.Height);
                    result = Math.Min(factorX, factorY);
                }
                else result = 0.0;
                return result;
            }
        }

        /// <summary>
        /// Called, when a new MarkerRect item has been inserted in the collection
        /// of MarkerRects.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_MarkerRects_ItemInserted(object sender, ItemInsertedArgs<RepeatOverviewMarker> e)
        {
            // Null items are tolerated in the list but never subscribed or drawn-dependent, so
            // they are skipped here and in ItemRemoving.
            if (e.Item != null) {
                RegisterMarkerEventHandler(e.Item);
                Invalidate();
            }
        }

        /// <summary>
        /// Called, when a MarkerRect item will be removed from the collection
        /// of MarkerRects.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_MarkerRects_ItemRemoving(object sender, ItemRemovingArgs<RepeatOverviewMarker> e)
        {
            if (e.Item != null) {
                UnregisterMarkerEventHandler(e.Item);
                Invalidate();
            }
        }

        /// <summary>
        /// Called, when the comlete collection of MarkerRect objects will be
        /// cleared.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_MarkerRects_Clearing(object sender, EventArgs e)
        {
            // Nothing to unsubscribe or repaint on an empty list.
            if (mMarkerRects.Count > 0) {
                foreach (RepeatOverviewMarker marker in mMarkerRects) {
                    if (marker == null) continue;
                    UnregisterMarkerEventHandler(marker);
                }
                Invalidate();
            }
        }

        /// <summary>
        /// Registers this object for events of the specified RepeatOverviewMarker object.
        /// </summary>
        /// <param name="marker">The RepeatOverviewMarker whose events to receive.</param>
        private void RegisterMarkerEventHandler(RepeatOverviewMarker marker)
        {
            marker.RectChanged        += new EventHandler(EH_Marker_Changed);
            marker.ColorChanged       += new EventHandler(EH_Marker_Changed);
            marker.BorderWidthChanged += new EventHandler(EH_Marker_Changed);
        }

        /// <summary>
        /// Unregisters this object from events of the specified RepeatOverviewMarker object.
        /// </summary>
        /// <param name="marker">The RepeatOverviewMarker whose events to receive.</param>
        private void UnregisterMarkerEventHandler(RepeatOverviewMarker marker)
        {
            // Removal works with a new delegate because delegates with the same target and method
            // compare equal.
            marker.RectChanged        -= new EventHandler(EH_Marker_Changed);
            marker.ColorChanged       -= new EventHandler(EH_Marker_Changed);
            marker.BorderWidthChanged -= new EventHandler(EH_Marker_Changed);
        }

        /// <summary>
        /// Called, when a RepeatOverviewMarker of the MarkerRects collection has been changed.
        /// </summary>
        /// <param name="sender">Sender of the event.</param>
        /// <param name="e">Event arguments.</param>
        private void EH_Marker_Changed(object sender, EventArgs e)
        {
            Invalidate();
        }

        /// <summary>
        /// Raises the Paint event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics grfx = e.Graphics;
            if (mImage != null && mCachedImage != null) {
                Rectangle srcRect = new Rectangle(0, 0, mImage.Width, mImage.Height);
                Rectangle destRect = new Rectangle();

                // The scaled copy supplies only the size used to centre the picture; the original
                // image is what gets drawn into that rectangle. Example: a 200-wide client and a
                // 100-wide copy give X = 50.
                destRect.X = (ClientSize.Width - mCachedImage.Width) / 2;
                destRect.Y = (ClientSize.Height - mCachedImage.Height) / 2;
                destRect.Width = mCachedImage.Width;
                destRect.Height = mCachedImage.Height;

                grfx.DrawImage(mImage, destRect, srcRect, GraphicsUnit.Pixel);

                double scale = ScalingFactor;
                foreach (RepeatOverviewMarker marker in mMarkerRects) {
                    if (marker == null) continue;
                    Rectangle rect = marker.Rect;
                    // Marker rectangles are in source image pixels; markers lying wholly outside
                    // the image are not drawn.
                    if (rect.IntersectsWith(srcRect)) {
                        Rectangle markRect = new Rectangle();
                        // The rectangle is widened by the border width plus one pixel on each side
                        // so the frame surrounds the marked area instead of covering it. Example:
                        // scale 0.5, Rect.X 40, BorderWidth 2 and destRect.X 10 give 10 + 20 - 2 -
                        // 1 = 27.
                        markRect.X      = (int) (destRect.X + Math.Round(scale * marker.Rect.X) - marker.BorderWidth - 1);
						markRect.Y      = (int) (destRect.Y + Math.Round(scale * marker.Rect.Y) - marker.BorderWidth - 1);
						markRect.Width  = (int) Math.Round(scale * marker.Rect.Width) + 2 * marker.BorderWidth + 2;
						markRect.Height = (int) Math.Round(scale * marker.Rect.Height) + 2 * marker.BorderWidth + 2;
						// A black pen two pixels wider is drawn first, so the coloured frame drawn
						// over it gets a dark outline that stays visible on any image.
						using (Pen sh_pen = new Pen(Color.Black, marker.BorderWidth + 2)) {
							grfx.DrawRectangle(sh_pen, markRect);
						}

                        using (Pen pen = new Pen(marker.Color, marker.BorderWidth)) {
                            grfx.DrawRectangle(pen, markRect);
                        }
                    }
                }
            }

            base.OnPaint(e);
        }

        /// <summary>
        /// Raises the Resize event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnResize(EventArgs e)
        {
            // The scaled copy depends on ClientSize, so it is rebuilt on every resize.
            RebuildCachedImage();
            base.OnResize(e);
        }

        private void RebuildCachedImage()
        {
            if (mCachedImage != null) {
                mCachedImage.Dispose();
                mCachedImage = null;
            }

            if (mImage != null) {
                double scale = ScalingFactor;
                int newWidth = (int) Math.Round(mImage.Width * scale);
                int newHeight = (int) Math.Round(mImage.Height * scale);

                // A very small client area can round a side to zero; then no copy is made and
                // mCachedImage stays null.
                if (newWidth > 0 && newHeight > 0) {
                    mCachedImage = new Bitmap(newWidth, newHeight, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    using (Graphics oG = Graphics.FromImage(mCachedImage)) {
                        Rectangle srcRect = new Rectangle(0, 0, mImage.Width, mImage.Height);
                        Rectangle destRect = new Rectangle(0, 0, newWidth, newHeight);
                        oG.DrawImage(mImage, destRect, srcRect, GraphicsUnit.Pixel);
                    }
                }
            }
        }
    }
}
