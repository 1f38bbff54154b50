/*
 * Creates a barcode reader for the requested type and returns it at once, before it is ready to
 * use. For the serial Keyence type, a background thread loads the port settings from the
 * configuration file, waits one second, then gives the port to the reader and passes the reader to
 * the callback. A load failure is reported to the callback as a null reader plus the exception's
 * message. Any other type returns null.
 */
using System;
using System.Threading;
using System.IO.Ports;
using BRIVONOR.Lib.Basic.Logging;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	public static class BarcodeReaderFactory
	{
		public delegate void ConnectionConfiguredDelegate(IBarcodeReader barcodeReader, string errorMessage);

		public static IBarcodeReader CreateBarcodeReader(BarcodeReaderType type, string configFile, ConnectionConfiguredDelegate connectionConfigured)
		{
			KeyenceBL130Serial reader = null;
			Thread readConfigurationThread;
			switch (type)
			{
				case BarcodeReaderType.KeyenceBL130Serial:
					SerialPort serialPort = new SerialPort();
					BRIVONOR.SerialLine.DataReceivedPump.Start(serialPort);
					KeyenceBL130SerialConfigurator mKeyenceConfigurator = new KeyenceBL130SerialConfigurator();
					reader = new KeyenceBL130Serial();
					readConfigurationThread = new Thread(delegate()
					{
						try
						{
							mKeyenceConfigurator.LoadXml(configFile, serialPort);
						}
						catch (Exception e)
						{
							if (connectionConfigured != null)
							{
								connectionConfigured(null, e.Message);
								return;
							}
						}
						Thread.Sleep(1000);
						
                                                try 
                                                { 
							reader.SerialPort = serialPort; 
                                                        if (connectionConfigured != null)
                                                                connectionConfigured(reader, "");
                                                } catch (ObjectDisposedException){}
						});
					readConfigurationThread.Start();
					break;
				case BarcodeReaderType.None:
				default:
					reader = null;
					break;
			}
			// The reader returned here has no SerialPort until the background thread attaches it.
			return reader;
		}
	}
}
