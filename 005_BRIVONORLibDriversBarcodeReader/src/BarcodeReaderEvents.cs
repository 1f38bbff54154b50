using System;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	/// <summary>
	/// Carries an error text reported by a barcode reader to event subscribers. The message is
	/// stored as given, including null.
	/// </summary>
	public class BarcodeReaderErrorReceivedEventArgs : EventArgs
	{
		// Private member variables ------------------------------------------
		string mMessage;

		// Construction and destruction --------------------------------------
		/// <summary>
		/// Constructor of BarcodeReaderErrorReceivedEventArgs
		/// </summary>
		/// <param name="message"></param>
		public BarcodeReaderErrorReceivedEventArgs(string message)
		{
			mMessage = message;
		}

		// Public member propperties -----------------------------------------
		public string Message { get { return mMessage; } }
	}

	/// <summary>
	/// Carries the data a barcode reader has read to event subscribers; the text is passed on
	/// unchanged.
	/// </summary>
	public class BarcodeReaderDataReceivedEventArgs : EventArgs
	{
		// Private member variables ------------------------------------------
		string mData;

		// Construction and destruction --------------------------------------
		/// <summary>
		/// Constructor of BarcodeReaderDataReceivedEventArgs
		/// </summary>
		/// <param name="data"></param>
		public BarcodeReaderDataReceivedEventArgs(string data)
		{
			mData = data;
		}

		// Public member propperties -----------------------------------------
		public string Data { get { return mData; } }
	}
}
