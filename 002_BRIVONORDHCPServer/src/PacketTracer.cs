/*
 * Appends readable trace entries to Trace.log beside the executable. Start opens the file once in
 * append mode, letting other readers open it while it is being written. Trace writes packets or
 * log messages only while the file is open, and Stop closes it so a later Start can reopen it.
 * Failures to open or write are reported through Log at Error severity instead of being thrown.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;

using BRIVONOR.DHCPServer;

namespace BRIVONOR.DHCPServer
{
    class PacketTracer
    {
        /// <summary>
        /// Shared by all calls; null means tracing is off, so Trace does nothing until Start
        /// succeeds.
        /// </summary>
        private static FileStream m_TraceFile = null;

        public static void Start()
        {
            // A second Start while the file is open does nothing.
            if (m_TraceFile == null)
            {
                string path = Application.StartupPath + "\\Trace.log";

                try
                {
                    m_TraceFile = File.Open(path, FileMode.Append, FileAccess.Write, FileShare.Read);
                }
                catch (Exception e)
                {
                    string str = "Cannot open packet trace file" + Environment.NewLine;
                    str += "(" + e.Message + ")";
                    Log.WriteEntry(str, Log.Severity.Error);
                }
            }
        }

        public static void Stop()
        {
            if (m_TraceFile != null)
            {
                m_TraceFile.Close();
                m_TraceFile = null;
            }
        }

        /// <summary>
        /// Each entry is framed by dashed lines, with a local timestamp and the direction. A source
        /// other than Client or Server gets no direction line, and a null packet is recorded as "No
        /// packet...".
        /// </summary>
        public static void Trace(DHCPPacket packet, PacketSource source)
        {
            if (m_TraceFile != null)
            {
                string str = "--------------------------------------------------------------------------------" + Environment.NewLine;
                str += "Timestamp: " + DateTime.Now.ToLocalTime().ToString() + Environment.NewLine;
                switch (source)
                {
                    case PacketSource.Client:
                        str += "Direction: Client => Server" + Environment.NewLine;
                        break;
                    case PacketSource.Server:
                        str += "Direction: Server => Client" + Environment.NewLine;
                        break;
                }
                str += "--------------------------------------------------------------------------------" + Environment.NewLine;
                if (packet != null)
                {
                    str += packet.ToString() + Environment.NewLine;
                }
                else
                {
                    str += "No packet..." + Environment.NewLine;
                }

                // Encoded as ASCII, so characters outside that set become question marks; flushing
                // after each entry hands it to the file even if the program ends without Stop.
                byte[] traceData = Encoding.ASCII.GetBytes(str);

                try
                {
                    m_TraceFile.Write(traceData, 0, traceData.Length);
                    m_TraceFile.Flush();
                }
                catch (Exception e)
                {
                    str = "Cannot write to trace file" + Environment.NewLine;
                    str += "(" + e.Message + ")";
                    Log.WriteEntry(str, Log.Severity.Error);
                }
            }
        }

        /// <summary>
        /// Same framing and failure handling as the packet trace, with the severity name in front
        /// of the message, e.g. "Warning: ...".
        /// </summary>
        public static void Trace(string message, Log.Severity severity)
        {
            if (m_TraceFile != null)
            {
                string logEntry = "--------------------------------------------------------------------------------" + Environment.NewLine;
                logEntry += "Timestamp: " + DateTime.Now.ToLocalTime().ToString() + Environment.NewLine;
                logEntry += severity.ToString() + ": " + message + Environment.NewLine;
                logEntry += "--------------------------------------------------------------------------------" + Environment.NewLine;

                byte[] traceData = Encoding.ASCII.GetBytes(logEntry);

                try
                {
                    m_TraceFile.Write(traceData, 0, traceData.Length);
                    m_TraceFile.Flush();
                }
                catch (Exception e)
                {
                    logEntry = "Cannot write to trace file" + Environment.NewLine;
                    logEntry += "(" + e.Message + ")";
                    Log.WriteEntry(logEntry, Log.Severity.Error);
                }
            }
        }
    }
}
