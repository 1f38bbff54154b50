/*
 * Defines the exception the barcode reader drivers throw, with a message and optionally a wrapped
 * cause.
 */
using System;

namespace BRIVONOR.Lib.Drivers.BarcodeReader
{
	public class BarcodeReaderException : ApplicationException
	{
		public BarcodeReaderException(string message)
			: base(message)
		{
		}
		public BarcodeReaderException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
