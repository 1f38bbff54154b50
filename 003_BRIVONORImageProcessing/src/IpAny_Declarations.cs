/*
 * Enumerations for correlation kinds and their normalization, and pixel types numbered by byte
 * size.
 */
using System;

namespace BRIVONOR.ImageProcessing
{
	public enum CorrType { CrossCorrDC, CrossCorrAC, SumAbsDiff, SumSquareDiff }
	public enum CorrNorm { None, OverlapLength, SignalIntensity }
	public enum PixelType { Byte = 1, Float = 4 }
}
