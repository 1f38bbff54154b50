using System;

namespace BRIVONOR.BootP
{
    /// <summary>
    /// The option codes 128 to 254 that RFC 2132 leaves to each site.
    /// </summary>
    public enum SiteSpecificOptionCode : byte
    {
    }

    public static class ReflectionHelper
    {
        /// <summary>
        /// The value of an enum given by the name of a member, or for a flags enum by names joined
        /// with commas; an unknown name throws FormatException.
        /// </summary>
        public static object GetEnumValue(Type enumType, string names)
        {
            ulong value = 0;
            foreach (string name in names.Split(','))
            {
                string member = name.Trim();
                if (!Enum.IsDefined(enumType, member))
                    throw new FormatException(string.Format("'{0}' is no member of {1}", member, enumType.Name));
                value |= Convert.ToUInt64(Enum.Parse(enumType, member));
            }
            return Enum.ToObject(enumType, value);
        }
    }
}
