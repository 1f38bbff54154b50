/*
 * Describes one lane by its number and its left and right edges, all freely settable and not
 * checked against each other.
 */
namespace BRIVONOR.Lib.Report
{
    public class ReportLane
    {
        private int mLaneNumber;
        private double mLeft;
        private double mRight;

        public ReportLane(int number, double left, double right)
        {
            mLaneNumber = number;
            mLeft = left;
            mRight = right;
        }

        public int LaneNumber
        {
            get { return mLaneNumber; }
            set { mLaneNumber = value; }
        }

        public double Left
        {
            get { return mLeft; }
            set { mLeft = value; }
        }

        public double Right
        {
            get { return mRight; }
            set { mRight = value; }
        }

        public override string ToString()
        {
            // Numbers use the current culture; for example, lane 2 from 0.1 to 0.35 gives "Lane 2:
            // 0.1m..0.35m" where the decimal separator is a dot.
            return string.Format("Lane {0}: {1}m..{2}m", LaneNumber, Left, Right);
        }
    }
}
