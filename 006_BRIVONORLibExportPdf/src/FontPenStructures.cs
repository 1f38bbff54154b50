#region Imports

using System.Drawing;

#endregion


namespace BRIVONOR.Lib.Export.Pdf
{
    /// <summary>
    /// This struct stores font settings.
    /// </summary>
    public struct FontDescription
    {
        #region Attributes

        private string mName;
        /// <summary>
        /// Height holds the size in whatever unit the caller uses; the struct does not convert it.
        /// </summary>
        private float mHeight;
        private FontStyle mStyle;

        #endregion

        /// <summary>
        /// Initialize a new instance of the FontDescription.
        /// </summary>
        /// <param name="name">Name of font.</param>
        /// <param name="height">Size of font.</param>
        /// <param name="style">Fonts style(bold, italic, etc..)</param>
        public FontDescription(string name, float height, FontStyle style)
        {
            this.mName = name;
            this.mHeight = height;
            this.mStyle = style;
        }

        #region Properties

        /// <summary>
        /// Name of font.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }

        /// <summary>
        /// Height of font.
        /// </summary>
        public float Height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        /// <summary>
        /// Styles of font; bold, italic, etc..
        /// </summary>
        public FontStyle Style
        {
            get { return mStyle; }
            set { mStyle = value; }
        }

        #endregion
    }
    /// <summary>
    /// This sttuct stores pen settings.
    /// </summary>
    public struct PenDescription
    {
        #region Attributes

        private Color mColor;
        private float mWidth;

        #endregion

        /// <summary>
        /// Initialize new instance of PenDescriptio.
        /// </summary>
        /// <param name="color">Color of the brush.</param>
        /// <param name="width">Width of the brush.</param>
        public PenDescription(Color color, float width)
        {
            this.mColor = color;
            this.mWidth = width;
        }

        #region Properties

        /// <summary>
        /// Color of the brush.
        /// </summary>
        public Color Color
        {
            get { return mColor; }
            set { mColor = value; }
        }

        /// <summary>
        /// Width of the brush.
        /// </summary>
        public float Width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        #endregion
    }
}
