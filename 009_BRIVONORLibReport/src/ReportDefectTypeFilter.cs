/*
 * Keeps defect events whose type shares a flag bit with the configured set, and lets every other
 * event through.
 */
namespace BRIVONOR.Lib.Report
{
    public class ReportDefectTypeFilter
        : ReportEventFilter
    {
        private ReportDefectType mDefectTypes;

        public ReportDefectTypeFilter(ReportDefectType types, bool active)
            : base(active)
        {
            mDefectTypes = types;
        }

        public ReportDefectType DefectTypes
        {
            get { return mDefectTypes; }
        }

        public override bool Matches(ReportEvent evnt)
        {
            if (!Active || evnt.Defect == null)
                return true;

            ReportDefectType aDefectType = evnt.Defect.DefectType;
            // DataMatrix is counted as Barcode and Spectral as ColourVariation before the bitwise
            // test, so a filter on Barcode also keeps DataMatrix defects.
            if (evnt.Defect.DefectType == ReportDefectType.DataMatrix)
                aDefectType = ReportDefectType.Barcode;
            if (evnt.Defect.DefectType == ReportDefectType.Spectral)
                aDefectType = ReportDefectType.ColourVariation;
            return ((aDefectType & DefectTypes) != 0);
        }

        /// <summary>
        /// Always false, so type filtering never closes defective ranges itself.
        /// </summary>
        public override bool FilterDefectiveRange()
        {
            return false;
        }


        public override string ToString()
        {
            return string.Format("Defect type filter: {0}", DefectTypes);
        }
    }
}
