using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;

namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// The properties of one WMI object, copied so that it travels to a client by value. The
	/// related objects and the disk details are read through the object's path, which names the
	/// server it came from.
	/// </summary>
	[Serializable]
	public class WmiObject
	{
		#region constructors
		public WmiObject(ManagementBaseObject source)
		{
			foreach (PropertyData property in source.Properties)
				mProperties[property.Name] = property.Value;
			mPath = Convert.ToString(source.GetPropertyValue("__PATH"));
		}
		#endregion

		#region member variables
		readonly Dictionary<string, object> mProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
		readonly string mPath;

		const uint GENERIC_READ = 0x80000000, FILE_SHARE_READ = 1, FILE_SHARE_WRITE = 2, OPEN_EXISTING = 3;
		const uint IOCTL_DISK_GET_CACHE_INFORMATION = 0x000740D4;
		#endregion

		#region private method
		[StructLayout(LayoutKind.Sequential)]
		struct DISK_CACHE_INFORMATION
		{
			public byte ParametersSavable;
			public byte ReadCacheEnabled;
			public byte WriteCacheEnabled;
			public int ReadRetentionPriority;
			public int WriteRetentionPriority;
			public short DisablePrefetchTransferLength;
			public byte PrefetchScalar;
			public short Minimum;
			public short Maximum;
			public short MaximumBlocks;
		}

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);

		[DllImport("kernel32.dll", SetLastError = true)]
		static extern bool DeviceIoControl(IntPtr device, uint code, IntPtr input, int inputSize,
			out DISK_CACHE_INFORMATION output, int outputSize, out int returned, IntPtr overlapped);

		[DllImport("kernel32.dll")]
		static extern bool CloseHandle(IntPtr handle);
		#endregion

		#region public method
		/// <summary>A property's value, null when the object has no such property.</summary>
		public object this[string name]
		{
			get
			{
				object value;
				mProperties.TryGetValue(name, out value);
				return value;
			}
		}

		/// <summary>The objects of a class associated with this one.</summary>
		public WmiObject[] GetRelated(string relatedClass)
		{
			List<WmiObject> related = new List<WmiObject>();
			using (ManagementObject self = new ManagementObject(mPath))
				foreach (ManagementBaseObject other in self.GetRelated(relatedClass))
					related.Add(new WmiObject(other));
			return related.ToArray();
		}

		/// <summary>The first object of a class associated with this one, or null.</summary>
		public WmiObject GetOneRelated(string relatedClass)
		{
			WmiObject[] related = GetRelated(relatedClass);
			return related.Length > 0 ? related[0] : null;
		}

		/// <summary>Size and free space of a logical disk, in GB.</summary>
		public void GetDriveInfo(ref double size, ref double free)
		{
			size = Convert.ToDouble(this["Size"]) / (1024.0 * 1024.0 * 1024.0);
			free = Convert.ToDouble(this["FreeSpace"]) / (1024.0 * 1024.0 * 1024.0);
		}

		/// <summary>Whether the write cache of this disk drive (a Win32_DiskDrive, named by its
		/// DeviceID) is on.</summary>
		public bool IsWriteCacheEnabled()
		{
			IntPtr device = CreateFile((string)this["DeviceID"], GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, IntPtr.Zero, OPEN_EXISTING, 0, IntPtr.Zero);
			if (device == new IntPtr(-1))
				throw new System.ComponentModel.Win32Exception();
			try
			{
				DISK_CACHE_INFORMATION info;
				int returned;
				if (!DeviceIoControl(device, IOCTL_DISK_GET_CACHE_INFORMATION, IntPtr.Zero, 0, out info, Marshal.SizeOf(typeof(DISK_CACHE_INFORMATION)), out returned, IntPtr.Zero))
					throw new System.ComponentModel.Win32Exception();
				return info.WriteCacheEnabled != 0;
			}
			finally
			{
				CloseHandle(device);
			}
		}
		#endregion
	}
}
