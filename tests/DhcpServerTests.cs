/*
 * The first test sets up two Linux network namespaces with the example netns.sh script and starts
 * the DHCP server under mono in one of them. It then drives a Python client from the other
 * namespace and checks offers, acknowledgements, a refusal, a release and an exhausted pool, as
 * well as lines the server logs. Running ip netns needs the rights to create and enter namespaces.
 * The second test loads the shipped configuration, saves it, reloads it and checks the typed
 * values. It also checks that a bad behaviour flag is refused and that a server without
 * LeaseDuration still configures.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using BRIVONOR.DHCPServer;
using Xunit;

namespace BRIVONOR.Tests
{
    public class DhcpServerTests
    {
        /// <summary>
        /// The path goes up four folders from the test binary's folder; the examples and the
        /// server's shipped configuration are found from there.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        static readonly string Examples = Path.Combine(Root, "examples", "DHCPServer");

        static string WriteConfig(string name, string serverElements)
        {
            string path = Path.Combine(Path.GetTempPath(), name + ".xml");
            // The name chooses the temporary file, so each test's configuration gets its own file.
            File.WriteAllText(path, "<?xml version=\"1.0\"?>\n<DHCP_Server_Configuration>\n  <Server>\n" + serverElements + "  </Server>\n</DHCP_Server_Configuration>\n");
            return path;
        }

        static string Shell(string command)
        {
            // The command is placed inside double quotes after -c, so it must not contain a double
            // quote itself.
            ProcessStartInfo start = new ProcessStartInfo("bash", "-c \"" + command + "\"");
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        static string Client(string mac, string messages)
        {
            return Shell("ip netns exec brv-dhcp-cli python3 " + Path.Combine(Examples, "dhcp_client.py") + " 10.77.0.1 " + mac + " " + messages);
        }

        [Fact]
        public void ServerAnswersClientInOtherNamespace()
        {
            string config = WriteConfig("dhcp-exchange",
                "<Authority>true</Authority><Interface>10.77.0.1</Interface><LeaseDuration>01:00:00</LeaseDuration>" +
                "<Range from=\"10.77.0.100\" to=\"10.77.0.101\" /><SubnetMask>255.255.255.0</SubnetMask>" +
                "<DNS>10.77.0.53</DNS><Router>10.77.0.254</Router>\n");
            Shell(Path.Combine(Examples, "netns.sh") + " up");
            ProcessStartInfo start = new ProcessStartInfo("ip", "netns exec brv-dhcp-srv mono BRIVONOR.DHCPServer.exe " + config);
            start.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            start.UseShellExecute = false;
            // The server's input is redirected so the finally block can close it before waiting
            // for the server to exit.
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            Process server = Process.Start(start);
            string log = "";
            try
            {
                string line;
                // The test waits for this line so no client sends before the server's socket
                // exists; the lines before it are kept for the log checks.
                while ((line = server.StandardOutput.ReadLine()) != null && !line.Contains("Server socket created"))
                    log += line + "\n";
                // The assertions read the first, second and fourth output lines as the answers to
                // discover, request and inform; the garbage message is checked in the server log.
                string first = Client("02:00:00:00:00:01", "discover request 10.77.0.100 garbage inform 10.77.0.250");
                string[] answers = first.Trim().Split('\n');
                Assert.Contains("\"type\": \"OFFER\"", answers[0]);
                Assert.Contains("\"yiaddr\": \"10.77.0.100\"", answers[0]);
                Assert.Contains("\"mask\": \"255.255.255.0\"", answers[0]);
                Assert.Contains("\"router\": [\"10.77.0.254\"]", answers[0]);
                Assert.Contains("\"dns\": [\"10.77.0.53\"]", answers[0]);
                Assert.Contains("\"lease\": 3299", answers[0]);
                Assert.Contains("\"type\": \"ACK\", \"server\": \"10.77.0.1\"", answers[1]);
                Assert.Contains("\"type\": \"ACK\"", answers[3]);
                // A client without a lease asking for an address outside the range
                Assert.Contains("\"type\": \"NAK\"", Client("02:00:00:00:00:09", "request 10.77.0.7"));

                // The range holds only .100 and .101. Client 01 holds .100, so client 02 gets
                // .101; after 01 releases .100, client 03 gets it.
                Assert.Contains("\"yiaddr\": \"10.77.0.101\"", Client("02:00:00:00:00:02", "discover"));
                Client("02:00:00:00:00:01", "release 10.77.0.100");
                Assert.Contains("\"yiaddr\": \"10.77.0.100\"", Client("02:00:00:00:00:03", "discover"));
                // The pool is used up: a new client gets no offer, a known one still does.
                Assert.DoesNotContain("OFFER", Client("02:00:00:00:00:04", "discover"));
                Assert.Contains("\"yiaddr\": \"10.77.0.101\"", Client("02:00:00:00:00:02", "discover"));
            }
            finally
            {
                server.StandardInput.Close();
                log += server.StandardOutput.ReadToEnd();
                server.WaitForExit();
                Shell(Path.Combine(Examples, "netns.sh") + " down");
                // These run after the server has exited and its output has been read to the end.
                Assert.Contains("Dropped a malformed datagram", log);
                Assert.Contains("gets no lease", log);
            }
        }

        [Fact]
        public void ConfigurationRoundTripsAndRefusesErrors()
        {
            DHCPServer.DHCPServer.Configuration conf = new DHCPServer.DHCPServer.Configuration();
            conf.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "002_BRIVONORDHCPServer", "DHCP-Server-Config.xml"));
            string saved = Path.Combine(Path.GetTempPath(), "dhcp-saved-config.xml");
            conf.Save(saved);
            DHCPServer.DHCPServer.Configuration again = new DHCPServer.DHCPServer.Configuration();
            again.Load(saved);
            DHCPServer.DHCPServer.Configuration.Server server = again.Servers[0];
            // The indexer, keyed by Cfg, gives typed values: an IPAddress, a TimeSpan and a list
            // of addresses.
            Assert.Equal(IPAddress.Parse("10.77.0.1"), server[DHCPServer.DHCPServer.Cfg.ServerIpAddress]);
            Assert.Equal(TimeSpan.FromHours(1), server[DHCPServer.DHCPServer.Cfg.LeaseDuration]);
            Assert.Equal(new List<IPAddress> { IPAddress.Parse("10.77.0.254") }, server[DHCPServer.DHCPServer.Cfg.Routers]);

            SerializationException unknown = Assert.Throws<SerializationException>(() =>
                conf.Load(WriteConfig("dhcp-behaviour", "<Behaviour>Sometimes</Behaviour>\n")));
            Assert.Contains("Invalid behaviour flag", unknown.Message);

            // LeaseDuration is optional like the other server settings.
            conf.Load(WriteConfig("dhcp-no-lease", "<Interface>10.77.0.1</Interface>\n"));
            // The test passes as long as Configure throws nothing for a server that sets only its
            // Interface.
            new DHCPServer.DHCPServer().Configure(conf);
        }
    }
}
