/*
 * Keeps defect events whose position in the repeat lies inside a rectangle. Non-defect events
 * pass, and so do all events while the filter is inactive.
 */
using System.Drawing;

namespace BRIVONOR.Lib.Report
{
    public class ReportPositionFilter
        : ReportEventFilter
    {
        private Rectangle mPositionInRepeat;

        public ReportPositionFilter(Rectangle position, bool active)
            : base(active)
        {
            mPositionInRepeat = position;
        }

        public Rectangle PositionInRepeat
        {
            get { return mPositionInRepeat; }
        }

        public override bool Matches(ReportEvent evnt)
        {
            if (!Active || evnt.Defect == null)
                return true;

            Point position = evnt.Defect.PositionInRepeat;
            Rectangle region = PositionInRepeat;

            // Both edges are inclusive, and Right and Bottom are X+Width and Y+Height. So
            // Rectangle(10, 20, 5, 5) accepts X from 10 to 15 and Y from 20 to 25.
            return (position.X >= region.Left && position.X <= region.Right && position.Y >= region.Top && position.Y <= region.Bottom);
        }

        public override bool FilterDefectiveRange()
        {
            return false;
        }


        public override string ToString()
        {
            return string.Format("Position filter: {0}", PositionInRepeat.ToString());
        }
    }
}
