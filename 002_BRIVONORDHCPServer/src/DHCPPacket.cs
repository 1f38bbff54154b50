/*
 * Holds one BOOTP/DHCP message and converts it to and from the wire layout: a fixed 236-byte
 * header, the four-byte magic cookie, then a list of options. Read first calls Clear, then fills
 * every field from a stream and hands each option to DHCPOption.FromStream. Write emits the same
 * layout and lets each DHCPOption write itself. Callers build replies through the properties and
 * the Options list, and ToString gives the readable dump that the packet tracer logs. Null
 * addresses and names are allowed in memory and serialize as zero-filled fields.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.Serialization;

namespace BRIVONOR.DHCPServer
{
    class DHCPPacket
    {
        /// <summary>
        /// Values of the first header byte: 1 for a request from a client, 2 for a reply from a
        /// server; NotSet is what Clear leaves.
        /// </summary>
        public enum OpMode
        {
            NotSet = 0x00,
            Request = 0x01,
            Reply = 0x02,
        }

        /// <summary>
        /// Value 1 is the hardware type code for Ethernet; Read casts any other byte to this enum
        /// without checking, so unknown codes survive as unnamed values.
        /// </summary>
        public enum HardwareType
        {
            NotSet = 0x00,
            Ethernet10MBit = 0x01
        }

        // The lenght for Client hardware address, server name and boot-file
        // are stored in a separate variable.

        public enum Flag
        {
            None = 0x0000,
            /// <summary>
            /// Only the top bit of the 16-bit flags field is named here; Read and Write move the
            /// whole field, so other bits pass through as unnamed enum values.
            /// </summary>
            Broadcast = 0x8000
        }

        private OpMode mOperation;                          // [Msg Type] This field is used for the op code / message type. 1 = BOOTREQUEST, 2 = BOOTREPLY 
        private HardwareType mHardwareAddressType;          // [Hdw Type] Ein Feld :-)
        private byte mHops;                                 // [HopCount] Hop-Zähler, wird im gesamten Netz bei jedem Serverpassing erhöht
        private uint mTransactionId;                        // [ID] Transaction-ID für alle Schritte einer Transaktion "Request IP address" ... "IP address confirmed"
        private ushort mSecs;                               // [elapsed seconds] The number of seconds elapsed since a client began an attempt to acquire or renew a lease. Used for timing out requests in SELECTING and RENEWING states.
        private Flag mFlags;                                // [Flags] First bit = Response Mode (0 = UNICAST, 1 = BROADCAST)     Other 15 bits reserved for future use. Has to be 0.
        private IPAddress mClientIpAddress;                 // [Client IP Address] If in SELECTING state, client sets to zero. If in RENEWING, REBINDING, VERIFY state he puts there his own IP address
        private IPAddress mYourIpAddress;                   // [your (client) IP address]
        private IPAddress mServerIpAddress;                 // [next server IP Address] IP Address of server which should be contacted in next step (e.g. Bootserver?)
        private IPAddress mGatewayIpAddress;                // [relay agent IP address] IP-Address of Gateway/Router.
        private PhysicalAddress mClientHardwareAddress;     // [client hardware address] Physical layer address of client. (e.g. Ethernet MAC-Address)
        private String mServerName;                         // after-bootp [server hostname] in octets. may NOT be supported in all implementations but there is an IPAddress option directive
        private String mFileName;                           // after-bootp [boot filename] in octets. may NOT be supported in all implementations but there is an Directory option directive

        /// <summary>
        /// Options in the order they were read or added; Write emits them in this order.
        /// </summary>
        private List<DHCPOption> mOptions;                  // list of all options (direct, after-bootp and overload) which are send in the packet

        /// <summary>
        /// The list must exist before Clear runs, since Clear empties it.
        /// </summary>
        public DHCPPacket()
        {
            mOptions = new List<DHCPOption>();
            Clear();
        }


        public OpMode Operation
        {
            get { return mOperation; }
            set { mOperation = value; }
        }

        public HardwareType HardwareAddressType
        {
            get { return mHardwareAddressType; }
            set { mHardwareAddressType = value; }
        }

        /// <summary>
        /// Derived from the client hardware address rather than stored; 0 when no address is set.
        /// </summary>
        public int HardwareAddressLength
        {
            get { return mClientHardwareAddress == null ? 0 : mClientHardwareAddress.GetAddressBytes().Length; }
        }

        public byte Hops
        {
            get { return mHops; }
            set { mHops = value; }
        }

        public UInt32 TransactionId
        {
            get { return mTransactionId; }
            set { mTransactionId = value; }
        }

        public UInt16 SecondsSinceClientHasBooted
        {
            get { return mSecs; }
            set { mSecs = value; }
        }

        public Flag Flags
        {
            get { return mFlags; }
            set { mFlags = value; }
        }

        public IPAddress ClientIpAddress
        {
            get { return mClientIpAddress; }
            set
            {
                if (value == null)
                {
                    mClientIpAddress = IPAddress.Any;
                }
                else
                {
                    mClientIpAddress = value;
                }
            }
        }

        public IPAddress YourIpAddress
        {
            get { return mYourIpAddress; }
            set
            {
                if (value == null)
                {
                    mYourIpAddress = IPAddress.Any;
                }
                else
                {
                    mYourIpAddress = value;
                }
            }
        }

        public IPAddress ServerIpAddress
        {
            get { return mServerIpAddress; }
            set
            {
                if (value == null)
                {
                    mServerIpAddress = IPAddress.Any;
                }
                else
                {
                    mServerIpAddress = value;
                }
            }
        }

        public IPAddress GatewayIpAddress
        {
            get { return mGatewayIpAddress; }
            set
            {
                if (value == null)
                {
                    mGatewayIpAddress = IPAddress.Any;
                }
                else
                {
                    mGatewayIpAddress = value;
                }
            }
        }

        /// <summary>
        /// Stored as given, without copying; Write cuts an address longer than 16 bytes to its
        /// first 16.
        /// </summary>
        public PhysicalAddress ClientHardwareAddress
        {
            get { return mClientHardwareAddress; }
            set { mClientHardwareAddress = value; }
        }

        /// <summary>
        /// Write pads or cuts the ASCII bytes to 64. A name filled in by Read keeps its trailing
        /// NUL characters, so it is exactly 64 characters long and is written back unchanged.
        /// </summary>
        public String ServerName
        {
            get { return mServerName; }
            set { mServerName = value; }
        }

        /// <summary>
        /// Same handling as ServerName, with a 128-byte field.
        /// </summary>
        public String FileName
        {
            get { return mFileName; }
            set { mFileName = value; }
        }

        public List<DHCPOption> Options
        {
            get { return mOptions; }
        }

        /// <summary>
        /// Resets every header field to zero or null and empties the options list while keeping the
        /// same list instance, so references obtained from Options keep seeing this packet's
        /// options.
        /// </summary>
        public void Clear()
        {
            mOperation = OpMode.NotSet;
            mHardwareAddressType = HardwareType.NotSet;
            mHops = 0x00;
            mTransactionId = 0x00000000;
            mSecs = 0x0000;
            mFlags = Flag.None;

            mClientIpAddress = null;
            mYourIpAddress = null;
            mServerIpAddress = null;
            mGatewayIpAddress = null;
            mClientHardwareAddress = null;
            mServerName = null;
            mFileName = null;

            mOptions.Clear();
        }

        /// <summary>
        /// Linear search that returns the first option with the tag, or null when there is none; a
        /// duplicated tag only ever yields its first occurrence.
        /// </summary>
        public DHCPOption GetOption(DHCPOption.Tag tag)
        {
            foreach (DHCPOption opt in mOptions)
            {
                if (opt.Option == tag)
                {
                    return opt;
                }
            }

            return null;
        }

        /// <summary>
        /// The stream must support Position and Length: the padding after the hardware address is
        /// skipped by moving Position, and the options loop runs until Position reaches Length. The
        /// stream should hold only this one packet, because every remaining byte is parsed as
        /// options.
        /// </summary>
        public void Read(Stream s)
        {
            Clear();

            BinaryReader r = new BinaryReader(s);

            mOperation = (OpMode)r.ReadByte();
            mHardwareAddressType = (HardwareType)r.ReadByte();

            int hwLength = (int)r.ReadByte();
            mHops = r.ReadByte();
            // BinaryReader reads little-endian, so each multi-byte field goes through
            // NetworkToHostOrder to undo the network byte order; the casts to UInt16 keep the bit
            // pattern of the 16-bit fields.
            mTransactionId = (UInt32)IPAddress.NetworkToHostOrder(r.ReadInt32());
            mSecs = (UInt16)IPAddress.NetworkToHostOrder((Int16)r.ReadInt16());
            mFlags = (Flag)((UInt16)IPAddress.NetworkToHostOrder((Int16)r.ReadInt16()));

            mClientIpAddress = new IPAddress(r.ReadBytes(4));
            mYourIpAddress = new IPAddress(r.ReadBytes(4));
            mServerIpAddress = new IPAddress(r.ReadBytes(4));
            mGatewayIpAddress = new IPAddress(r.ReadBytes(4));

            // The hardware address field is 16 bytes wide whatever the length byte says, and at
            // most 16 bytes are taken as the address. Example: a length of 6 reads six bytes and
            // skips the other ten.
            int actualHLength = Math.Min(16, hwLength);

            mClientHardwareAddress = new PhysicalAddress(r.ReadBytes(actualHLength));
            s.Position += 16 - actualHLength;       // observe possible padding (if hwLength != 16)
            // Fixed 64-byte and 128-byte fields; ASCII decoding keeps any NUL padding in the
            // strings.
            mServerName = Encoding.ASCII.GetString(r.ReadBytes(64));
            mFileName = Encoding.ASCII.GetString(r.ReadBytes(128));

            // The four bytes after the header must be the DHCP magic cookie; anything else is
            // rejected with SerializationException before any option is read.
            int magic = IPAddress.NetworkToHostOrder(r.ReadInt32());

            if (magic != 0x63825363)
            {
                throw new SerializationException("Magic cookie is invalid!");
            }

            while (s.Position < s.Length)
            {
                DHCPOption option = DHCPOption.FromStream(s);

                // End options are dropped rather than stopping the loop, so bytes after an End tag
                // are still parsed as options until the stream ends.
                if (option.Option != DHCPOption.Tag.End)
                {
                    mOptions.Add(option);
                }
            }
        }

        /// <summary>
        /// Writes at the stream's current position, field by field, in the order Read expects. It
        /// adds no End option of its own, so any End marker must already be in Options.
        /// </summary>
        public void Write(Stream s)
        {
            BinaryWriter w = new BinaryWriter(s);

            w.Write((byte)mOperation);
            w.Write((byte)mHardwareAddressType);
            // The length byte is the address's byte count, or 0 when no address is set; a six-byte
            // Ethernet address gives 6.
            if (mClientHardwareAddress == null)
            {
                w.Write((byte)0x00);
            }
            else
            {
                w.Write((byte)(mClientHardwareAddress.GetAddressBytes().Length));
            }

            w.Write(mHops);
            // The casts keep the raw bits of the unsigned fields so HostToNetworkOrder can write
            // them big-endian; Broadcast (0x8000) goes out as the bytes 80 00.
            w.Write(IPAddress.HostToNetworkOrder((int)mTransactionId));
            w.Write(IPAddress.HostToNetworkOrder((short)mSecs));
            w.Write(IPAddress.HostToNetworkOrder((short)mFlags));

            // Each null address is written as four zero bytes, the same as IPAddress.Any.
            if (mClientIpAddress == null)
            {
                w.Write(new byte[] { 0, 0, 0, 0 });
            }
            else
            {
                w.Write(mClientIpAddress.GetAddressBytes());
            }

            if (mYourIpAddress == null)
            {
                w.Write(new byte[] { 0, 0, 0, 0 });
            }
            else
            {
                w.Write(mYourIpAddress.GetAddressBytes());
            }

            if (mServerIpAddress == null)
            {
                w.Write(new byte[] { 0, 0, 0, 0 });
            }
            else
            {
                w.Write(mServerIpAddress.GetAddressBytes());
            }

            if (mGatewayIpAddress == null)
            {
                w.Write(new byte[] { 0, 0, 0, 0 });
            }
            else
            {
                w.Write(mGatewayIpAddress.GetAddressBytes());
            }

            if (mClientHardwareAddress == null)
            {
                w.Write(new byte[16]);
            }
            else
            {
                byte[] hardwareAddressBytes = mClientHardwareAddress.GetAddressBytes();
                if (hardwareAddressBytes.Length == 16)
                {
                    w.Write(hardwareAddressBytes);       // ClientHardwareAddress already 16 bytes long, no padding needed
                }
                else
                {
                    // Shorter addresses are copied into a zeroed 16-byte buffer, and longer ones
                    // are cut to their first 16 bytes. Example: a six-byte MAC is followed by ten
                    // zero bytes.
                    byte[] newHardwareAddressBytes = new byte[16];
                    Array.Copy(hardwareAddressBytes, newHardwareAddressBytes, Math.Min(16, hardwareAddressBytes.Length));
                    w.Write(newHardwareAddressBytes);            // Pad to 16 bytes
                }
            }

            if (mServerName == null)
            {
                w.Write(new byte[64]);
            }
            else
            {
                // A 64-character string encodes to exactly 64 ASCII bytes, so it is written
                // directly; any other length goes through a zeroed 64-byte buffer. Example: "srv1"
                // becomes four bytes followed by 60 zeros, and a longer name is cut after 64
                // bytes.
                if (mServerName.Length == 64)
                {
                    w.Write(Encoding.ASCII.GetBytes(mServerName.ToCharArray()));
                }
                else
                {
                    byte[] newServerNameBytes = new byte[64];
                    byte[] serverNameBytes = Encoding.ASCII.GetBytes(mServerName.ToCharArray());
                    Array.Copy(serverNameBytes, newServerNameBytes, Math.Min(newServerNameBytes.Length, serverNameBytes.Length));
                    w.Write(newServerNameBytes);
                }
            }

            if (mFileName == null)
            {
                w.Write(new byte[128]);
            }
            else
            {
                // Same rule as the server name, with a 128-byte field.
                if (mFileName.Length == 128)
                {
                    w.Write(Encoding.ASCII.GetBytes(mFileName.ToCharArray()));
                }
                else
                {
                    byte[] newFilenameBytes = new byte[128];
                    byte[] filenameBytes = Encoding.ASCII.GetBytes(mFileName.ToCharArray());
                    Array.Copy(filenameBytes, newFilenameBytes, Math.Min(newFilenameBytes.Length, filenameBytes.Length));
                    w.Write(newFilenameBytes);
                }
            }

            // The cookie is written in network order, so it goes out as the bytes 63 82 53 63,
            // which Read checks for.
            w.Write(IPAddress.HostToNetworkOrder((int)0x63825363));

            // Each option serializes itself directly to the stream, in list order.
            foreach (DHCPOption option in mOptions)
            {
                option.Write(s);
            }

        }

        public override string ToString()
        {
            String str = "";

            str += String.Format("Operation: {0}", mOperation) + Environment.NewLine;
            str += String.Format("Hardware Address Type: {0}", mHardwareAddressType) + Environment.NewLine;
            if (mClientHardwareAddress == null)
            {
                str += "Hardware Address Length: 0 (not set)" + Environment.NewLine;
            }
            else
            {
                str += String.Format("Hardware Address Length: {0}", mClientHardwareAddress.GetAddressBytes().Length) + Environment.NewLine;
            }
            str += String.Format("Hop Count: {0}", mHops) + Environment.NewLine;
            str += String.Format("Transaction ID: {0}", mTransactionId) + Environment.NewLine;
            str += String.Format("Seconds elapsed since last start: {0}", mSecs) + Environment.NewLine;
            str += String.Format("Flags: {0}", mFlags) + Environment.NewLine;
            str += String.Format("Client IP Address: {0}", mClientIpAddress == null ? IPAddress.Any : mClientIpAddress) + Environment.NewLine;
            str += String.Format("Your IP Address: {0}", mYourIpAddress == null ? IPAddress.Any : mYourIpAddress) + Environment.NewLine;
            str += String.Format("Server IP Address: {0}", mServerIpAddress == null ? IPAddress.Any : mServerIpAddress) + Environment.NewLine;
            str += String.Format("Gateway IP Address: {0}", mGatewayIpAddress == null ? IPAddress.Any : mGatewayIpAddress) + Environment.NewLine;

            String hwAddr = "";

            if (mClientHardwareAddress != null)
            {
                byte[] hwAddrBytes = mClientHardwareAddress.GetAddressBytes();

                for (int i = 0; i < hwAddrBytes.Length; i++)
                {
                    hwAddr += String.Format("{0:x2}", hwAddrBytes[i]);

                    if (i < hwAddrBytes.Length - 1)
                    {
                        hwAddr += " ";
                    }
                }
            }

            str += String.Format("Client Hardware Address: {0}", hwAddr) + Environment.NewLine;
            str += String.Format("Server Name: {0}", mServerName) + Environment.NewLine;
            str += String.Format("Boot File Name: {0}", mFileName) + Environment.NewLine;
            str += "Options:" + Environment.NewLine;

            foreach (DHCPOption o in mOptions)
            {
                str += o.ToString() + Environment.NewLine;
            }

            return str;
        }
    }
}
