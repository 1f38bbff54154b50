/*
 * Tracks one address binding for one client hardware address through a small state machine, timed
 * against two clocks: an offer timeout of ten minutes and a lease expiry based on the server
 * data's LeaseDuration. TimeToLive picks which clock applies from the current state, and IsExpired
 * tests that value for going below zero. Callers therefore change State, then call
 * ResetOfferTimeout or Renew to push the matching deadline forward. Every public member checks the
 * released flag first and throws ObjectDisposedException once it is set, and Release hands the
 * lease back through the server data's FreeLease.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;

using BRIVONOR.DHCPServer;

namespace BRIVONOR.DHCPServer
{
    class DHCPLease
    {
        /// <summary>
        /// Ten minutes (the arguments are hours, minutes, seconds); the constructor and
        /// ResetOfferTimeout use it to set the deadline that applies while the state is Offered.
        /// </summary>
        static private TimeSpan OFFER_TIMEOUT_TIME = new TimeSpan(0, 10, 00);

        /// <summary>
        /// Stages of a lease; only Reserved and Offered change which deadline TimeToLive reads, and
        /// every other value falls through to the lease expiry.
        /// </summary>
        public enum FSMState
        {
            Reserved,
            Offered,
            Acknowledged,
            LeaseRenewalRefused,
            End
        };

        private FSMState m_State;
        private PhysicalAddress m_PhysicalAddress;
        private IPAddress m_IpAddress;
        /// <summary>
        /// Both deadlines are kept in UTC and compared with DateTime.UtcNow, so daylight-saving
        /// shifts do not move them.
        /// </summary>
        private DateTime m_ExpiryUtc;
        private DateTime m_OfferTimeoutTimeUtc;
        private DHCPServer.ServerData m_ServerData;
        private Boolean m_bReleased;

        /// <summary>
        /// Rejects each null argument with ArgumentException, then starts in Reserved with both
        /// deadlines counted from the same moment. The hardware address is rebuilt from a copied
        /// byte array, so the lease holds its own PhysicalAddress instance.
        /// </summary>
        public DHCPLease(DHCPServer.ServerData serverdata, PhysicalAddress phyAddr, IPAddress ipAddr)
        {
            if (serverdata == null)
            {
                throw new ArgumentException("ServerData mustn't be null");
            }
            if (phyAddr == null)
            {
                throw new ArgumentException("Client's physical address mustn't be null");
            }
            if (ipAddr == null)
            {
                throw new ArgumentException("Client's IP address mustn't be null");
            }

            m_bReleased = false;

            m_ServerData = serverdata;
            m_PhysicalAddress = new PhysicalAddress((byte[])phyAddr.GetAddressBytes().Clone());
            m_IpAddress = ipAddr;

            m_State = FSMState.Reserved;
            m_ExpiryUtc = DateTime.UtcNow + m_ServerData.LeaseDuration;
            m_OfferTimeoutTimeUtc = DateTime.UtcNow + OFFER_TIMEOUT_TIME;
        }

        public DHCPServer.ServerData ServerData
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                return m_ServerData;
            }
        }

        public PhysicalAddress PhysicalAddress
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                return m_PhysicalAddress;
            }

            // Unlike the constructor, this stores the given instance as it is and rejects null
            // with ArgumentNullException.
            set
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }
                if (value == null)
                {
                    throw new ArgumentNullException("Value mustn't be null");
                }
                m_PhysicalAddress = value;
            }
        }

        public IPAddress IPAddress
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                return m_IpAddress;
            }
        }

        public FSMState State
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                return m_State;
            }

            set
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                m_State = value;
            }
        }

        /// <summary>
        /// Returns the UTC lease expiry, even in the Reserved and Offered states, where TimeToLive
        /// ignores it.
        /// </summary>
        public DateTime Expiry
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                return m_ExpiryUtc;
            }
        }

        /// <summary>
        /// Example: four minutes after the offer timeout was set, an Offered lease gives about six
        /// minutes. Reserved gives TimeSpan.MaxValue, so a reserved lease never counts as expired.
        /// Acknowledged one hour before expiry gives one hour.
        /// </summary>
        public TimeSpan TimeToLive
        {
            get
            {
                if (m_bReleased)
                {
                    throw new ObjectDisposedException("A released lease must not be used any more");
                }

                if (m_State == FSMState.Reserved)
                {
                    return TimeSpan.MaxValue;
                }
                else if (m_State == FSMState.Offered)
                {
                    return m_OfferTimeoutTimeUtc - DateTime.UtcNow;
                }

                return m_ExpiryUtc - DateTime.UtcNow;
            }
        }

        /// <summary>
        /// True only when the remaining time is strictly negative, so a lease at exactly zero still
        /// counts as live.
        /// </summary>
        public Boolean IsExpired()
        {
            if (m_bReleased)
            {
                throw new ObjectDisposedException("A released lease must not be used any more");
            }

            return TimeToLive < TimeSpan.Zero;
        }

        public void ResetOfferTimeout()
        {
            if (m_bReleased)
            {
                throw new ObjectDisposedException("A released lease must not be used any more");
            }

            m_OfferTimeoutTimeUtc = DateTime.UtcNow + OFFER_TIMEOUT_TIME;
        }

        /// <summary>
        /// Restarts the full LeaseDuration from now, not from the previous expiry. With a one-day
        /// duration, renewing an hour before expiry leaves one day, not one day and an hour.
        /// </summary>
        public void Renew()
        {
            if (m_bReleased)
            {
                throw new ObjectDisposedException("A released lease must not be used any more");
            }

            m_ExpiryUtc = DateTime.UtcNow + m_ServerData.LeaseDuration;
        }

        /// <summary>
        /// Same as Renew, but with a duration chosen by the caller; a negative duration puts the
        /// expiry in the past, so IsExpired turns true in any state that reads the expiry.
        /// </summary>
        public void Renew(TimeSpan duration)
        {
            if (m_bReleased)
            {
                throw new ObjectDisposedException("A released lease must not be used any more");
            }

            m_ExpiryUtc = DateTime.UtcNow + duration;
        }

        public void Release()
        {
            if (m_bReleased)
            {
                throw new ObjectDisposedException("A released lease must not be used any more");
            }

            // Does not set the released flag itself; the work of freeing the lease is done by the
            // server data's FreeLease.
            m_ServerData.FreeLease(this);
        }

        /// <summary>
        /// Combines every field by XOR, including the state and both deadlines, so the hash changes
        /// whenever the lease is renewed, its offer timeout is reset or its state changes.
        /// </summary>
        public override int GetHashCode()
        {
            int dwHash;

            dwHash = m_State.GetHashCode();
            dwHash ^= m_PhysicalAddress.GetHashCode();
            dwHash ^= m_IpAddress.GetHashCode();
            dwHash ^= m_ExpiryUtc.GetHashCode();
            dwHash ^= m_OfferTimeoutTimeUtc.GetHashCode();
            dwHash ^= m_ServerData.GetHashCode();
            dwHash ^= m_bReleased.GetHashCode();

            return dwHash;
        }

        /// <summary>
        /// Two leases are equal only if all fields match, with the deadlines matching to the tick,
        /// so two leases built for the same client and address at different moments are not equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            DHCPLease rhs = (DHCPLease)obj;

            bool bState = this.m_State == rhs.m_State;
            bool bPhysicaladdress = this.m_PhysicalAddress.Equals(rhs.m_PhysicalAddress);
            bool bIPAddress = this.m_IpAddress.Equals(rhs.m_IpAddress);
            bool bExpiry = this.m_ExpiryUtc.Equals(rhs.m_ExpiryUtc);
            bool bOfferTimeout = this.m_OfferTimeoutTimeUtc.Equals(rhs.m_OfferTimeoutTimeUtc);
            bool bServerdata = this.m_ServerData.Equals(rhs.ServerData);
            bool bReleased = this.m_bReleased == rhs.m_bReleased;

            return ((((((bState && bPhysicaladdress) && bIPAddress) && bExpiry) && bOfferTimeout) && bServerdata) && bReleased);
        }
    }
}
