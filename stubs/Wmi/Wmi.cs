// Stand-in for WMI (System.Management), part of the Windows host that Mono lacks (see the README):
// the members the SMT server's SysInfo.WmiQuery and WmiObject call. It answers the WQL they send
// ("select * from" or "select a,b from" a class, with a where clause of =, !=, <>, <, >, <=, >= on
// strings and numbers joined by and/or) from this Linux machine: its network interfaces and their
// IPv4 configuration, its NFS exports as shares, the devices of its buses, its disks with their
// partitions and mounted file systems, the kernel's memory figures and the running processes. It
// has no Windows event log, so Win32_NTLogEvent answers nothing.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
        /// <summary>
        /// The path is ignored, so every query reads this machine; in System.Management the scope's
        /// path chooses the namespace and can name a remote machine.
        /// </summary>
        public ManagementScope(string path)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    /// <summary>One object of a class: its properties, the key that names it in its path, and the
    /// object it belongs to ("Class.Key"), which finds it as a related object.</summary>
    public class ManagementBaseObject
    {
        internal string ClassName, Key, Owner;
        internal readonly List<PropertyData> PropertyList = new List<PropertyData>();

        public IEnumerable<PropertyData> Properties
        {
            get { return PropertyList; }
        }

        public object GetPropertyValue(string name)
        {
            // The key property in the path is always named Key. Real WMI paths use the class's own
            // key properties, such as DeviceID.
            if (name == "__PATH")
                return string.Format("\\\\{0}\\root\\cimv2:{1}.Key=\"{2}\"", Environment.MachineName, ClassName, Key);
            // A property the object lacks gives null here. System.Management's GetPropertyValue
            // throws a ManagementException for a name the class does not have.
            PropertyData property = PropertyList.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
            return property == null ? null : property.Value;
        }
    }

    public class ManagementObject : ManagementBaseObject, IDisposable
    {
        internal ManagementObject(string className, string key, string owner, object[] properties)
        {
            ClassName = className;
            Key = key;
            Owner = owner;
            for (int i = 0; i < properties.Length; i += 2)
                PropertyList.Add(new PropertyData((string)properties[i], properties[i + 1]));
        }

        /// <summary>The object a path names, as it is now.</summary>
        public ManagementObject(string path)
        {
            Match name = Regex.Match(path, ":(\\w+)\\.Key=\"(.*)\"$");
            ManagementObject now = Machine.Instances(name.Groups[1].Value).Find(o => o.Key == name.Groups[2].Value);
            // A path that names no current object throws an ArgumentException in the constructor.
            // System.Management binds the object lazily and throws a ManagementException only when
            // the object is first used.
            if (now == null)
                throw new ArgumentException("Not found: " + path);
            ClassName = now.ClassName;
            Key = now.Key;
            Owner = now.Owner;
            PropertyList.AddRange(now.PropertyList);
        }

        public ManagementObjectCollection GetRelated(string relatedClass)
        {
            // Related objects are only those whose Owner is this object, one way and under any
            // association. System.Management follows WMI association classes, which can relate
            // objects in both directions.
            return new ManagementObjectCollection(Machine.Instances(relatedClass).Where(o => o.Owner == ClassName + "." + Key));
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> mObjects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            mObjects = objects.ToList();
        }

        public int Count
        {
            get { return mObjects.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return mObjects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        readonly string mQuery;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            mQuery = query.QueryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Regex.Match(mQuery, "^\\s*select\\s+(.+?)\\s+from\\s+(\\w+)(?:\\s+where\\s+(.+))?$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            if (!query.Success)
                throw new ArgumentException("Invalid query: " + mQuery);
            string[] selected = query.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
            List<ManagementObject> found = Machine.Instances(query.Groups[2].Value);
            if (query.Groups[3].Success)
                found = found.FindAll(o => Holds(o, query.Groups[3].Value));
            if (selected[0] != "*")
                foreach (ManagementObject o in found)
                    o.PropertyList.RemoveAll(p => !selected.Contains(p.Name, StringComparer.OrdinalIgnoreCase));
            return new ManagementObjectCollection(found);
        }

        /// <summary>Whether an object meets a where clause: comparisons joined by and, bound
        /// closer than or.</summary>
        static bool Holds(ManagementObject o, string where)
        {
            bool any = false, all = true;
            foreach (Match term in Regex.Matches(where, "(\\w+)\\s*(!=|<>|<=|>=|=|<|>)\\s*(\"[^\"]*\"|'[^']*'|[^\\s\"']+)|\\b(or)\\b", RegexOptions.IgnoreCase))
            {
                if (term.Groups[4].Success)
                {
                    any |= all;
                    all = true;
                }
                else
                    all &= Compare(o.GetPropertyValue(term.Groups[1].Value), term.Groups[2].Value, term.Groups[3].Value);
            }
            return any || all;
        }

        /// <summary>A null property meets no comparison; a quoted value compares as text, as WQL
        /// does without regard to case, any other as a number.</summary>
        static bool Compare(object value, string op, string literal)
        {
            if (value == null)
                return false;
            int c = literal[0] == '"' || literal[0] == '\''
                ? string.Compare(Convert.ToString(value, CultureInfo.InvariantCulture), literal.Substring(1, literal.Length - 2), StringComparison.OrdinalIgnoreCase)
                : Convert.ToDouble(value, CultureInfo.InvariantCulture).CompareTo(double.Parse(literal, CultureInfo.InvariantCulture));
            switch (op)
            {
                case "=": return c == 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                case ">=": return c >= 0;
                default: return c != 0;
            }
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The objects of each class, read from this machine when they are asked for.</summary>
    internal static class Machine
    {
        internal static List<ManagementObject> Instances(string className)
        {
            List<ManagementObject> list = new List<ManagementObject>();
            Action<string, string, object[]> add = (key, owner, properties) => list.Add(new ManagementObject(className, key, owner, properties));
            switch (className.ToLowerInvariant())
            {
                case "win32_networkadapter":
                    foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        // Down by the administrator is "deactivated" (0), up without a link
                        // "cable unplugged" (7), else "connected" (2).
                        bool up = (Convert.ToInt32(Sys("/sys/class/net/" + card.Name + "/flags") ?? "0", 16) & 1) != 0;
                        string mac = string.Join(":", card.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2")));
                        add(card.Name, null, new object[] { "DeviceID", card.Name, "NetConnectionID", card.Name, "Name", card.Description,
                            "NetConnectionStatus", (ushort)(!up ? 0 : card.OperationalStatus == OperationalStatus.Down ? 7 : 2),
                            "MACAddress", mac.Length > 0 ? mac : null,
                            "AdapterType", card.NetworkInterfaceType == NetworkInterfaceType.Ethernet ? "Ethernet 802.3" : null });
                    }
                    break;
                case "win32_networkadapterconfiguration":
                    foreach (NetworkInterface card in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        IPInterfaceProperties ip = card.GetIPProperties();
                        UnicastIPAddressInformation[] v4 = ip.UnicastAddresses.Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
                        add(card.Name, "Win32_NetworkAdapter." + card.Name, new object[] {
                            "IPAddress", v4.Length > 0 ? v4.Select(a => a.Address.ToString()).ToArray() : null,
                            "IPSubnet", v4.Length > 0 ? v4.Select(a => a.IPv4Mask.ToString()).ToArray() : null,
                            "DHCPEnabled", ip.GetIPv4Properties().IsDhcpEnabled });
                    }
                    break;
                case "win32_share":
                    if (File.Exists("/etc/exports"))
                        foreach (string line in File.ReadAllLines("/etc/exports"))
                            if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
                            {
                                string path = line.Trim().Split(' ', '\t')[0];
                                add(path, null, new object[] { "Name", path, "Path", path, "Status", "OK" });
                            }
                    break;
                case "win32_pnpentity":
                    // A device a driver serves is "OK", one without a driver "Unknown".
                    foreach (string bus in new[] { "pci", "usb", "scsi", "virtio", "hid", "serial" })
                        if (Directory.Exists("/sys/bus/" + bus + "/devices"))
                            foreach (string device in Directory.GetDirectories("/sys/bus/" + bus + "/devices"))
                            {
                                string driver = Uevent(device, "DRIVER");
                                add(device, null, new object[] { "Name", bus + " " + Path.GetFileName(device) + (driver == null ? "" : " (" + driver + ")"),
                                    "Status", driver == null ? "Unknown" : "OK" });
                            }
                    break;
                case "win32_diskdrive":
                    foreach (string disk in Disks())
                    {
                        string modalias = Uevent("/sys/block/" + disk + "/device", "MODALIAS");
                        add(disk, null, new object[] { "DeviceID", "/dev/" + disk, "Name", "/dev/" + disk,
                            "Caption", (Sys("/sys/block/" + disk + "/device/model") ?? disk).Trim(),
                            "InterfaceType", modalias == null ? null : modalias.Split(':')[0].ToUpperInvariant() });
                    }
                    break;
                case "win32_diskpartition":
                    // A disk that carries its file system without a partition table is its own
                    // partition.
                    foreach (string disk in Disks())
                    {
                        string[] parts = Directory.GetDirectories("/sys/block/" + disk).Where(p => File.Exists(p + "/partition")).Select(Path.GetFileName).ToArray();
                        foreach (string part in parts.Length > 0 ? parts : new[] { disk })
                            add(part, "Win32_DiskDrive." + disk, new object[] { "DeviceID", "/dev/" + part, "Name", part });
                    }
                    break;
                case "win32_logicaldisk":
                    foreach (string line in File.ReadAllLines("/proc/mounts"))
                    {
                        string[] mount = line.Split(' ');
                        if (!mount[0].StartsWith("/dev/") || list.Exists(o => o.Key == mount[1]))
                            continue;
                        DriveInfo drive = new DriveInfo(mount[1]);
                        add(mount[1], "Win32_DiskPartition." + mount[0].Substring(5), new object[] { "Name", mount[1],
                            "Size", (ulong)drive.TotalSize, "FreeSpace", (ulong)drive.AvailableFreeSpace });
                    }
                    break;
                case "win32_computersystem":
                    add(Environment.MachineName, null, new object[] { "Name", Environment.MachineName, "TotalPhysicalMemory", MemInfo("MemTotal") * 1024 });
                    break;
                case "win32_operatingsystem":
                    add(Environment.MachineName, null, new object[] { "Name", Environment.OSVersion.ToString(), "FreePhysicalMemory", MemInfo("MemAvailable") });
                    break;
                case "win32_ntlogevent":
                    break;
                case "win32_process":
                    // The kernel's name of each process, as ps shows it.
                    foreach (string process in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
                    {
                        try
                        {
                            add(Path.GetFileName(process), null, new object[] { "Name", File.ReadAllText(process + "/comm").Trim(),
                                "ProcessId", uint.Parse(Path.GetFileName(process)) });
                        }
                        catch (IOException)
                        {
                            // it ended meanwhile
                        }
                    }
                    break;
                default:
                    throw new ArgumentException("Invalid class " + className);
            }
            return list;
        }

        /// <summary>The disks of the machine: block devices on a bus, not the kernel's virtual
        /// ones (loop, zram, ram).</summary>
        static IEnumerable<string> Disks()
        {
            return Directory.GetDirectories("/sys/block").Where(d => Directory.Exists(d + "/device")).Select(Path.GetFileName);
        }

        static string Sys(string path)
        {
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        /// <summary>A value of a device's uevent file, null when it has none.</summary>
        static string Uevent(string device, string name)
        {
            string uevent = Sys(device + "/uevent");
            Match value = uevent == null ? Match.Empty : Regex.Match(uevent, "^" + name + "=(.*)$", RegexOptions.Multiline);
            return value.Success ? value.Groups[1].Value : null;
        }

        /// <summary>A figure of /proc/meminfo, in KB.</summary>
        static ulong MemInfo(string name)
        {
            return ulong.Parse(Regex.Match(File.ReadAllText("/proc/meminfo"), "^" + name + ":\\s*(\\d+)", RegexOptions.Multiline).Groups[1].Value);
        }
    }
}
