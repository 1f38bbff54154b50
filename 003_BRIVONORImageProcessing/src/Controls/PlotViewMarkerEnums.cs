/*
 * Select a marker's axis and whether its positions are view fractions or source coordinates.
 */
namespace BRIVONOR.ImageProcessing.Controls
{
	public enum MarkerAxis { PositionAxis, ValueAxis }
	public enum MarkerCoordinateSystem { View, Source }

}
