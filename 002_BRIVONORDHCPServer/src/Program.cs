using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BRIVONOR.DHCPServer
{
    /// <summary>
    /// Starts the server with the configuration file given as the argument, else the one beside
    /// the exe, and runs it until Ctrl-C or the end of the standard input.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string configPath = args.Length > 0 ? args[0] : Path.Combine(Application.StartupPath, "DHCP-Server-Config.xml");
            Log.LogWritten += (message, severity) => Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} {1}: {2}", DateTime.Now, severity, message);

            DHCPServer.Configuration conf = new DHCPServer.Configuration();
            DHCPServer server = new DHCPServer();
            try
            {
                conf.Load(configPath);
                server.Configure(conf);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            server.Start();

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); });
            input.IsBackground = true;
            input.Start();
            stop.WaitOne();

            server.Stop();
            return 0;
        }
    }
}
