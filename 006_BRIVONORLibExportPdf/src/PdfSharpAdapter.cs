using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Fonts;

namespace BRIVONOR.Lib.Export.Pdf {
    /// <summary>
    /// What the generator needs from PDFsharp and the PDFsharp version served here lacks: images
    /// from System.Drawing bitmaps, the size of word-wrapped text, and fonts on a system without the
    /// Windows fonts.
    /// </summary>
    internal static class PdfSharpAdapter {
        /// <summary>
        /// Hands a bitmap to PDFsharp as a PNG stream.
        /// </summary>
        public static XImage ToXImage(Image image) {
            MemoryStream stream = new MemoryStream();
            image.Save(stream, ImageFormat.Png);
            stream.Position = 0;
            return XImage.FromStream(stream);
        }

        public static XSize MeasureString(this XGraphics grfx, string text, XFont font, double maxWidth) {
            return MeasureString(grfx, text, font, maxWidth, XStringFormats.Default);
        }

        /// <summary>
        /// The size of text wrapped as PdfGenerator's own DrawString wraps it into a rect of
        /// maxWidth: lines split on Environment.NewLine, then words on single spaces; a word joins
        /// the line while the running width plus the bare word still fits, else the line is
        /// flushed and the word starts the next one, never broken itself.
        /// </summary>
        public static XSize MeasureString(this XGraphics grfx, string text, XFont font, double maxWidth, XStringFormat format) {
            double width = 0.0;
            double height = 0.0;
            foreach( string row in text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None) ) {
                string line = "";
                double lineWidth = 0.0;
                double lineHeight = 0.0;
                foreach( string item in row.Split(' ') ) {
                    XSize wordSize = grfx.MeasureString(item == "" ? " " : item, font, format);
                    XSize wordSpaceSize = grfx.MeasureString(item + " ", font, format);
                    if( lineWidth + wordSize.Width <= maxWidth ) {
                        line = line + item + " ";
                        lineWidth += wordSpaceSize.Width;
                        lineHeight = Math.Max(lineHeight, wordSpaceSize.Height);
                    } else {
                        width = Math.Max(width, grfx.MeasureString(line.Trim(), font, format).Width);
                        height += Math.Max(lineHeight, wordSize.Height);
                        line = item + " ";
                        lineWidth = wordSpaceSize.Width;
                        lineHeight = wordSpaceSize.Height;
                    }
                }
                width = Math.Max(width, grfx.MeasureString(line.Trim(), font, format).Width);
                height += lineHeight;
            }
            return new XSize(width, height);
        }

        /// <summary>
        /// Serves every font family the generator asks for (Arial Unicode MS and the families of
        /// the settings) from the Liberation Sans files of Debian's fonts-liberation package, which
        /// has Arial's metrics.
        /// </summary>
        private class LiberationFontResolver : IFontResolver {
            private const string FontFolder = "/usr/share/fonts/truetype/liberation/";

            public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic) {
                string face = isBold ? (isItalic ? "BoldItalic" : "Bold") : (isItalic ? "Italic" : "Regular");
                return new FontResolverInfo("LiberationSans-" + face);
            }

            public byte[] GetFont(string faceName) {
                return File.ReadAllBytes(FontFolder + faceName + ".ttf");
            }
        }

        /// <summary>
        /// Sets the font resolver once, before the first font is made, where no other is set.
        /// </summary>
        public static void UseLiberationFonts() {
            if (GlobalFontSettings.FontResolver == null)
                GlobalFontSettings.FontResolver = new LiberationFontResolver();
        }
    }
}
