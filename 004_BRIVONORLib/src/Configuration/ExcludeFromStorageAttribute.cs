/*
 * Marks a property that XmlObjectStorage skips on both save and load.
 */
using System;

namespace BRIVONOR.Lib.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcludeFromStorageAttribute : System.Attribute
    {
        public ExcludeFromStorageAttribute()
        {
        }
    }
}
