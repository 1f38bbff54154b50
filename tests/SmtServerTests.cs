/*
 * Checks the server's SysInfo object over a .NET Remoting TCP channel. It covers file reading,
 * running commands with a timeout, registry reads and WMI-style queries answered from this Linux
 * machine's /proc. SmtServerFixture starts one server process for the test class through
 * IClassFixture and hands out proxies by object name. Its Dispose stops the server once the
 * class's tests are done.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using BRIVONOR.Smt.Server;
using Microsoft.Win32;
using Xunit;

namespace BRIVONOR.Tests
{
    /// <summary>Runs the SMT server on a loopback address, as a server PC would.</summary>
    public class SmtServerFixture : IDisposable
    {
        public readonly string Url = "tcp://127.0.0.2:18085";
        readonly Process mServer;

        public SmtServerFixture()
        {
            // A client channel may be registered only once per process; port 0 lets the system
            // choose a free port.
            if (ChannelServices.GetChannel("tcp") == null)
                ChannelServices.RegisterChannel(new TcpChannel(0), false);
            ProcessStartInfo start = new ProcessStartInfo("mono", "BRIVONOR.Smt.Server.exe 127.0.0.2 18085");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            mServer = Process.Start(start);
            // The server's first output line signals that it is listening, so no test calls it
            // earlier.
            mServer.StandardOutput.ReadLine();
        }

        public T Get<T>(string name)
        {
            // Activator.GetObject only builds a proxy; the first call on it goes over TCP to the
            // object at Url/name.
            return (T)Activator.GetObject(typeof(T), Url + "/" + name);
        }

        public void Dispose()
        {
            // Closing standard input makes the server exit; the wait is limited to 10 seconds.
            mServer.StandardInput.Close();
            mServer.WaitForExit(10000);
        }
    }

    public class SmtServerTests : IClassFixture<SmtServerFixture>
    {
        readonly SmtServerFixture mServer;

        public SmtServerTests(SmtServerFixture server)
        {
            mServer = server;
        }

        [Fact]
        public void SysInfoReadsFilesRunsCommandsAndReadsTheRegistry()
        {
            SysInfo sysInfo = mServer.Get<SysInfo>("Smt.SysInfo");
            string file = Path.Combine(Path.GetTempPath(), "smt-sysinfo.txt");
            File.WriteAllText(file, "frame grabber log");
            Assert.Equal("frame grabber log", System.Text.Encoding.ASCII.GetString(sysInfo.ReadFile(file)));
            // Output comes back when the command finishes in time; sleeping 5 s against a 200 ms
            // timeout, or a command that fails, gives null.
            Assert.Equal("hello" + Environment.NewLine, sysInfo.ExecuteCommand("echo", "hello", 5000, true));
            Assert.Null(sysInfo.ExecuteCommand("sleep", "5", 200, false));
            Assert.Null(sysInfo.ExecuteCommand("false", "", 5000, true));
            // Flush writes the value out so the separate server process can read it by its full
            // hive path.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BRIVONOR-Test"))
            {
                key.SetValue("ConfigFilePath", "/tmp/DHCP-Server-Config.xml");
                key.Flush();
            }
            Assert.Equal("/tmp/DHCP-Server-Config.xml", sysInfo.ReadRegistry(@"HKEY_CURRENT_USER\Software\BRIVONOR-Test", "ConfigFilePath"));
        }

        [Fact]
        public void WmiQueryAnswersFromThisMachine()
        {
            SysInfo sysInfo = mServer.Get<SysInfo>("Smt.SysInfo");
            WmiObject memory = Assert.Single(sysInfo.WmiQuery(@"\root\cimv2", "select TotalPhysicalMemory from Win32_ComputerSystem"));
            string total = System.Text.RegularExpressions.Regex.Match(File.ReadAllText("/proc/meminfo"), @"MemTotal:\s*(\d+)").Groups[1].Value;
            // /proc/meminfo gives MemTotal in kB, so times 1024 is the byte count the query
            // returns.
            Assert.Equal(ulong.Parse(total) * 1024, memory["TotalPhysicalMemory"]);
            WmiObject process = Assert.Single(sysInfo.WmiQuery(@"\root\cimv2", "select Name from Win32_Process where ProcessId=" + Process.GetCurrentProcess().Id));
            // The query names this test process by its Id, whose name /proc/self/comm holds.
            Assert.Equal(File.ReadAllText("/proc/self/comm").Trim(), process["Name"]);
            // The loopback interface is no Ethernet adapter, but has a connection name.
            WmiObject[] cards = sysInfo.WmiQuery(@"\root\cimv2", "select * from Win32_NetworkAdapter where AdapterType=\"Ethernet 802.3\" or NetConnectionID>\"\"");
            Assert.Contains(cards, card => "lo".Equals(card["NetConnectionID"]));
        }
    }
}
