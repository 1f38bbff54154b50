using System;

namespace BRIVONOR.Lib.Report
{
	/// <summary>
	/// Represents the types of the ReportDefectEvents types.
	/// </summary>
	[Flags]
	public enum ReportDefectType
	{
		/// <summary>
		/// No Streak/Hazing/Barcode...
		/// </summary>
		None					= 0,
		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		Structure				= 1,
		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		Splash					= 2,
		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		Streak					= 4,
		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		Hazing					= 8,
		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		Barcode					= 0x10,
		/// <summary>
		/// ColourVariation and RepeatLengthMonitoring are bit flags like the rest; the dimension
		/// filter always passes RepeatLengthMonitoring defects.
		/// </summary>
		ColourVariation			= 0x20,
		RepeatLengthMonitoring	= 0x40,

		/// <summary>
		/// Streak/Hazing/Barcode...
		/// </summary>
		DataMatrix				= 0x80,
        /// <summary>
        /// Streak/Hazing/Barcode...
        /// </summary>
        Spectral                = 0x0100,
		/// <summary>
		/// A break of the print pattern; shown with read and expected text, as a barcode
		/// </summary>
		PatternBreak			= 0x0200,
		/// <summary>
		/// A defect the report gives as an image only
		/// </summary>
		ImageOnly				= 0x0400,
		/// <summary>
		/// Unknown, not specified
		/// </summary>
		Unknown					= 0x40000000
	}
}
