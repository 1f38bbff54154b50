/*
 * Holds the comment lines that XmlObjectStorage writes as XML comments for a type or a property
 * when saving; loading reads only elements.
 */
using System;

namespace BRIVONOR.Lib.Configuration
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Property)]
    public class StorageCommentAttribute : System.Attribute
    {
        private string[] mText;

        public StorageCommentAttribute(params string[] text)
        {
            mText = text;
        }

        public string[] Text
        {
            get { return mText; }
            set { mText = value; }
        }
    }
}
