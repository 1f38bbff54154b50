/*
 * Keeps the addresses available for handing out as an ordered list with no duplicates. Add takes a
 * single address or an inclusive range and skips any address already present. Retrieve removes and
 * returns either the requested address or the oldest entry, and throws
 * InsufficientResourcesException when it cannot. The order of insertion therefore decides which
 * address a client without a request receives next.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Collections.Generic;

using BRIVONOR.DHCPServer;

namespace BRIVONOR.DHCPServer
{
    public class IPAddressPool
    {
        private List<IPAddress> m_Addresses;

        public IPAddressPool()
        {
            m_Addresses = new List<IPAddress>();
        }

        public int Count
        {
            get { return m_Addresses.Count; }
        }

        /// <summary>
        /// Duplicates are ignored, so each address appears in the list at most once.
        /// </summary>
        public void Add(IPAddress ip)
        {
            if (!m_Addresses.Contains(ip))
            {
                m_Addresses.Add(ip);
            }
        }

        public void Add(IPAddressRange range)
        {
            if (range == null)
            {
                return;
            }

            uint start = IPHelper.GetIPAddressNumber(range.Beginning);
            uint end = IPHelper.GetIPAddressNumber(range.End);

            for (uint i = start; i <= end; i++)
            {
                uint specificEndianNumber = (uint)IPAddress.HostToNetworkOrder((int)i);

                IPAddress newIp = new IPAddress(specificEndianNumber);

                if (!m_Addresses.Contains(newIp))
                {
                    m_Addresses.Add(newIp);
                }
            }
        }


        /// <summary>
        /// A null address is never reported as contained.
        /// </summary>
        public bool Contains(IPAddress ip)
        {
            if (ip == null)
            {
                return false;
            }

            foreach (IPAddress addr in m_Addresses)
            {
                if (addr.Equals(ip))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// With a requested address, removes and returns that entry or throws if it is absent;
        /// without one, takes the first entry. Returning right after Remove keeps the foreach from
        /// advancing over the changed list.
        /// </summary>
        public IPAddress Retrieve(IPAddress reqIPAddr)
        {
            if (reqIPAddr != null)
            {
                // specific IP-Address should be retrieved

                foreach (IPAddress addr in m_Addresses)
                {
                    if (addr.Equals(reqIPAddr))
                    {
                        m_Addresses.Remove(addr);
                        return addr;
                    }
                }

                throw new InsufficientResourcesException("IP address retrieval failed, requested address isn't in the pool");
            }

            if (m_Addresses.Count == 0)
            {
                throw new InsufficientResourcesException("IP address retrieval failed, there are no addresses left in the pool");
            }

            IPAddress ipAddr = m_Addresses[0];
            m_Addresses.RemoveAt(0);
            return ipAddr;
        }

        public override string ToString()
        {
            string str = "Address Pool:" + Environment.NewLine;

            foreach (IPAddress addr in m_Addresses)
            {
                str += "  " + addr.ToString() + Environment.NewLine;
            }

            // Cuts off the final newline; an empty pool yields just "Address Pool:".
            return str.Substring(0, str.LastIndexOf(Environment.NewLine));
        }

        /// <summary>
        /// XOR ignores order, so pools that Equals accepts (same addresses in the same order)
        /// always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int dwHash = 0;

            foreach (IPAddress addr in m_Addresses)
            {
                dwHash = dwHash ^ addr.GetHashCode();
            }

            return dwHash;
        }

        /// <summary>
        /// Pools are equal only with the same count and the same addresses in the same order.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            IPAddressPool rhs = (IPAddressPool)obj;

            if (this.m_Addresses.Count != rhs.m_Addresses.Count)
            {
                return false;
            }

            {
                System.Collections.Generic.IEnumerator<IPAddress> lhsEnum = this.m_Addresses.GetEnumerator() as System.Collections.Generic.IEnumerator<IPAddress>;
                System.Collections.Generic.IEnumerator<IPAddress> rhsEnum = rhs.m_Addresses.GetEnumerator() as System.Collections.Generic.IEnumerator<IPAddress>;
                while (lhsEnum.MoveNext())
                {
                    rhsEnum.MoveNext();
                    if (!lhsEnum.Current.Equals(rhsEnum.Current))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
