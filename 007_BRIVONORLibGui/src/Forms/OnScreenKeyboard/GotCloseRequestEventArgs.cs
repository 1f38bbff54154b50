using System;

namespace BRIVONOR.Lib.Gui.Forms.OnScreenKeyboard
{
    /// <summary>
    /// Event arguments for the GotCloseRequest event.
    /// </summary>
	public class GotCloseRequestEventArgs : EventArgs
	{
        #region Member variables
        /// <summary>
        /// Set once in the constructor; the arguments cannot be changed by handlers.
        /// </summary>
        private KeyboardCloseReason mCloseReason;
        #endregion

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="reason">The close reason.</param>
		public GotCloseRequestEventArgs(KeyboardCloseReason reason)
		{
            mCloseReason = reason;
		}

        /// <summary>
        /// The reason why the close request has been generated.
        /// </summary>
        public KeyboardCloseReason Reason
        {
            get { return mCloseReason; }
        }
	}
}
