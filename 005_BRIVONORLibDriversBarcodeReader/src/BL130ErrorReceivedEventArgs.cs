namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	/// <summary>
	/// Argument for error messages delivered by Keyence BL130.
	/// </summary>
	public class BL130ErrorReceivedEventArgs : BarcodeReaderErrorReceivedEventArgs
	{
		// Private member variables ------------------------------------------
		BL130ErrorCode mErrorCode;

		// Construction and destruction --------------------------------------
		/// <summary>
		/// Constructor of BL130ErrorReceivedEventArgs
		/// </summary>
		/// <param name="message"></param>
		/// <param name="errorCode"></param>
		public BL130ErrorReceivedEventArgs(string message, BL130ErrorCode errorCode) : 
			base(message)
		{
			// Adds the error code to the base message, so handlers can branch on the code rather
			// than parse text.
			mErrorCode = errorCode;
		}

		// Public member propperties -----------------------------------------
		public BL130ErrorCode ErrorCode { get { return mErrorCode; } }
	}
}
