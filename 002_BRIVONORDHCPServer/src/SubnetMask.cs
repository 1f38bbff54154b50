/*
 * Represents an IPv4 subnet mask with contiguous leading one bits, built from a prefix length, a
 * dotted string or four raw bytes. Parse and FromByteArray both turn their input into a host-order
 * number, match it against the 33 possible contiguous masks and pass the result to the
 * prefix-length constructor, so every instance goes through the same validation.
 */
using System;
using System.Net;

using BRIVONOR.DHCPServer;

namespace BRIVONOR.DHCPServer
{
    public class SubnetMask
    {
        // Stellt die Subnetmaske im Networkbyteformat dar...
        private IPAddress m_Mask;

        /// <summary>
        /// Accepts 0 to 32 bits. Zero is handled separately because a shift by 32 on a 32-bit value
        /// uses the count modulo 32 and would leave all bits set. Example: 24 gives 0xFFFFFF00,
        /// stored so that its bytes read 255.255.255.0.
        /// </summary>
        public SubnetMask(int nMaskBits)
        {
            if (nMaskBits < 0 || nMaskBits > 32)
            {
                throw new ArgumentException("Invalid subnet mask!");
            }

            uint hostMask;

            if (nMaskBits == 0)
            {
                hostMask = 0x00000000;
            }
            else if (nMaskBits == 32)
            {
                hostMask = 0xFFFFFFFF;
            }
            else
            {
                hostMask = (uint)(0xFFFFFFFF << (32 - nMaskBits));
            }

            // hostMask is in host byte order
            this.m_Mask = new IPAddress((uint)IPAddress.HostToNetworkOrder((int)hostMask));
        }

        /// <summary>
        /// Accepts dotted IPv4 text; IPAddress.Parse refuses malformed text, and IPHelper refuses
        /// an IPv6 string with ArgumentException.
        /// </summary>
        public static SubnetMask Parse(string s)
        {
            if (s == null)
            {
                throw new ArgumentNullException("Argument 's' mustn't be null");
            }

            // Input endianness is unspecified, as it is just a different ToText() representation

            IPAddress addr = IPAddress.Parse(s);
            // get mask in network order
            uint ipNum = IPHelper.GetIPAddressNumber(addr);

            // check for maskbit combinations
            uint curMask = 0xFFFFFFFF;
            if (ipNum == curMask)
            {
                return new SubnetMask(32);
            }

            for (int b = 31; b >= 0; b--)
            {
                curMask <<= 1;
                if (ipNum == curMask)
                {
                    return new SubnetMask(b);
                }
            }

            throw new FormatException("Invalid format for an IPv4 subnet mask");
        }

        /// <summary>
        /// Same matching as Parse, applied to four bytes in network order with the most significant
        /// byte first; any other length gives a FormatException.
        /// </summary>
        public static SubnetMask FromByteArray(byte[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("Argument 'array' mustn't be null");
            }
            if (array.Length != 4)
            {
                throw new FormatException("Invalid subnet mask format");
            }

            // get mask in network order
            uint ipNum = ((uint)array[0] << 24) | ((uint)array[1] << 16) | ((uint)array[2] << 8) | (uint)array[3];

            uint curMask = 0xFFFFFFFF;
            if (ipNum == curMask)
            {
                return new SubnetMask(32);
            }

            for (int b = 31; b >= 0; b--)
            {
                curMask <<= 1;
                if (ipNum == curMask)
                {
                    return new SubnetMask(b);
                }
            }

            throw new FormatException("Invalid format for an IPv4 subnet mask");
        }

        public byte[] GetMaskBytes()
        {
            return this.m_Mask.GetAddressBytes();  // GetAddressBytes returns bytes in network endianness order (i.e. big endiannes)
        }

        public override string ToString()
        {
            return m_Mask.ToString();
        }

        public override int GetHashCode()
        {
            return m_Mask.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            SubnetMask rhs = (SubnetMask)obj;
            return this.m_Mask.Equals(rhs.m_Mask);
        }
    }
}
