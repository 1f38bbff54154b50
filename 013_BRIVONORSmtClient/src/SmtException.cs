/*
 * Carries, with the message, the position of the device the error belongs to; Hsi passes the index
 * within its selected ICMs and a message ending in "on " or "from ".
 */
using System;

namespace BRIVONOR.Smt.Client
{
    public class SmtException : Exception
    {
        private int mIndex;

        public SmtException(int index, string message)
            : base(message)
        {
            mIndex = index;
        }

        public SmtException(int index, string message, Exception innerException)
            : base(message, innerException)
        {
            mIndex = index;
        }

        /// <summary>
        /// The position passed to the constructor, unchanged.
        /// </summary>
        public int Index { get { return mIndex; } }
    }
}
