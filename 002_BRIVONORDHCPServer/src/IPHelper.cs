using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using BRIVONOR.DHCPServer;

namespace BRIVONOR.DHCPServer
{
    /// <summary>
    /// Helps with manipulating IP addresses
    /// </summary>
    public class IPHelper
    {
        /// <summary>
        /// Returns the broadcast address for a given host and a given subnet mask
        /// </summary>
        /// <param name="addr">The IP address of the host</param>
        /// <param name="mask">The subnetmask</param>
        /// <returns>Returns the broadcast address as an IP address</returns>
        public static IPAddress GetBroadcastAddress(IPAddress addr, SubnetMask mask)
        {
            // mind that special cases like 127.0.0.1 are no problem
            if (addr.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Expected address family InterNetwork!");
            }

            Byte[] addrBytes = addr.GetAddressBytes();
            Byte[] maskBytes = mask.GetMaskBytes();
            Byte[] broadcastBytes = new Byte[4];

            for (int i = 0; i < 4; i++)
            {
                broadcastBytes[i] = (Byte)(addrBytes[i] | ~maskBytes[i]);
            }

            return new IPAddress(broadcastBytes);
        }

        /// <summary>
        /// Returns the network address for a given host and a given subnet mask
        /// </summary>
        /// <param name="addr">The IP address of the host</param>
        /// <param name="mask">The subnetmask</param>
        /// <returns>Returns the network address as an IP address</returns>
        public static IPAddress GetNetworkAddress(IPAddress addr, SubnetMask mask)
        {
            // mind that special cases like 127.0.0.1 are no problem

            if (addr.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Expected address family InterNetwork!");
            }

            Byte[] addrBytes = addr.GetAddressBytes();
            Byte[] maskBytes = mask.GetMaskBytes();
            Byte[] subnetBytes = new Byte[4];

            for (int i = 0; i < 4; i++)
            {
                subnetBytes[i] = (Byte)(addrBytes[i] & maskBytes[i]);
            }

            return new IPAddress(subnetBytes);
        }

        /// <summary>
        /// Returns the host-byte-ordered number which indicates the address in the ip adress structure
        /// </summary>
        public static uint GetIPAddressNumber(IPAddress addr)
        {
            if (addr.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new ArgumentException("Expected address family InterNetwork!");
            }

            Byte[] addrBytes = addr.GetAddressBytes();
            return (uint)((addrBytes[0] << 24) | (addrBytes[1] << 16) | (addrBytes[2] << 8) | addrBytes[3]);
        }

        /// <summary>
        /// Tries to find the subnet mask for a given IP address in the list
        /// of all network interfaces.
        /// </summary>
        /// <param name="addr">An IP address</param>
        /// <returns>Returns null if no subnet mask is found or the subnet mask</returns>
        public static SubnetMask GetSubnetMask(IPAddress addr)
        {
            // Looks for the interface that has exactly this unicast address; addresses that only
            // sit in the same subnet do not match.
            NetworkInterface[] nwInterfs = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface nwInterface in nwInterfs)
            {
                IPInterfaceProperties ipProps = nwInterface.GetIPProperties();
                foreach (UnicastIPAddressInformation uipInfo in ipProps.UnicastAddresses)
                {
                    if (uipInfo.Address.Equals(addr))
                    {
                        // Only IPv4 addresses match here, as GetIPAddressNumber and the mask math
                        // need; a non-contiguous mask throws FormatException.
                        return SubnetMask.FromByteArray(uipInfo.IPv4Mask.GetAddressBytes());
                    }
                }
            }

            return null;
        }
    }
}
