/*
 * Holds a width/height pair for each EventInfo field and for a row label, plus single-line and
 * multi-line value heights, as mutable public fields for event table layout.
 */
#region Imports


using PdfSharp.Drawing;



#endregion

namespace BRIVONOR.Lib.Export.Pdf
{
    internal class EventTableLayout
    {
        #region Attributes

        public XSize DistanceFromJobStartSize;
        public XSize DistanceFromReelEndSize;
        public XSize RowLabelSize;
        public XSize TimeSize;
        public XSize LaneSize;
        public XSize DefectSize;
        public XSize SensitivitySize;
        public XSize DefectImageSize;
        public double ValueMultiLineHeight;
        public double ValueLineHeight;

        #endregion
    }
}
