/*
 * Holds a base Font and returns a copy resized by a scale factor. The last scaled copy is kept, so
 * repeated requests at the same factor reuse it. Replacing the base font with a different instance
 * drops that copy.
 */
using System;
using System.Drawing;

namespace BRIVONOR.Lib.Gui
{
    public class ScalableFont
    {
        private Font mFont;
        private Font mScaledFont;

        public ScalableFont(Font font)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            mFont = font;
        }

        public Font Font
        {
            get
            {
                return mFont;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                if (mFont != value)
                {
                    mFont = value;
                    mScaledFont = null;
                }
            }
        }

        public Font GetScaledFont(float factor)
        {
            // A factor of exactly 1 returns the base font itself. Otherwise, for example, a
            // 10-point font at factor 1.5 needs size 15. The copy is rebuilt only when the cached
            // size differs, and family, style, unit and GDI settings are carried over.
            if (factor == 1.0f)
                return mFont;
            else
            {
                float size = factor * mFont.Size;
                if (mScaledFont == null || mScaledFont.Size != size)
                {
                    Font font = mFont;
                    mScaledFont = new Font(font.FontFamily, size, font.Style,
                                           font.Unit, font.GdiCharSet,
                                           font.GdiVerticalFont);
                }
                return mScaledFont;
            }
        }
    }
}
