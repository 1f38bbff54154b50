/*
 * Pairs a display title with an action to run; ToString returns the title and Execute calls the
 * stored delegate.
 */
using BRIVONOR.Smt.Server;
using BRIVONOR.ImageProcessing;

namespace BRIVONOR.Smt.Client
{
    public struct DiagnosticTest
    {
        private string mTitle;
        public delegate void TestDelegate();
        private TestDelegate mTest;

        public DiagnosticTest(string title, TestDelegate test)
        {
            mTitle = title;
            mTest = test;
        }

        /// <summary>
        /// A default-constructed instance has a null delegate, so Execute would throw.
        /// </summary>
        public void Execute() { mTest(); }
        public override string ToString() { return mTitle; }
    }
}
