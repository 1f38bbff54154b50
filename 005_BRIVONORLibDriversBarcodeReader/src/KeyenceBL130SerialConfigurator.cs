using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Globalization;
using System.Xml;

using BRIVONOR.Lib.Xml;
using BRIVONOR.Lib.Basic.Logging;
using XmlTextReader = BRIVONOR.Lib.Xml.XmlTextReader;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	/// <summary>
	/// Detects the scanner's current line settings by probing, then writes the wanted settings into
	/// the scanner and onto the port. Probing state is static, so all instances share the last
	/// known good set.
	/// </summary>
	public class KeyenceBL130SerialConfigurator
	{
		// Private member variables ------------------------------------------
		private AutoResetEvent mSerialPortResponse;
		private static LogWriter sLog = LogSource.GetWriter(typeof(KeyenceBL130SerialConfigurator));
		private class SerialPortConfigSet {
			public int baudRate;
			public int dataBits;
			public StopBits stopBits;
			public Parity parity;
		}
		/// <summary>
		/// Probe order: the last known good set first (when one exists), then every parity, data
		/// bits, stop bits and baud combination, 3*2*2*9 = 36 sets.
		/// </summary>
		private static class ConfigSetCollection
		{
			static SerialPortConfigSet mLastKnownGood = null;
			static Parity[] mParities = new Parity[] { Parity.Even, Parity.None, Parity.Odd };
			static StopBits[] mStopBits = new StopBits[] { StopBits.One, StopBits.Two};
			static int[] mDataBits = new int[] {7,8};
			/// <summary>
			/// 9600 comes first so it is tried before the other rates within each parity/data/stop
			/// group. 31250 is never probed, though SetBaudRate accepts it.
			/// </summary>
			static int[] mBaudRate = new int[] {9600,600,1200,2400,4800,19200,38400,57600,115200};
			public static IEnumerable<SerialPortConfigSet> ConfigSet {
				get {
					// After LoadXml this is the set read from XML, not a set known to work; it is
					// tried before the full scan.
					if(mLastKnownGood != null) yield return mLastKnownGood;
					foreach(Parity parity in mParities)
						foreach (int dataBits in mDataBits)
							foreach(StopBits stopBits in mStopBits)
								foreach (int baudRate in mBaudRate) {
									// A fresh object per step, so a caller keeping a yielded set
									// never sees it change.
									SerialPortConfigSet set = new SerialPortConfigSet();
									set.parity = parity;
									set.dataBits = dataBits;
									set.stopBits = stopBits;
									set.baudRate = baudRate;
									yield return set;
								}
				}
			}
			public static SerialPortConfigSet LastKnownGood { get {return mLastKnownGood;} set { mLastKnownGood = value; } }
		}

		// Construction and destruction --------------------------------------
		/// <summary>
		/// Creates a configurator.
		/// </summary>
		public KeyenceBL130SerialConfigurator()
		{
			mSerialPortResponse = new AutoResetEvent(false);
		}

		// Public member functions -------------------------------------------
		/// <summary>
		/// The member function scans the specified configuration file for a Keyence BL130 configuration
		/// section and applies these settings to the BL130/serial port combination.
		/// </summary>
		/// <param name="configurationFilePath">
		/// This string argument contains the path of the configuration file that shall be scanned for
		/// a Keyence BL130 configuration section.
		/// </param>
		public void LoadXml(string configurationFilePath, SerialPort serialPort)
		{
			using (XmlTextReader xmlReader = new XmlTextReader(configurationFilePath))
			{
				// Only the first BarcodeReader element is checked; a type other than "Keyence
				// BL-1301" leaves the port untouched without error.
				xmlReader.ReadToFollowing("BarcodeReader");
				string barcodeReaderType = xmlReader.GetAttribute("type");
				if (barcodeReaderType == "Keyence BL-1301")
				{
					if (xmlReader.ReadToFollowing("RS232"))
					{
						string portName = xmlReader.GetAttribute("port");
						double readTimeout = 0.5;
						string[] serialPortNames = SerialPort.GetPortNames();
						bool isAvailable = false;
						foreach (string name in serialPortNames)
						{
							if (portName == name)
							{
								isAvailable = true;
								break;
							}
						}
						// An unknown port falls back to the first port the system lists. With no
						// ports at all the configured name is kept and opening fails later.
						if (isAvailable == false)
						{
							if (serialPortNames.GetLength(0) > 0)
							{
								sLog.Write(LogLevel.Error, "The configured serial port \"{0}\" is not available. Using \"{1}\" instead.", portName, serialPortNames[0]);
								portName = serialPortNames[0];
							}
							else
								sLog.Write(LogLevel.Error, "No serial ports found on this computer...");
						}

						// Fields missing from the XML stay at their defaults (0 baud, 0 data bits,
						// StopBits.None, Parity.None). These are written into the scanner as they
						// are, so a missing Baud makes SetBaudRate fail.
						SerialPortConfigSet serialPortConfig = new SerialPortConfigSet();
						xmlReader.ReadToDescendant();
						do
						{
							switch (xmlReader.Name)
							{
								// ReadTimeout is in seconds, e.g. 0.5 becomes 500 ms in Apply.
								case "ReadTimeout":
									MoveToText(xmlReader);
									readTimeout = xmlReader.ReadContentAsDouble();
									break;
								case "Baud":
									MoveToText(xmlReader);
									serialPortConfig.baudRate = xmlReader.ReadContentAsInt();
									break;
								case "DataBits":
									MoveToText(xmlReader);
									serialPortConfig.dataBits = xmlReader.ReadContentAsInt();
									break;
								case "StopBits":
									MoveToText(xmlReader);
									// Values other than 1 or 2 are ignored and leave the previous
									// value.
									switch (xmlReader.ReadContentAsInt())
									{
									case 1:
										serialPortConfig.stopBits = StopBits.One;
										break;
									case 2:
										serialPortConfig.stopBits = StopBits.Two;
										break;
									}
									break;
								case "Parity":
									MoveToText(xmlReader);
									switch (xmlReader.ReadContentAsString())
									{
										case "Odd":
											serialPortConfig.parity = Parity.Odd;
											break;
										case "Even":
											serialPortConfig.parity = Parity.Even;
											break;
										case "None":
											serialPortConfig.parity = Parity.None;
											break;
									}
									break;
							}
						} while (xmlReader.ReadToNextSibling());
						// Stores the XML values as the wanted settings. Apply later reads them
						// back from here, even after the probe has replaced the port's line
						// settings.
						ConfigSetCollection.LastKnownGood = serialPortConfig;
						Apply(serialPort, portName, readTimeout);
					}
				}
			}
		}

		public void SaveXml(string configurationFilePath, SerialPort serialPort)
		{
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			using (XmlWriter writer = XmlWriter.Create(configurationFilePath, settings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("BarcodeReader");
				writer.WriteAttributeString("type", "Keyence BL-1301");
				writer.WriteStartElement("Communication");
				writer.WriteAttributeString("interface", "RS232");
				writer.WriteStartElement("RS232");
				writer.WriteAttributeString("port", serialPort.PortName);
				double readTimeout = serialPort.ReadTimeout;
				// A negative timeout (e.g. SerialPort.InfiniteTimeout, -1) is written unscaled, so
				// it reads back as -1 s, which Apply treats as an infinite timeout.
				if (serialPort.ReadTimeout >= 0)
					readTimeout = serialPort.ReadTimeout/1000.0;
				writer.WriteElementString("ReadTimeout", readTimeout.ToString(CultureInfo.InvariantCulture));
				writer.WriteElementString("Baud", serialPort.BaudRate.ToString());
				writer.WriteElementString("DataBits", serialPort.DataBits.ToString());
				String stopBits;
				switch(serialPort.StopBits)
				{
					case StopBits.Two: stopBits = "2"; break;
					default: stopBits = "1"; break;
				}
				writer.WriteElementString("StopBits", stopBits);
				writer.WriteElementString("Parity", serialPort.Parity.ToString());

				writer.WriteEndDocument();

			}
		}

		/// <summary>
		/// The member function applies the serial port settings to the BL130/serial port combination.
		/// </summary>
		/// <param name="serialPort">Reference to the serial port instance to which the resulting settings will be applied.</param>
		/// <exception cref="IOException">If the serial port settings of the BL-130 cannot be determined.</exception>
		/// <exception cref="BarcodeReaderException">In case that any configuration attempt fails.</exception>
		private void Apply(SerialPort serialPort, string portName, double readTimeout)
		{
			// Close serial port if already opened:
			if (serialPort.IsOpen)
				serialPort.Close();

			// Set serial port name and chose some general defaults:
			serialPort.PortName = portName;
			// Milliseconds, e.g. 0.5 s -> 500.
			serialPort.ReadTimeout = readTimeout < 0 ? SerialPort.InfiniteTimeout : (int)(readTimeout*1000);
			serialPort.NewLine = "\r";	// This seems to be the only way to set this for Keyence.

			// Adopt the current configuration of the Keyence scanner:
			if (AdoptCurrentKeyenceConfiguration(serialPort, readTimeout))
			{
				// Copies the wanted settings from LastKnownGood. The port itself still runs at the
				// line settings the probe found, which the scanner currently speaks.
				SerialPortConfigSet settings = new SerialPortConfigSet();
				settings.baudRate = ConfigSetCollection.LastKnownGood.baudRate;
				settings.parity = ConfigSetCollection.LastKnownGood.parity;
				settings.stopBits = ConfigSetCollection.LastKnownGood.stopBits;
				settings.dataBits = ConfigSetCollection.LastKnownGood.dataBits;

				// Open the serial port:
				if (!serialPort.IsOpen)
					serialPort.Open();

				// Set Keyence BL130 configuration via SSET command:
				serialPort.WriteLine("SSET");
				// Each Set* writes scanner commands and returns false for a value the scanner has
				// no command for; that aborts before SAVE.
				try
				{
					// Apply serial port settings:
					serialPort.WriteLine("WP121");
					if (!SetBaudRate(serialPort, settings.baudRate))
					{
						string message = "Keyence BL130 serial configuration: Set baud rate failed.";
						sLog.Write(LogLevel.Error, message);
						throw new BarcodeReaderException(message);
					}
					if (!SetDataBits(serialPort, settings.dataBits))
					{
						string message = "Keyence BL130 serial configuration: Set data bits failed.";
						sLog.Write(LogLevel.Error, message);
						throw new BarcodeReaderException(message);
					}
					if (!SetParity(serialPort, settings.parity))
					{
						string message = "Keyence BL130 serial configuration: Set parity failed.";
						sLog.Write(LogLevel.Error, message);
						throw new BarcodeReaderException(message);
					}
					if (!SetStopBits(serialPort, settings.stopBits))
					{
						string message = "Keyence BL130 serial configuration: Set stop bits failed.";
						sLog.Write(LogLevel.Error, message);
						throw new BarcodeReaderException(message);
					}

					// Save configuration to BL130 scanner memory:
					serialPort.WriteLine("SAVE");
				}
				catch (Exception ex)
				{
					string message = "Exception while setting Keyence BL130 serial port configuration. Inner exception: " + ex.Message;
					sLog.Write(LogLevel.Error, message);
					throw new BarcodeReaderException("Exception while setting Keyence BL130 serial port configuration. See inner exception for more detail.", ex);
				}
				finally
				{
					// Send command to close communication mode:
					serialPort.WriteLine("SEND");
					// Close runs even on failure, so the port is left closed and the caller must
					// open it.
					serialPort.Close();
				}

				// Apply overall settings to serial port:
				serialPort.BaudRate = settings.baudRate;
				// The port is switched only after the scanner has been told the same values, so
				// both sides stay matched.
				serialPort.Parity = settings.parity;
				serialPort.StopBits = settings.stopBits;
				serialPort.DataBits = settings.dataBits;
			}
			else
			{
				string message = "Unable to determine Keyence BL-1301 serial settings!";
				sLog.Write(LogLevel.Error,message);
				throw new IOException(message);
			}
		}

		/// <summary>
		/// The member function tries to open the serial port using various serial port settings until
		/// it receives an answer from the Keyence BL-1301
		/// </summary>
		/// <param name="serialPort">Reference to the serial port to be scanned.</param>
		/// <param name="waitTimeout">Tells how long to wait until BL-1301 shall have answered; zero or negative value means 500 ms</param>
		/// <returns>True on success; or false in case of an error.</returns>
		private bool AdoptCurrentKeyenceConfiguration(SerialPort serialPort, double waitTimeout)
		{
			// Result value of this function:
			bool result = false;;

			// Make sure serial port is closed before changing event handler:
			if (serialPort.IsOpen)
				serialPort.Close();

			// Register serial port data received handler:
			serialPort.DataReceived += new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);

			// Each set is applied while the port is closed; the port is reopened for each try.
			foreach (SerialPortConfigSet settings in ConfigSetCollection.ConfigSet)
			{
				// Set serial port configurations:
				serialPort.BaudRate = settings.baudRate;
				serialPort.DataBits = settings.dataBits;
				serialPort.StopBits = settings.stopBits;
				serialPort.Parity = settings.parity;
				
				// Try to open serial port:
				try
				{
					serialPort.Open();
				}
				catch (Exception e)
				{
					sLog.Write(LogLevel.Error, "Unable to open serial port '{0}'. Exception message: {1}", serialPort.PortName, e.Message);
					serialPort.Close();
					// A failure to open means the port itself is unusable, so trying other line
					// settings is pointless.
					break;
				}

				// Discard all pending input bytes in serial port:
				serialPort.DiscardInBuffer();
				mSerialPortResponse.Reset();
				// Send "lock" command to scanner:
				// Sometimes the command is not received by BL130, so it is sent twice.
				serialPort.WriteLine("RLOCK");
				serialPort.WriteLine("RLOCK");

				// Wait for answer or timeout:
				int timeout = waitTimeout <= 0 ? 500 : (int)(waitTimeout * 1000);
				// Any received data counts as an answer, even a line that failed to read within
				// the timeout.
				if (mSerialPortResponse.WaitOne(timeout, false))
				{
					serialPort.Close();
					result = true;
					break;
				}
				else
				{
					serialPort.Close();
				}
			}

			// De-registration of handler:
			serialPort.DataReceived -= new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);

			// Return configuration state:
			return result;
		}

		// Private member functions ------------------------------------------
		private void EH_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Runs on a thread pool thread; it only signals the waiting probe loop.
			SerialPort serialPort = (SerialPort)sender;
			try
			{
				if (serialPort.IsOpen)
					serialPort.ReadLine();
			}
			catch(TimeoutException)
			{
				// Not a problem, because this happens due to garbage in receive buffer
			}
			mSerialPortResponse.Set();
		}

		private static bool SetStopBits(SerialPort serialPort, StopBits stopBits)
		{
			bool result = true;
			switch (stopBits)
			{
				case StopBits.One:
					serialPort.WriteLine("WP330");
					break;
				case StopBits.Two:
					serialPort.WriteLine("WP331");
					break;
				default:
					result = false;
					break;
			}
			return result;
		}

		/// <summary>
		/// Parity takes two commands when enabled: one to switch parity on, one to choose even or
		/// odd.
		/// </summary>
		private static bool SetParity(SerialPort serialPort, Parity parity)
		{
			bool result = true;
			switch (parity)
			{
				case Parity.Even:
					serialPort.WriteLine("WP311");
					serialPort.WriteLine("WP320");
					break;
				case Parity.Odd:
					serialPort.WriteLine("WP311");
					serialPort.WriteLine("WP321");
					break;
				case Parity.None:
					serialPort.WriteLine("WP310");
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		private static bool SetDataBits(SerialPort serialPort, int dataBits)
		{
			bool result = true;
			switch (dataBits)
			{
				case 7:
					serialPort.WriteLine("WP300");
					break;
				case 8:
					serialPort.WriteLine("WP301");
					break;
				default:
					result = false;
					break;
			}

			return result;
		}

		private static bool SetBaudRate(SerialPort serialPort, int baudRate)
		{
			bool result = true;
			switch (baudRate)
			{
				case 9600:
					serialPort.WriteLine("WP350");
					break;
				case 4800:
					serialPort.WriteLine("WP351");
					break;
				case 2400:
					serialPort.WriteLine("WP352");
					break;
				case 1200:
					serialPort.WriteLine("WP353");
					break;
				case 600:
					serialPort.WriteLine("WP354");
					break;
				case 38400:
					serialPort.WriteLine("WP355");
					break;
				case 31250:
					serialPort.WriteLine("WP356");
					break;
				case 19200:
					serialPort.WriteLine("WP357");
					break;
				case 57600:
					serialPort.WriteLine("WP358");
					break;
				case 115200:
					serialPort.WriteLine("WP359");
					break;
				default:
					result = false;
					break;

			}

			return result;
		}

		/// <summary>
		/// Advances until a text node, so ReadContentAs* reads the element's value. It stops at an
		/// end element, which covers empty elements.
		/// </summary>
		private bool MoveToText(XmlTextReader xmlReader){
			do
			{
				if (xmlReader.NodeType == XmlNodeType.EndElement)
					return false;
				if (xmlReader.NodeType == XmlNodeType.Text)
				return true;
			} while (xmlReader.Read());
			return false;
		}
	}
}
