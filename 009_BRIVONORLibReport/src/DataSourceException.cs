using System;

namespace BRIVONOR.Lib.Report
{
    /// <summary>
    /// Thrown if library cannot access the data file or has other intern error.
    /// </summary>
	public class DataSourceException : Exception
	{
		public DataSourceException() : base()
		{}

		public DataSourceException(string message) : base(message)
		{}

		public DataSourceException(string message, Exception innerException) : base(message, innerException)
		{}
	}
}
