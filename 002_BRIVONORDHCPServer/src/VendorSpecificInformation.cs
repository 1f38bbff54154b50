/*
 * Parses and builds a vendor-specific option payload as a run of tag, length, data records, with
 * tag and length one byte each. FromByteArray fills the option list from bytes, the indexer finds
 * an option by tag, and ToArray writes the list back in the same layout and order.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BRIVONOR.DHCPServer
{
    public class VendorSpecificInformation
    {
        public enum Tag
        {
            ControllerIpAddress = 1,
            ActivationCode = 2,
            CameraNumber = 3,
        }

        private List<Option> m_Options;

        public VendorSpecificInformation()
        {
            m_Options = new List<Option>();
        }

        public class Option
        {
            private Tag m_Tag;
            private Byte[] m_Data;

            public Tag Tag
            {
                get
                {
                    return m_Tag;
                }
                set
                {
                    m_Tag = value;
                }
            }

            /// <summary>
            /// Zero when Data is null, so ToArray writes a zero length byte and no data for such an
            /// option.
            /// </summary>
            public int Length
            {
                get
                {
                    if (m_Data == null)
                    {
                        return 0;
                    }

                    return m_Data.Length;
                }
            }

            public Byte[] Data
            {
                get
                {
                    return m_Data;
                }
                set
                {
                    m_Data = value;
                }
            }
        }

        /// <summary>
        /// Example: bytes 03 01 05 give one option with Tag CameraNumber and Data {05}, while bytes
        /// 03 02 05 throw because only one of two data bytes follows. Any tag byte is accepted, so
        /// values outside the enum stay as unnamed Tag values. An empty array yields no options.
        /// </summary>
        public static VendorSpecificInformation FromByteArray(Byte[] array)
        {
            VendorSpecificInformation information = new VendorSpecificInformation();

            MemoryStream stream = new MemoryStream(array);

            while (stream.Position < stream.Length)
            {
                Option newOption = new Option();

                int tag = stream.ReadByte();

                if (tag < 0)
                {
                    throw new FormatException("Unexpected end of vendor specific option");
                }

                newOption.Tag = (Tag)tag;

                int length = stream.ReadByte();

                if (length < 0)
                {
                    throw new FormatException("Unexpected end of vendor specific option");
                }

                newOption.Data = new Byte[length];

                int bytesRead = stream.Read(newOption.Data, 0, length);

                if (bytesRead < length)
                {
                    throw new FormatException("Unexpected end of vendor specific option");
                }

                information.m_Options.Add(newOption);
            }

            stream.Close();

            return information;
        }

        public List<Option> Options
        {
            get
            {
                return m_Options;
            }
        }

        /// <summary>
        /// Returns the first option with that tag in list order, or null if there is none. Later
        /// options with the same tag are reachable only through Options.
        /// </summary>
        public Option this[Tag type]
        {
            get
            {
                foreach (Option o in m_Options)
                {
                    if (o.Tag == type)
                    {
                        return o;
                    }
                }

                return null;
            }
        }

        public Byte[] ToArray()
        {
            MemoryStream stream = new MemoryStream();

            foreach (Option o in m_Options)
            {
                stream.WriteByte((Byte)o.Tag);

                stream.WriteByte((Byte)o.Length);

                if (o.Data != null)
                {
                    stream.Write(o.Data, 0, o.Data.Length);
                }
            }

            // GetBuffer exposes the stream's whole internal buffer, which can be longer than the
            // written data, so only stream.Length bytes are copied out.
            Byte[] buffer = new Byte[stream.Length];

            Array.Copy(stream.GetBuffer(), buffer, stream.Length);

            return buffer;
        }
    }
}
