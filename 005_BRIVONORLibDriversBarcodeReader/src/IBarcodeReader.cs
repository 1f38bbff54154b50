/*
 * Declares the supported reader kinds and a disposable reader contract: connect, switch reading on
 * or off, and raise data and error events.
 */
using System;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	public enum BarcodeReaderType
	{
		None,
		KeyenceBL130Serial
	}

	public interface IBarcodeReader : IDisposable
	{
		bool CanConnect();
		void Connect();
		void Disconnect();
		void ReaderOn();
		void ReaderOff();

		event EventHandler<BarcodeReaderDataReceivedEventArgs> DataReceived;

		event EventHandler<BarcodeReaderErrorReceivedEventArgs> ErrorReceived;
	}
}
