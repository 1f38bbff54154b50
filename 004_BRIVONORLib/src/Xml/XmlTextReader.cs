/*
 * Extends System.Xml.XmlTextReader, passing each constructor straight to the base, and adds two
 * cursor moves built only on Read, Depth and NodeType. Both read forward and leave the reader
 * wherever the scan stopped, even when they return false.
 */
using System.IO;
using System.Xml;

namespace BRIVONOR.Lib.Xml
{
    public class XmlTextReader : System.Xml.XmlTextReader
    {
        protected XmlTextReader()
        {
        }

        public XmlTextReader(Stream input)
            : base(input)
        {
        }

        public XmlTextReader(string url)
            : base(url)
        {
        }

        public XmlTextReader(TextReader input)
            : base(input)
        {
        }

        protected XmlTextReader(XmlNameTable nt)
            : base(nt)
        {
        }

        public XmlTextReader(Stream input, XmlNameTable nt)
            : base(input, nt)
        {
        }

        public XmlTextReader(string url, Stream input)
            : base(url, input)
        {
        }

        public XmlTextReader(string url, TextReader input)
            : base(url, input)
        {
        }

        public XmlTextReader(string url, XmlNameTable nt)
            : base(url, nt)
        {
        }

        public XmlTextReader(TextReader input, XmlNameTable nt)
            : base(input, nt)
        {
        }

        public XmlTextReader(Stream xmlFragment, XmlNodeType fragType, XmlParserContext context)
            : base(xmlFragment, fragType, context)
        {
        }

        public XmlTextReader(string url, Stream input, XmlNameTable nt)
            : base(url, input, nt)
        {
        }

        public XmlTextReader(string url, TextReader input, XmlNameTable nt)
            : base(url, input, nt)
        {
        }

        public XmlTextReader(string xmlFragment, XmlNodeType fragType, XmlParserContext context)
            : base(xmlFragment, fragType, context)
        {
        }

        /// <summary>
        /// From an element, text and other non-element children are read past until a child element
        /// is found; for an empty element such as &lt;a/&gt;, the very next node is at the same
        /// depth, so false is returned with the reader already past it.
        /// </summary>
        public virtual bool ReadToDescendant()
        {
            if (NodeType != XmlNodeType.Element)
                return false;
            // Reaching the start depth again (or a shallower one) means the element's end was hit
            // without finding a child element.
            int level = Depth;
            while (Read())
            {
                if (Depth > level && NodeType == XmlNodeType.Element)
                    return true;
                else if (Depth <= level)
                    break;
            }
            return false;
        }

        /// <summary>
        /// level is the depth a sibling must have: the current depth on an element or end tag, and
        /// one less on a text or attribute node, whose Depth is one more than its element's, so
        /// there the search targets that element's next sibling. Descendants are read past, and the
        /// enclosing end tag at level - 1 ends the search with false.
        /// </summary>
        public virtual bool ReadToNextSibling()
        {
            int level = NodeType == XmlNodeType.Element || NodeType == XmlNodeType.EndElement
                ? Depth
                : Depth - 1;
            while (Read())
            {
                if (NodeType == XmlNodeType.Element)
                {
                    if (Depth == level)
                        return true;
                }
                else if (NodeType == XmlNodeType.EndElement && Depth == level - 1)
                    return false;
            }
            return false;
        }
    }
}
