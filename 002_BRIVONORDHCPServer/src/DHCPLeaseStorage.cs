/*
 * Keeps DHCP leases in memory under two indexes: one by client hardware address, and one by the
 * subnet address taken from each lease's ServerData. AddLease and RemoveLease update both
 * dictionaries together, so a stored lease sits in one list of each. Lookups read one index and
 * scan its list in insertion order. A client can hold several leases, told apart by subnet. The
 * class takes no locks of its own.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace BRIVONOR.DHCPServer
{
    internal class DHCPLeaseStorage
    {
        /// <summary>
        /// Lists are created on the first add for a key and dropped by RemoveLease once they empty.
        /// </summary>
        private Dictionary<PhysicalAddress, List<DHCPLease>> m_LeasesByPhy;
        /// <summary>
        /// Keyed by ServerData.SubnetIPAddress, not by the network address of the lease's own IP;
        /// list order is the order in which leases were added.
        /// </summary>
        private Dictionary<IPAddress, List<DHCPLease>> m_LeasesBySubnet;

        public DHCPLeaseStorage()
        {
            m_LeasesByPhy = new Dictionary<PhysicalAddress, List<DHCPLease>>();
            m_LeasesBySubnet = new Dictionary<IPAddress, List<DHCPLease>>();
        }

        /// <summary>
        /// Runs lazily as an iterator, so the lookup happens only when the caller enumerates. An
        /// unknown address yields an empty sequence rather than null.
        /// </summary>
        public IEnumerable<DHCPLease> GetLeasesByPhysicalAddress(PhysicalAddress phyAddr)
        {
            List<DHCPLease> leases;

            if (m_LeasesByPhy.TryGetValue(phyAddr, out leases))
            {
                foreach (DHCPLease lease in leases)
                {
                    yield return lease;
                }
            }
        }

        public IEnumerable<DHCPLease> GetLeasesBySubnetIPAddress(IPAddress subnetIPAddress)
        {
            List<DHCPLease> leases;

            if (m_LeasesBySubnet.TryGetValue(subnetIPAddress, out leases))
            {
                foreach (DHCPLease lease in leases)
                {
                    yield return lease;
                }
            }
        }

        /// <summary>
        /// A null for either argument answers false before reaching the dictionary, which would
        /// throw on a null key.
        /// </summary>
        public Boolean HasLease(PhysicalAddress phyAddr,
            IPAddress subnetIPAddress)
        {
            if (phyAddr == null || subnetIPAddress == null)
                return false;

            List<DHCPLease> leases;

            if (m_LeasesByPhy.TryGetValue(phyAddr, out leases))
            {
                foreach (DHCPLease lease in leases)
                {
                    if (subnetIPAddress.Equals(
                        lease.ServerData.SubnetIPAddress))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the earliest-added lease still stored for the subnet, or null when the subnet
        /// has none.
        /// </summary>
        public DHCPLease GetFirstLease(IPAddress subnetIPAddress)
        {
            if (subnetIPAddress == null)
                return null;

            List<DHCPLease> leases;

            if ((m_LeasesBySubnet.TryGetValue(subnetIPAddress, out leases))
                && (leases.Count > 0))
            {
                    return leases[0];
            }

            return null;
        }

        /// <summary>
        /// Same scan as HasLease, but returns the matching lease; if a client holds more than one
        /// lease for the subnet, the earliest added wins.
        /// </summary>
        public DHCPLease GetLease(PhysicalAddress phyAddr,
            IPAddress subnetIPAddress)
        {
            if (phyAddr == null || subnetIPAddress == null)
                return null;

            List<DHCPLease> leases;

            if (m_LeasesByPhy.TryGetValue(phyAddr, out leases))
            {
                foreach (DHCPLease lease in leases)
                {
                    if (subnetIPAddress.Equals(
                        lease.ServerData.SubnetIPAddress))
                    {
                        return lease;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// No duplicate check: adding the same lease twice stores it twice in both lists, and one
        /// RemoveLease call then takes out only one copy.
        /// </summary>
        public void AddLease(DHCPLease lease)
        {
            IPAddress networkAddress = IPHelper.GetNetworkAddress(lease.IPAddress, lease.ServerData.SubnetMask);

            List<DHCPLease> leases;

            if (!m_LeasesByPhy.TryGetValue(lease.PhysicalAddress,
                out leases))
            {
                leases = new List<DHCPLease>();
                m_LeasesByPhy.Add(lease.PhysicalAddress, leases);
            }

            leases.Add(lease);

            if (!m_LeasesBySubnet.TryGetValue(lease.ServerData.SubnetIPAddress,
                out leases))
            {
                leases = new List<DHCPLease>();
                m_LeasesBySubnet.Add(lease.ServerData.SubnetIPAddress,
                    leases);
            }

            leases.Add(lease);
        }

        /// <summary>
        /// Finds the lists by the lease's current PhysicalAddress and subnet, so if either changed
        /// after AddLease the entry is not found and stays stored. List.Remove matches by the
        /// lease's Equals and removes only the first match.
        /// </summary>
        public void RemoveLease(DHCPLease lease)
        {
            List<DHCPLease> leases;

            if (m_LeasesByPhy.TryGetValue(lease.PhysicalAddress, out leases))
            {
                leases.Remove(lease);

                if (leases.Count == 0)
                {
                    m_LeasesByPhy.Remove(lease.PhysicalAddress);
                }
            }

            if (m_LeasesBySubnet.TryGetValue(lease.ServerData.SubnetIPAddress, out leases))
            {
                leases.Remove(lease);

                if (leases.Count == 0)
                {
                    m_LeasesBySubnet.Remove(lease.ServerData.SubnetIPAddress);
                }
            }
        }

        /// <summary>
        /// Value key pairing a hardware address with a subnet address, with equality and hashing
        /// over both. The constructor rejects nulls, so Equals and GetHashCode never meet a null
        /// field.
        /// </summary>
        private class Key
        {
            PhysicalAddress m_PhysicalAddress;
            IPAddress m_SubnetIPAddress;

            public Key(PhysicalAddress phyAddr, IPAddress subnetIPAddr)
            {
                if (phyAddr == null)
                {
                    throw new ArgumentNullException(
                        "Argument phyAddr mustn't be null");
                }

                if (subnetIPAddr == null)
                {
                    throw new ArgumentNullException(
                        "Argument subnetIPAddr mustn't be null");
                }

                m_PhysicalAddress = phyAddr;
                m_SubnetIPAddress = subnetIPAddr;
            }

            public PhysicalAddress PhysicalAddress
            {
                get
                {
                    return m_PhysicalAddress;
                }
            }

            public IPAddress SubnetIPAddress
            {
                get
                {
                    return m_SubnetIPAddress;
                }
            }

            public override int GetHashCode()
            {
                return m_PhysicalAddress.GetHashCode()
                    ^ m_SubnetIPAddress.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }

                Key r = (Key)obj;

                return m_PhysicalAddress.Equals(r.m_PhysicalAddress)
                    && m_SubnetIPAddress.Equals(r.m_SubnetIPAddress);
            }
        }
    }
}
