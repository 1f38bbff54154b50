/*
 * Holds three X positions, an item height, and header, data and spacing dimensions as public
 * doubles, each zero until assigned.
 */
#region Imports


using PdfSharp.Drawing;

#endregion

namespace BRIVONOR.Lib.Export.Pdf
{
    internal class OverviewTableLayout
    {
        #region Attributes

        public double X1;
        public double X2;
        public double X3;
        public double ItemHeight;

        public double HeaderWidth;
        public double DataWidth;
        public double SpaceWidth;
        public double SpaceHeight;

        #endregion
    }
}
