/*
 * Marks a property that XmlObjectStorage stores as its owner element's own text.
 */
using System;

namespace BRIVONOR.Lib.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ShortStorageTargetAttribute : System.Attribute
    {
        public ShortStorageTargetAttribute()
        {
        }
    }
}
