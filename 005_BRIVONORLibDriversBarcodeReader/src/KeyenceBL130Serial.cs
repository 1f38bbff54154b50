/*
 * Drives a barcode reader over a serial port with line-based text commands and replies ended by
 * carriage return. A SerialPort is supplied through the constructor or the SerialPort property.
 * After that, Connect opens it, ReaderOn sends the start commands, and ReaderOff and Disconnect
 * stop and close it. Incoming bytes start a background loop that reads complete lines and sorts
 * each one through CreateEventArgs into a DataReceived or ErrorReceived event, dropping OK
 * acknowledgements. One lock object serialises every port access between the public calls and that
 * loop. Dispose detaches the handlers, switches the reader off, closes the port and releases it.
 */
using System;
using System.IO.Ports;
using System.Text;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	/// <summary>
	/// Categories for reader replies; several reply codes in CreateEventArgs map onto the same
	/// member.
	/// </summary>
	public enum BL130ErrorCode
	{
		LaserOrMotorOff,
		UndefinedCommand,
		InvalidFormat,
		FormatError,
		PartOfCommandMissing,
		ValueOutOfRange,
		ValidBarcodeNotSpecified,
		ArgumentFormatIncorrect,
		ROMAccessFailed,
		BatchSetFailed,
		DataExceedsSpecifiedLength,
		DeviceFailure,
		SerialPortError
	}

	public class KeyenceBL130Serial : IBarcodeReader, IDisposable
	{
		/// <summary>
		/// Leaves the port null, so CanConnect returns false and the other calls do nothing until a
		/// port is assigned through the SerialPort property.
		/// </summary>
		public KeyenceBL130Serial()
		{
			mLock = new Object();
			mSerialPort = null;
			mDisposed = false;
		}

		public KeyenceBL130Serial(SerialPort serialPort)
			: this()
		{
			this.mSerialPort = serialPort;
			// Commands and replies are framed by carriage return, so WriteLine appends it and
			// ReadLine splits on it.
			this.mSerialPort.NewLine = "\r";
			// A zero timeout makes ReadLine throw TimeoutException instead of waiting when no
			// complete line is buffered, which is how the read loop ends.
			this.mSerialPort.ReadTimeout = 0;
			this.mSerialPort.DataReceived += new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);
			this.mSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(EH_SerialPort_ErrorReceived);
		}

		~KeyenceBL130Serial()
		{
			// From the finalizer only the disposed flag is set; the port is not touched on this
			// path.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(Boolean disposing)
		{
			// Cleanup runs only on explicit disposal, only once, and only with a port present;
			// otherwise just the flag is set.
			if (disposing && !this.mDisposed && mSerialPort != null)
			{
				lock (mLock)
				{
					// Detach EventHandlers for Serial properties.
					mSerialPort.DataReceived -= new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);
					// Removing a newly created delegate works because delegates compare equal by
					// target and method.
					mSerialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(EH_SerialPort_ErrorReceived);

					// Terminate Serial Communication...
					this.ReaderOff();
					// ReaderOff must come before Disconnect because it writes only while the port
					// is open. Both run before mDisposed is set, so their disposed checks pass,
					// and re-entering mLock on the same thread is allowed.
					this.Disconnect();

					// ...and Release Serial Port.
					mSerialPort.Dispose();
					mSerialPort = null;
				}
			}

			this.mDisposed = true;
		}

		public SerialPort SerialPort
		{
			get
			{
				if (this.mDisposed)
				{
					throw new ObjectDisposedException("KeyenceBL130Serial");
				}

				return mSerialPort;
			}
			set
			{
				if (this.mDisposed)
				{
					throw new ObjectDisposedException("KeyenceBL130Serial");
				}

				// Swapping ports under the lock keeps the read loop and the commands from using a
				// port that is being closed.
				lock (mLock)
				{
					// Detach EventHandlers for Serial properties.
					if (mSerialPort != null)
					{
						mSerialPort.DataReceived -= new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);
						mSerialPort.ErrorReceived -= new SerialErrorReceivedEventHandler(EH_SerialPort_ErrorReceived);

						if (mSerialPort.IsOpen)
						{
							// The previous port is closed but not disposed here.
							mSerialPort.Close();
						}
					}

					// Only handlers are attached to the new port, so its NewLine and ReadTimeout
					// stay as the caller set them. A null value is accepted and leaves the reader
					// unable to connect.
					mSerialPort = value;

					if (mSerialPort != null)
					{
						mSerialPort.DataReceived += new SerialDataReceivedEventHandler(EH_SerialPort_DataReceived);
						mSerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(EH_SerialPort_ErrorReceived);
					}
				}
			}
		}

		public bool CanConnect()
		{
			if (this.mDisposed)
			{
				throw new ObjectDisposedException("KeyenceBL130Serial");
			}

			// True only means a port is assigned; the port is neither opened nor probed.
			return (mSerialPort != null);
		}

		public void Connect()
		{
			if (this.mDisposed)
			{
				throw new ObjectDisposedException("KeyenceBL130Serial");
			}

			lock (mLock)
			{
				// Calling Connect on a port that is already open does nothing.
				if (mSerialPort != null && !mSerialPort.IsOpen)
				{
					mSerialPort.Open();
				}
			}
		}

		public void Disconnect()
		{
			if (this.mDisposed)
			{
				throw new ObjectDisposedException("KeyenceBL130Serial");
			}

			lock (mLock)
			{
				if (mSerialPort != null && mSerialPort.IsOpen)
				{
					// Discard any existing data...
					mSerialPort.DiscardInBuffer();
					// Pending bytes in both directions are dropped before closing, so stale
					// replies are not read after a later Connect.
					mSerialPort.DiscardOutBuffer();

					// ...and close port.
					mSerialPort.Close();
				}
			}
		}

		public void ReaderOn()
		{
			if (this.mDisposed)
			{
				throw new ObjectDisposedException("KeyenceBL130Serial");
			}

			lock (mLock)
			{
				if (mSerialPort != null && mSerialPort.IsOpen)
				{
					// Commands are sent only on an open port; otherwise the call silently does
					// nothing.
					mSerialPort.WriteLine("MOTORON");
					// Waits 8000 ms after MOTORON before sending UNLOCK and LON, still holding
					// mLock, so the read loop and every other call on this instance stall for that
					// time.
					System.Threading.Thread.Sleep(8000);
					mSerialPort.WriteLine("UNLOCK");
					mSerialPort.WriteLine("LON");
				}
			}
		}

		public void ReaderOff()
		{
			if (this.mDisposed)
			{
				throw new ObjectDisposedException("KeyenceBL130Serial");
			}

			lock (mLock)
			{
				if (mSerialPort != null && mSerialPort.IsOpen)
				{
					// Unlike ReaderOn, only a single command is sent and the call returns at once.
					mSerialPort.WriteLine("MOTOROFF");
				}
			}
		}

		public event EventHandler<BarcodeReaderDataReceivedEventArgs> DataReceived;

		public event EventHandler<BarcodeReaderErrorReceivedEventArgs> ErrorReceived;

		private void EH_SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			// The message is built only when there is a subscriber; for example, SerialError.Frame
			// yields "Serial Port error: The hardware detected a framing error."
			if (ErrorReceived != null)
			{
				StringBuilder sb = new StringBuilder("Serial Port error: ");
				switch (e.EventType)
				{
					case SerialError.RXOver:
						sb.Append("An input buffer overflow has occurred. There is either no room in the input buffer, or a character was received after the end-of-file (EOF) character.");
						break;
					case SerialError.Overrun:
						sb.Append("A character-buffer overrun has occurred. The next character is lost.");
						break;
					case SerialError.RXParity:
						sb.Append("The hardware detected a parity error.");
						break;
					case SerialError.Frame:
						sb.Append("The hardware detected a framing error.");
						break;
					case SerialError.TXFull:
						sb.Append("The application tried to transmit a character, but the output buffer was full.");
						break;
					default:
						sb.Append(String.Format("Unknown serial port error: {0}", e.EventType));
						break;
				}

				this.ErrorReceived(this, new BarcodeReaderErrorReceivedEventArgs(sb.ToString()));
			}
		}

		private void EH_SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			SerialDataReceivedEventHandler eh = new SerialDataReceivedEventHandler(EH_SerialPort_DataReceivedAsync);
			// Runs the read loop through an asynchronous delegate call so the port's event thread
			// returns at once. Overlapping DataReceived events may start several loops, and mLock
			// keeps them from reading at the same moment.
			eh.BeginInvoke(sender, e, null, null);
		}

		private void EH_SerialPort_DataReceivedAsync(object sender, SerialDataReceivedEventArgs e)
		{
			SerialPort sp = (SerialPort)sender;

			String result;
			// Reads one line per pass until a timeout, an empty line, or a closed or missing port
			// ends the loop.
			while (true)
			{
				// Read next line.
				try
				{
					// Reset on each pass, so a closed port leaves the result empty and ends the
					// loop.
					result = String.Empty;
					lock (mLock)
					{
						if (sp != null && sp.IsOpen)
						{
							result = sp.ReadLine();
						}
					}
				}
				catch (TimeoutException)
				{
					// No full line is buffered, so the loop stops; a later DataReceived event
					// starts a new one.
					break;
				}

				// If no characters returned we are finished.
				if (result == String.Empty)
					return;

				// Trigger EventHandler.
				EventArgs args = CreateEventArgs(result);

				// Dispatch goes by runtime type; the null returned for an OK reply matches neither
				// branch, and the loop moves on to the next line.
				if (args is BarcodeReaderDataReceivedEventArgs)
				{
					if (DataReceived != null)
					{
						// Handlers run on the background thread outside mLock, so they may call
						// back into this instance.
						DataReceived(this, (BarcodeReaderDataReceivedEventArgs)args);
					}
				}
				else if (args is BarcodeReaderErrorReceivedEventArgs)
				{
					if (ErrorReceived != null)
					{
						ErrorReceived(this, (BarcodeReaderErrorReceivedEventArgs)args);
					}
				}
			}
		}

		/// <summary>
		/// Maps one reply line by exact, case-sensitive match. For example, "ERR03" becomes an
		/// error with ValueOutOfRange and "OK" becomes null. Any other text, such as a scanned code
		/// or an unlisted ERR number, becomes data.
		/// </summary>
		private static EventArgs CreateEventArgs(String result)
		{
			EventArgs args = null;

			switch (result)
			{
				case "NG":
					args = new BL130ErrorReceivedEventArgs(result + ": The laser is OFF, or the laser is ON while the motor is stopped.", BL130ErrorCode.LaserOrMotorOff);
					break;
				case "ERR00":
					args = new BL130ErrorReceivedEventArgs(result + ": Reader received undefined command.", BL130ErrorCode.UndefinedCommand);
					break;
				case "ERR01":
					args = new BL130ErrorReceivedEventArgs(result + ": Format error in command CODEm=n, MAXm=n, MINm=n, or MATCHm=n.", BL130ErrorCode.FormatError);
					break;
				case "ERR02":
					args = new BL130ErrorReceivedEventArgs(result + ": Part of the command is missing.", BL130ErrorCode.PartOfCommandMissing);
					break;
				case "ERR03":
					args = new BL130ErrorReceivedEventArgs(result + ": Value is out of range.", BL130ErrorCode.ValueOutOfRange);
					break;
				case "ERR04":
					args = new BL130ErrorReceivedEventArgs(result + ": Valid barcode is not specified.", BL130ErrorCode.ValidBarcodeNotSpecified);
					break;
				case "ERR05":
					args = new BL130ErrorReceivedEventArgs(result + ": Argument format is incorrect.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR07":
					args = new BL130ErrorReceivedEventArgs(result + ": Value must be either 0 or 1.", BL130ErrorCode.ValueOutOfRange);
					break;
				case "ERR08":
					args = new BL130ErrorReceivedEventArgs(result + ": Value is out of range.", BL130ErrorCode.ValueOutOfRange);
					break;
				case "ERR09":
					args = new BL130ErrorReceivedEventArgs(result + ": Value is out of range.", BL130ErrorCode.ValueOutOfRange);
					break;
				case "ERR10":
					args = new BL130ErrorReceivedEventArgs(result + ": Format of HEX specification command is incorrect.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR11":
					args = new BL130ErrorReceivedEventArgs(result + ": This command requires multiple-byte specification and does not accept 0 byte setting.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR12":
					args = new BL130ErrorReceivedEventArgs(result + ": Data for the command requiring multiple-byte specification is too long or short.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR13":
					args = new BL130ErrorReceivedEventArgs(result + ": Control characters 0x01 to 0x1f and 0x7f to 0xff cannot be specified for the command requiring multiple-byte specification.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR14":
					args = new BL130ErrorReceivedEventArgs(result + ": Reading from/writing to EEP-ROM failed.", BL130ErrorCode.ROMAccessFailed);
					break;
				case "ERR15":
					args = new BL130ErrorReceivedEventArgs(result + ": Reading from EEP-ROM failed.", BL130ErrorCode.ROMAccessFailed);
					break;
				case "ERR16":
					args = new BL130ErrorReceivedEventArgs(result + ": Reading settings failed.", BL130ErrorCode.ROMAccessFailed);
					break;
				case "ERR17":
					args = new BL130ErrorReceivedEventArgs(result + ": \\ is not followed by !, ?, or \\ in preset data.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR18":
					args = new BL130ErrorReceivedEventArgs(result + ": Three or more !'s exist in preset data.", BL130ErrorCode.ArgumentFormatIncorrect);
					break;
				case "ERR22":
					args = new BL130ErrorReceivedEventArgs(result + ": Reading a batch-set barcode failed.", BL130ErrorCode.BatchSetFailed);
					break;
				case "ERR23":
					args = new BL130ErrorReceivedEventArgs(result + ": The barcode is not a batch-set barcode.", BL130ErrorCode.BatchSetFailed);
					break;
				case "ERR28":
					args = new BL130ErrorReceivedEventArgs(result + ": Data exceeds the specified length for WA or RA command (992 bytes).", BL130ErrorCode.DataExceedsSpecifiedLength);
					break;
				case "ERR29":
					args = new BL130ErrorReceivedEventArgs(result + ": Response to WA or RA command exceeded 992 bytes.", BL130ErrorCode.DataExceedsSpecifiedLength);
					break;
				case "ERR30":
					args = new BL130ErrorReceivedEventArgs(result + ": The specified command cannot be used for WA or RA command.", BL130ErrorCode.InvalidFormat);
					break;
				case "ERR99":
					args = new BL130ErrorReceivedEventArgs(result + ": The BL-1300 Series may be faulty.", BL130ErrorCode.DeviceFailure);
					break;
				case "OK":
					args = null;
					break;
				default:
					args = new BarcodeReaderDataReceivedEventArgs(result);
					break;
			}

			return args;
		}

		/// <summary>
		/// Guards every access to mSerialPort, which the public calls, Dispose and the background
		/// read loop share.
		/// </summary>
		private object mLock;

		private SerialPort mSerialPort;
		/// <summary>
		/// Once set, CanConnect, Connect, Disconnect, ReaderOn, ReaderOff and the SerialPort
		/// property throw ObjectDisposedException.
		/// </summary>
		private bool mDisposed;
	}
}
