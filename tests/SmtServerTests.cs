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
            if (ChannelServices.GetChannel("tcp") == null)
                ChannelServices.RegisterChannel(new TcpChannel(0), false);
            ProcessStartInfo start = new ProcessStartInfo("mono", "BRIVONOR.Smt.Server.exe 127.0.0.2 18085");
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            mServer = Process.Start(start);
            mServer.StandardOutput.ReadLine();
        }

        public T Get<T>(string name)
        {
            return (T)Activator.GetObject(typeof(T), Url + "/" + name);
        }

        public void Dispose()
        {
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

        static ushort[] Frame(params ushort[] words)
        {
            ushort[] frame = new ushort[words.Length + 1];
            words.CopyTo(frame, 0);
            frame[1] = (ushort)(frame.Length - 5);
            for (int i = 0; i < words.Length; i++)
                frame[frame.Length - 1] += frame[i];
            return frame;
        }

        [Fact]
        public void SysInfoReadsFilesRunsCommandsAndReadsTheRegistry()
        {
            SysInfo sysInfo = mServer.Get<SysInfo>("Smt.SysInfo");
            string file = Path.Combine(Path.GetTempPath(), "smt-sysinfo.txt");
            File.WriteAllText(file, "frame grabber log");
            Assert.Equal("frame grabber log", System.Text.Encoding.ASCII.GetString(sysInfo.ReadFile(file)));
            Assert.Equal("hello" + Environment.NewLine, sysInfo.ExecuteCommand("echo", "hello", 5000, true));
            Assert.Null(sysInfo.ExecuteCommand("sleep", "5", 200, false));
            Assert.Null(sysInfo.ExecuteCommand("false", "", 5000, true));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BRIVONOR-Test")) {
                key.SetValue("ConfigFilePath", "/tmp/DHCP-Server-Config.xml");
                key.Flush();
            }
            Assert.Equal("/tmp/DHCP-Server-Config.xml", sysInfo.ReadRegistry(@"HKEY_CURRENT_USER\Software\BRIVONOR-Test", "ConfigFilePath"));
        }

        [Fact]
        public void IcmKeepsTheSettingItIsSent()
        {
            IIcmCom icm = mServer.Get<IIcmCom>("Smt.IcmCom");
            Assert.Null(icm.SendCommand(Frame(0x504B, 0, 0, 0, 0)));
            Assert.True(icm.OpenSerialInterface(1));
            Assert.True(icm.IsOK);
            // MK: bright field LED group 0x343, LedCurrent (short tag 0x345) = 250
            ushort[] ack = icm.SendCommand(Frame(0x4D4B, 0, 0, 0, 0, 0x4B32, 0xA343, 2, 0x4345, 250));
            Assert.Equal(0x6D6B, ack[0]);
            ushort[] settings = icm.SendCommand(Frame(0x504B, 0, 0, 0, 0));
            Assert.Equal(0x706B, settings[0]);
            int at = Array.IndexOf(settings, (ushort)0xA343);
            Assert.Equal(new ushort[] { 0xA343, 2, 0x4345, 250 }, new ArraySegment<ushort>(settings, at, 4));
            ushort[] badChecksum = Frame(0x504B, 0, 0, 0, 0);
            badChecksum[5]++;
            Assert.Equal(0x6665, icm.SendCommand(badChecksum)[0]);
            icm.CloseSerialInterface();
            Assert.False(icm.IsOK);
        }

        [Fact]
        public void GrabberSnapsFramesOfTheSetSize()
        {
            IImgAcq grabber = mServer.Get<IImgAcq>("Smt.ImgAcq");
            Assert.Throws<InvalidOperationException>(() => grabber.OpenAcqHardware("X64-CL_Express_2", "smt.ccf"));
            grabber.OpenAcqHardware("X64-CL_Express_1", "smt.ccf");
            Assert.True(grabber.IsPixelClockPresent());
            Assert.NotEmpty(grabber.GetSerialNumber());
            grabber.SetImageSize(64, 10);
            byte[] frame = grabber.SnapImage(1000, 5);
            Assert.Equal(64 * 10 * 4, frame.Length);
            grabber.CloseAcqHardware();
        }
    }
}
