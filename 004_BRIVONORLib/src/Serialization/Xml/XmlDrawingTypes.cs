using System;
using System.Drawing;
using System.Globalization;
using System.Xml.Serialization;

namespace BRIVONOR.Lib.Serialization.Xml
{
    /// <summary>
    /// A color for XmlSerializer: a known color by its name, any other as #AARRGGBB.
    /// </summary>
    public class XmlColor
    {
        private Color mColor;

        public XmlColor()
        {
        }

        public XmlColor(Color color)
        {
            mColor = color;
        }

        [XmlText]
        public string Value
        {
            get { return mColor.IsNamedColor ? mColor.Name : "#" + mColor.ToArgb().ToString("X8"); }
            set
            {
                mColor = value.StartsWith("#")
                    ? Color.FromArgb(int.Parse(value.Substring(1), NumberStyles.HexNumber))
                    : Color.FromName(value);
            }
        }

        public Color ToColor()
        {
            return mColor;
        }
    }

    /// <summary>
    /// A font for XmlSerializer: family name, size, style and unit.
    /// </summary>
    public class XmlFont
    {
        public XmlFont()
        {
            Unit = GraphicsUnit.Point;
        }

        public XmlFont(Font font)
        {
            Name = font.Name;
            Size = font.Size;
            Style = font.Style;
            Unit = font.Unit;
        }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("size")]
        public float Size { get; set; }

        [XmlAttribute("style")]
        public FontStyle Style { get; set; }

        [XmlAttribute("unit")]
        public GraphicsUnit Unit { get; set; }

        public Font ToFont()
        {
            return new Font(Name, Size, Style, Unit);
        }
    }

    /// <summary>
    /// A rectangle for XmlSerializer.
    /// </summary>
    public class XmlRectangle
    {
        public XmlRectangle()
        {
        }

        public XmlRectangle(Rectangle rect)
        {
            X = rect.X;
            Y = rect.Y;
            Width = rect.Width;
            Height = rect.Height;
        }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        [XmlAttribute("width")]
        public int Width { get; set; }

        [XmlAttribute("height")]
        public int Height { get; set; }

        public Rectangle ToRectangle()
        {
            return new Rectangle(X, Y, Width, Height);
        }
    }

    /// <summary>
    /// A point for XmlSerializer.
    /// </summary>
    public class XmlPoint
    {
        public XmlPoint()
        {
        }

        public XmlPoint(Point point)
        {
            X = point.X;
            Y = point.Y;
        }

        [XmlAttribute("x")]
        public int X { get; set; }

        [XmlAttribute("y")]
        public int Y { get; set; }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }
    }
}
