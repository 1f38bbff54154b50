using System;
using System.IO;
using System.Net;
using System.Text;

namespace BRIVONOR.DHCPServer
{
    /// <summary>
    /// Which side sent a traced packet.
    /// </summary>
    enum PacketSource
    {
        Client,
        Server
    }

    /// <summary>
    /// One option of a DHCP message (RFC 2132): a tag, a length byte and the data, except Pad and
    /// End, which are the tag alone. Value holds the data as the server uses it: MessageType for
    /// the message type, IPAddress for the server identifier and the requested address, SubnetMask,
    /// string for the domain name and the message, IPAddress[] for routers and name servers, uint
    /// seconds for the lease time, bool for auto-configure, and byte[] for every other option.
    /// </summary>
    class DHCPOption
    {
        public enum Tag : byte
        {
            Pad = 0,
            SubnetMask = 1,
            Router = 3,
            DomainNameServer = 6,
            DomainName = 15,
            VendorSpecificInformation = 43,
            RequestedIPAddress = 50,
            IpAddressLeaseTime = 51,
            MessageType = 53,
            ServerIdentifier = 54,
            Message = 56,
            AutoConfigure = 116,
            End = 255
        }

        public enum MessageType : byte
        {
            Discover = 1,
            Offer = 2,
            Request = 3,
            Decline = 4,
            Ack = 5,
            Nak = 6,
            Release = 7,
            Inform = 8
        }

        private Tag mOption;
        private object mValue;

        public DHCPOption()
        {
            mOption = Tag.Pad;
        }

        public Tag Option
        {
            get { return mOption; }
            set { mOption = value; }
        }

        public object Value
        {
            get { return mValue; }
            set { mValue = value; }
        }

        /// <summary>
        /// Reads one option; throws EndOfStreamException when the stream ends inside it.
        /// </summary>
        public static DHCPOption FromStream(Stream s)
        {
            DHCPOption option = new DHCPOption();
            option.mOption = (Tag)ReadByte(s);
            if (option.mOption == Tag.Pad || option.mOption == Tag.End)
                return option;

            byte[] data = new byte[ReadByte(s)];
            if (s.Read(data, 0, data.Length) != data.Length)
                throw new EndOfStreamException("DHCP option " + option.mOption + " ends early");

            switch (option.mOption)
            {
                case Tag.MessageType:
                    option.mValue = (MessageType)data[0];
                    break;
                case Tag.ServerIdentifier:
                case Tag.RequestedIPAddress:
                    option.mValue = new IPAddress(data);
                    break;
                case Tag.SubnetMask:
                    option.mValue = SubnetMask.FromByteArray(data);
                    break;
                case Tag.DomainName:
                case Tag.Message:
                    option.mValue = Encoding.ASCII.GetString(data);
                    break;
                case Tag.Router:
                case Tag.DomainNameServer:
                    IPAddress[] addresses = new IPAddress[data.Length / 4];
                    for (int i = 0; i < addresses.Length; i++)
                        addresses[i] = new IPAddress(new byte[] { data[4 * i], data[4 * i + 1], data[4 * i + 2], data[4 * i + 3] });
                    option.mValue = addresses;
                    break;
                case Tag.IpAddressLeaseTime:
                    option.mValue = (uint)(data[0] << 24 | data[1] << 16 | data[2] << 8 | data[3]);
                    break;
                case Tag.AutoConfigure:
                    option.mValue = data[0] != 0;
                    break;
                default:
                    option.mValue = data;
                    break;
            }
            return option;
        }

        public void Write(Stream s)
        {
            s.WriteByte((byte)mOption);
            if (mOption == Tag.Pad || mOption == Tag.End)
                return;

            byte[] data;
            if (mValue is MessageType)
                data = new byte[] { (byte)(MessageType)mValue };
            else if (mValue is IPAddress)
                data = ((IPAddress)mValue).GetAddressBytes();
            else if (mValue is SubnetMask)
                data = ((SubnetMask)mValue).GetMaskBytes();
            else if (mValue is string)
                data = Encoding.ASCII.GetBytes((string)mValue);
            else if (mValue is IPAddress[])
            {
                IPAddress[] addresses = (IPAddress[])mValue;
                data = new byte[4 * addresses.Length];
                for (int i = 0; i < addresses.Length; i++)
                    addresses[i].GetAddressBytes().CopyTo(data, 4 * i);
            }
            else if (mValue is uint)
            {
                uint seconds = (uint)mValue;
                data = new byte[] { (byte)(seconds >> 24), (byte)(seconds >> 16), (byte)(seconds >> 8), (byte)seconds };
            }
            else if (mValue is bool)
                data = new byte[] { (byte)((bool)mValue ? 1 : 0) };
            else if (mValue is byte[])
                data = (byte[])mValue;
            else
                data = new byte[0];

            // The length is one byte, so longer data are cut at 255 bytes.
            int length = Math.Min(data.Length, 255);
            s.WriteByte((byte)length);
            s.Write(data, 0, length);
        }

        public override string ToString()
        {
            string value;
            if (mValue is IPAddress[])
                value = string.Join(", ", Array.ConvertAll((IPAddress[])mValue, a => a.ToString()));
            else if (mValue is byte[])
                value = BitConverter.ToString((byte[])mValue);
            else
                value = mValue == null ? "" : mValue.ToString();
            return string.Format("{0} ({1}): {2}", mOption, (byte)mOption, value);
        }

        private static int ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("DHCP option ends early");
            return b;
        }
    }
}
