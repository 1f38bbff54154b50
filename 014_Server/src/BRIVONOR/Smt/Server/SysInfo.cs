using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using Microsoft.Win32;

namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// System information of the PC it runs on, for a remote client: WMI queries, files, commands
	/// and registry values.
	/// </summary>
	public class SysInfo : MarshalByRefObject
	{
		#region member variables
		string mName;
		#endregion

		#region public method
		public virtual string Name { set { mName = value; } get { return mName; } }

		/// <summary>The objects a WQL query returns, with all their properties.</summary>
		public virtual WmiObject[] WmiQuery(string scope, string query)
		{
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(scope), new ObjectQuery(query)))
			using (ManagementObjectCollection results = searcher.Get())
			{
				WmiObject[] objects = new WmiObject[results.Count];
				int i = 0;
				foreach (ManagementBaseObject result in results)
					objects[i++] = new WmiObject(result);
				return objects;
			}
		}

		public virtual byte[] ReadFile(string path)
		{
			return File.ReadAllBytes(path);
		}

		/// <summary>
		/// Runs a program and returns what it wrote to its output and error streams; null when it
		/// did not end within timeoutMs (it is then ended) or, with failOnExitCode, ended with an
		/// exit code other than 0.
		/// </summary>
		public virtual string ExecuteCommand(string command, string args, int timeoutMs, bool failOnExitCode)
		{
			ProcessStartInfo start = new ProcessStartInfo(command, args);
			start.UseShellExecute = false;
			start.CreateNoWindow = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			StringBuilder output = new StringBuilder();
			using (Process process = new Process())
			{
				process.StartInfo = start;
				process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				process.ErrorDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				if (!process.WaitForExit(timeoutMs))
				{
					process.Kill();
					return null;
				}
				process.WaitForExit();
				if (failOnExitCode && process.ExitCode != 0)
					return null;
				lock (output)
					return output.ToString();
			}
		}

		/// <summary>A registry value as text, empty when the key or value does not exist (the
		/// client falls back to its default then).</summary>
		public virtual string ReadRegistry(string key, string value)
		{
			object data = Registry.GetValue(key, value, null);
			return data == null ? "" : data.ToString();
		}
		#endregion
	}
}
