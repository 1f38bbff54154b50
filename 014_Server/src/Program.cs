using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;

namespace BRIVONOR.Smt.Server
{
	/// <summary>
	/// Serves SysInfo, IcmCom and ImgAcq to SMT clients over a TCP channel on the address and
	/// port given (default 127.0.0.1:8085), as tcp://address:port/Smt.SysInfo, /Smt.IcmCom and
	/// /Smt.ImgAcq, until Ctrl-C or the end of the standard input.
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			string address = args.Length > 0 ? args[0] : "127.0.0.1";
			int port = args.Length > 1 ? int.Parse(args[1]) : 8085;

			Hashtable properties = new Hashtable();
			properties["name"] = "Smt";
			properties["port"] = port;
			properties["bindTo"] = address;
			properties["machineName"] = address;
			ChannelServices.RegisterChannel(new TcpChannel(properties, null, null), false);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(SysInfo), "Smt.SysInfo", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(IcmCom), "Smt.IcmCom", WellKnownObjectMode.Singleton);
			RemotingConfiguration.RegisterWellKnownServiceType(typeof(ImgAcq), "Smt.ImgAcq", WellKnownObjectMode.Singleton);
			Console.WriteLine("SMT server on tcp://{0}:{1}/Smt.SysInfo, Smt.IcmCom, Smt.ImgAcq", address, port);

			ManualResetEvent stop = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
			Thread input = new Thread(() => { while (Console.In.ReadLine() != null) { } stop.Set(); });
			input.IsBackground = true;
			input.Start();
			stop.WaitOne();
			return 0;
		}
	}
}
