/*
 * Pairs a DialogContainer with an index so one slot of that container can be read or replaced
 * later through Block. The container must not be null, but the index is stored without any check.
 */
using System;

namespace BRIVONOR.Lib.Gui
{
    public class DialogPosition
    {
        DialogContainer mContainer;
        int mIndex;

        public DialogPosition(DialogContainer container, int index)
        {
            if (container == null)
                throw new ArgumentNullException("container");
            mContainer = container;
            mIndex = index;
        }

        public DialogContainer Container
        {
            get
            {
                return mContainer;
            }
        }

        public int Index
        {
            get
            {
                return mIndex;
            }
        }

        /// <summary>
        /// Each get and set goes straight to the container's indexer, so the result is whatever
        /// sits at that index at the moment of access, not when this object was built.
        /// </summary>
        public IDialogBlock Block
        {
            get
            {
                return mContainer[mIndex];
            }
            set
            {
                mContainer[mIndex] = value;
            }
        }
    }
}
