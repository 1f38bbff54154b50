// Stand-in for the event thread of the Windows serial driver, which Mono lacks: Mono never
// raises SerialPort.DataReceived. Started once for a port, it watches the port while it is open
// and raises DataReceived through the port's own OnDataReceived whenever received bytes wait in
// its buffer, as the driver raises it on arriving characters. On .NET it does nothing.
using System;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace BRIVONOR.SerialLine
{
    public static class DataReceivedPump
    {
        public static void Start(SerialPort port)
        {
            MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived",
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
            if (Type.GetType("Mono.Runtime") == null || raise == null)
            {
                return;
            }

            bool disposed = false;
            port.Disposed += delegate { disposed = true; };
            Thread pump = new Thread(delegate()
            {
                int seen = 0;
                while (!disposed)
                {
                    int waiting = 0;
                    try
                    {
                        waiting = port.IsOpen ? port.BytesToRead : 0;
                        // Raised again only when the buffer has changed since, so a handler that
                        // is still reading is not called twice for the same bytes.
                        if (waiting > 0 && waiting != seen)
                        {
                            raise.Invoke(port, new object[] { null });
                        }
                    }
                    catch (Exception)
                    {
                        // The port was closed while it was read.
                    }
                    seen = waiting;
                    Thread.Sleep(20);
                }
            });
            pump.IsBackground = true;
            pump.Start();
        }
    }
}
