/*
 * Represents a closed range of addresses and answers containment and overlap by comparing the
 * 32-bit numbers produced by IPHelper.GetIPAddressNumber.
 */
using System;
using System.Net;

namespace BRIVONOR.DHCPServer
{
    public class IPAddressRange
    {
        private IPAddress m_Beginning;
        private IPAddress m_End;

        public IPAddressRange(IPAddress beginning, IPAddress end)
        {
            if (beginning == null)
            {
                throw new ArgumentNullException("Beginning mustn't be null");
            }

            if (end == null)
            {
                throw new ArgumentNullException("End mustn't be null");
            }

            // Endpoints are stored in ascending numeric order whichever way they are passed, so
            // swapped arguments give the same range. Equal endpoints give a one-address range.
            if (IPHelper.GetIPAddressNumber(beginning)
                <= IPHelper.GetIPAddressNumber(end))
            {
                m_Beginning = beginning;
                m_End = end;
            }
            else
            {
                m_Beginning = end;
                m_End = beginning;
            }
        }

        public IPAddress Beginning
        {
            get
            {
                return m_Beginning;
            }
        }

        public IPAddress End
        {
            get
            {
                return m_End;
            }
        }

        public Boolean Contains(IPAddress ip)
        {
            UInt32 bIP = IPHelper.GetIPAddressNumber(m_Beginning);
            UInt32 eIP = IPHelper.GetIPAddressNumber(m_End);
            UInt32 ipToCheck = IPHelper.GetIPAddressNumber(ip);

            // Both ends are inclusive: an address whose number equals either endpoint's number
            // counts as inside.
            if (ipToCheck >= bIP && ipToCheck <= eIP)
            {
                return true;
            }

            return false;
        }

        public Boolean Overlaps(IPAddressRange other)
        {
            if (other == null)
            {
                return false;
            }

            UInt32 bIP = IPHelper.GetIPAddressNumber(m_Beginning);
            UInt32 eIP = IPHelper.GetIPAddressNumber(m_End);
            UInt32 bIPOther = IPHelper.GetIPAddressNumber(other.m_Beginning);
            UInt32 eIPOther = IPHelper.GetIPAddressNumber(other.m_End);

            // Two closed ranges meet when each starts no later than the other ends. Ranges sharing
            // only one endpoint, such as .1–.5 and .5–.9, count as overlapping, while .1–.5 and
            // .6–.9 do not.
            if (eIPOther >= bIP && bIPOther <= eIP)
            {
                return true;
            }
            
            return false;
        }

        /// <summary>
        /// XOR of the endpoint hashes. Because the constructor orders the endpoints, ranges built
        /// with swapped arguments are Equal and hash the same.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return m_Beginning.GetHashCode() ^ m_End.GetHashCode();
        }

        public override Boolean Equals(Object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            IPAddressRange r = (IPAddressRange)obj;

            return m_Beginning.Equals(r.m_Beginning)
                && m_End.Equals(r.m_End);
        }
    }
}
