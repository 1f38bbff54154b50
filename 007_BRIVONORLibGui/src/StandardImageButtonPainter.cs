using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

using BRIVONOR.Lib.Gui.Styles;

namespace BRIVONOR.Lib.Gui
{
  /// <summary>
  /// Replacement for ImageButtonPainter which currently doesn't work in mono correctly
  ///
  /// IconSize is the maximum icon size of all icons, so this button is not compatible
  /// with other buttons without explicit size information since the scaling is unpredictable
  /// </summary>
  public class StandardImageButtonPainter : ImageButtonPainter
  {
    Bitmap mEnabledUpIcon;    ///< Icon shown when button is enabled
    Bitmap mEnabledDownIcon;  ///< Icon shown when button is enabled and clicked
    Bitmap mDisabledUpIcon;   ///< Icon shown when button is disabled
    Bitmap mDisabledDownIcon; ///< Icon shown when button is disabled and clicked

    /// <summary>
    /// Constructor without text and default size
    /// </summary>
    /// <param name="filename">filename of the four image that make up the button</param>
    public StandardImageButtonPainter(string filename): base()
    {
      LoadIcons(filename);
    }

    /// <summary>
    /// Constructor with text and without default size
    /// </summary>
    /// <param name="filename">filename of the four image that make up the button</param>
    public StandardImageButtonPainter(string filename, string text): base(text)
    {
      LoadIcons(filename);
    }

    /// <summary>
    /// Constructor with text and default size
    /// </summary>
    /// <param name="filename">filename of the four image that make up the button</param>
    public StandardImageButtonPainter(string filename, string text, Size defaultSize): base(text, defaultSize)
    {
      LoadIcons(filename);
    }

    /* *******************
     * ImageButtonPainter overrides
     */

    /// <summary>
    /// The size of the icon that is shown on the button.
    ///
    /// Calculate maximum width and height from all four icons, then return
    /// x size, y size
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1065:DoNotRaiseExceptionsInUnexpectedLocations")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    public override Size IconSize
    {
      get
      {
        // Starting at 0 lets any loaded icon win the maximum; e.g. icons of 16x20 and 24x12 give a
        // size of 24x20.
        int xMax = 0;
        int yMax = 0;

        if (mEnabledUpIcon != null)
        {
          xMax = Math.Max(xMax, mEnabledUpIcon.Width);
          yMax = Math.Max(yMax, mEnabledUpIcon.Height);
        }
        if (mEnabledDownIcon != null)
        {
          xMax = Math.Max(xMax, mEnabledDownIcon.Width);
          yMax = Math.Max(yMax, mEnabledDownIcon.Height);
        }
        if (mDisabledUpIcon != null)
        {
          xMax = Math.Max(xMax, mDisabledUpIcon.Width);
          yMax = Math.Max(yMax, mDisabledUpIcon.Height);
        }
        if (mDisabledDownIcon != null)
        {
          xMax = Math.Max(xMax, mDisabledDownIcon.Width);
          yMax = Math.Max(yMax, mDisabledDownIcon.Height);
        }

        // Only xMax is tested, so when no icon loaded both maxima are 0 and the fallback size is
        // used; a zero yMax with a non-zero xMax is returned as it stands.
        if (xMax == 0 || xMax == 0)
        {
          xMax = mFallbackImageSize.Width;
          yMax = mFallbackImageSize.Height;
        }

        return new Size(xMax, yMax);
      }
    }

    /// <summary>
    /// The rectangle where the text will be rendered.
    ///
    /// The text rect starts right of the icon (icon width plus the distance between icon and text)
    /// and extends to the right edge of the button, using the full button height.
    /// </summary>
    public override Rectangle TextRect
    {
      get
      {
        Size iconSize = IconSize;

        Rectangle textRect = new Rectangle();

        // The text starts after the widest icon plus the gap, so with a 24 pixel icon and a gap of
        // 4 the text begins at x = 28, whichever state is drawn.
        textRect.X = iconSize.Width + mDistanceButtonToText;
        textRect.Y = 0;
        // Becomes negative when the icon and gap are wider than the button's client area.
        textRect.Width = mButton.ClientSize.Width - textRect.X;
        textRect.Height = mButton.ClientSize.Height;

        return textRect;
      }
    }

    /// <summary>
    /// Paint enabled up button. Might have to recreate the button images.
    /// </summary>
    /// <param name="grfx"></param>
    public override void PaintEnabledUpButton(Graphics grfx)
    {
      // The cached images are built lazily on the first paint after mRebuildImages is set, so the
      // client size is read when painting rather than at construction.
      RebuildButtonImages();
      base.PaintEnabledUpButton(grfx);
    }


    /// <summary>
    /// Paint enabled down button. Might have to recreate the button images.
    /// </summary>
    /// <param name="grfx"></param>
    public override void PaintEnabledDownButton(Graphics grfx)
    {
      RebuildButtonImages();
      base.PaintEnabledDownButton(grfx);
    }

    /// <summary>
    /// Paint disabled up button. Might have to recreate the button images.
    /// </summary>
    /// <param name="grfx"></param>
    public override void PaintDisabledUpButton(Graphics grfx)
    {
      RebuildButtonImages();
      base.PaintDisabledUpButton(grfx);
    }


    /// <summary>
    /// Paint disabled down button. Might have to recreate the button images.
    /// </summary>
    /// <param name="grfx"></param>
    public override void PaintDisabledDownButton(Graphics grfx)
    {
      RebuildButtonImages();
      base.PaintDisabledDownButton(grfx);
    }

    /// <summary>
    /// Rebuild images, if flag is set. Currently 4 images are created: one for each state.
    /// </summary>
    private void RebuildButtonImages()
    {
      // All four images are rebuilt together so that every state matches the same client size;
      // clearing the flag afterwards stops a rebuild on every paint.
      if (mRebuildImages == true)
      {
        CreateEnabledUpButtonImage();
        CreateEnabledDownButtonImage();
        CreateDisabledUpButtonImage();
        CreateDisabledDownButtonImage();

        mRebuildImages = false;
      }
    }

    /// <summary>
    /// Create the image for the button in enabled position (not pressed down).
    /// If the icon is missing, a replacement image
    /// is used instead. The icon is drawn vertically centered at the left
    /// of the button.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    private void CreateEnabledUpButtonImage()
    {
      // Dispose our image if it exists
      if (mEnabledUpImage != null)
      {
        // The old image is disposed before it is replaced, because each rebuild allocates a new
        // client-sized bitmap.
        mEnabledUpImage.Dispose();
        mEnabledUpImage = null;
      }

      // Create new
      Size iconSize = IconSize;
      // The image covers the whole client area and stays transparent outside the icon, since a new
      // 32bpp ARGB bitmap starts with all pixels at zero.
      mEnabledUpImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

      if (mEnabledUpIcon != null)
      {
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mEnabledUpImage))
        {
          DrawIcon(grfx, mEnabledUpIcon);
        }
      }
      else
      {
        // Create an image
        Bitmap iconReplacement = new Bitmap(iconSize.Width, iconSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        CreateImageMissingBitmap(iconReplacement, mImageMissingColorEnabledUp);
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mEnabledUpImage))
        {
          DrawIcon(grfx, iconReplacement);
        }
        // The placeholder is only needed while it is drawn into the cached image, so it is
        // released at once.
        iconReplacement.Dispose();
      }
    }

    /// <summary>
    /// Create the image for the button in enabled down position (pressed down).
    /// If the icon is missing, a replacement image
    /// is used instead. The icon is drawn vertically centered at the left
    /// of the button.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    private void CreateEnabledDownButtonImage()
    {
      // Dispose our image if it exists
      if (mEnabledDownImage != null)
      {
        mEnabledDownImage.Dispose();
        mEnabledDownImage = null;
      }

      // Create new
      Size iconSize = IconSize;
      mEnabledDownImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

      if (mEnabledDownIcon != null)
      {
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mEnabledDownImage))
        {
          DrawIcon(grfx, mEnabledDownIcon);
        }
      }
      else
      {
        // Create an image
        Bitmap iconReplacement = new Bitmap(iconSize.Width, iconSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        CreateImageMissingBitmap(iconReplacement, mImageMissingColorEnabledDown);
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mEnabledDownImage))
        {
          DrawIcon(grfx, iconReplacement);
        }
        iconReplacement.Dispose();
      }
    }

    /// <summary>
    /// Create the image for the disabled button in up position (not pressed down).
    /// If the icon is missing, a replacement image
    /// is used instead. The icon is drawn vertically centered at the left
    /// of the button.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    private void CreateDisabledUpButtonImage()
    {
      // Dispose our image if it exists
      if (mDisabledUpImage != null)
      {
        mDisabledUpImage.Dispose();
        mDisabledUpImage = null;
      }

      // Create new
      Size iconSize = IconSize;
      mDisabledUpImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

      if (mDisabledUpIcon != null)
      {
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mDisabledUpImage))
        {
          DrawIcon(grfx, mDisabledUpIcon);
        }
      }
      else
      {
        // Create an image
        Bitmap iconReplacement = new Bitmap(iconSize.Width, iconSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        CreateImageMissingBitmap(iconReplacement, mImageMissingColorDisabledUp);
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mDisabledUpImage))
        {
          DrawIcon(grfx, iconReplacement);
        }
        iconReplacement.Dispose();
      }
    }

    /// <summary>
    /// Create the image for the disabled button in down position (pressed down).
    /// If the icon is missing, a replacement image
    /// is used instead. The icon is drawn vertically centered at the left
    /// of the button.
    /// </summary>
    [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
    private void CreateDisabledDownButtonImage()
    {
      // Dispose our image if it exists
      if (mDisabledDownImage != null)
      {
        mDisabledDownImage.Dispose();
        mDisabledDownImage = null;
      }

      // Create new
      Size iconSize = IconSize;
      mDisabledDownImage = new Bitmap(mButton.ClientSize.Width, mButton.ClientSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

      if (mDisabledDownIcon != null)
      {
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mDisabledDownImage))
        {
          DrawIcon(grfx, mDisabledDownIcon);
        }
      }
      else
      {
        // Create an image
        Bitmap iconReplacement = new Bitmap(iconSize.Width, iconSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
        CreateImageMissingBitmap(iconReplacement, mImageMissingColorDisabledDown);
        // Draw bitmap into our image
        using (Graphics grfx = Graphics.FromImage(mDisabledDownImage))
        {
          DrawIcon(grfx, iconReplacement);
        }
        iconReplacement.Dispose();
      }
    }

    /// <summary>
    /// Draw the icon at the standard position = left, middle
    /// </summary>
    /// <param name="grfx"></param>
    /// <param name="icon"></param>
    private void DrawIcon(Graphics grfx, Bitmap icon)
    {
      // Source Rectangle
      Rectangle src = new Rectangle();
      src.X = 0;
      src.Y = 0;
      src.Width = icon.Width;
      src.Height = icon.Height;

      // Target rectangle
      Rectangle trg = new Rectangle();
      // The icon always starts at the left edge, and TextRect relies on this.
      trg.X = 0;
      // The icon is centred vertically; e.g. a 40 pixel high client area with a 16 pixel icon
      // gives Y = 12. An icon taller than the client area gets a negative Y and is clipped at top
      // and bottom.
      trg.Y = (mButton.ClientSize.Height - icon.Height) / 2;
      trg.Width = icon.Width;
      trg.Height = icon.Height;

      // Drawing with explicit source and target rectangles in pixels keeps the icon at its pixel
      // size, whatever resolution is stored in the file.
      grfx.DrawImage(icon, trg, src, GraphicsUnit.Pixel);
    }

    /// <summary>
    /// Load the icons from the disk. There are four icons loaded: Icons that represent
    /// the enabled up-state, the enabled down-state, the disabled up-state and
    /// the disabled down state.
    /// 
    /// The filenames are expected to match the given filename but instead of
    /// the filename extension ("*.whatever") the correct filenames end
    /// in ".en.up.whatever" and so on.
    /// </summary>
    /// <param name="filename"></param>
    private void LoadIcons(string filename)
    {
      // Clearing the fields first means any file that fails to load stays null and gets the
      // placeholder.
      mEnabledUpIcon = null;
      mEnabledDownIcon = null;
      mDisabledUpIcon = null;
      mDisabledDownIcon = null;

      // Find the "extension" of the filename. This is the last characters after the last point (which are ".",1,2,3,whatever).
      // So the prefix must consist of all the characters from the beginning of the filename to the last point (excluding the point)

      // Prefix
      string prefix = filename.Substring(0, filename.LastIndexOf('.'));
      // Suffix
      string suffix = filename.Substring(filename.LastIndexOf('.') + 1);

      // There are always four images:
      // - "en" means enabled, "dis" means disabled
      // - "up" means button not pressed, "down" means button is pressed
      string enabledUpImageFilename = prefix + ".en.up." + suffix;
      // For "ok.png" the four names are "ok.en.up.png", "ok.en.down.png", "ok.dis.up.png" and
      // "ok.dis.down.png".
      string enabledDownImageFilename = prefix + ".en.down." + suffix;
      string disabledUpImageFilename = prefix + ".dis.up." + suffix;
      string disabledDownImageFilename = prefix + ".dis.down." + suffix;

      // It is not an error if the images don't exist - a replacement image is provided in this case.
      try
      {
        // Each load has its own try block, so one missing or unreadable file does not stop the
        // other three from loading.
        mEnabledUpIcon = new Bitmap(enabledUpImageFilename);
      }
      catch (Exception)
      {
      }

      try
      {
        mEnabledDownIcon = new Bitmap(enabledDownImageFilename);
      }
      catch (Exception)
      {
      }

      try
      {
        mDisabledUpIcon = new Bitmap(disabledUpImageFilename);
      }
      catch (Exception)
      {
      }

      try
      {
        mDisabledDownIcon = new Bitmap(disabledDownImageFilename);
      }
      catch (Exception)
      {
      }
    }
  }
}
