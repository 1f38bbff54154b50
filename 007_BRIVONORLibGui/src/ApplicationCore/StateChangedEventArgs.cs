using System;

namespace BRIVONOR.Lib.Gui.ApplicationCore
{
	/// <summary>
	/// Parameters passed to the StateChangedEventHandler delegate.
	/// </summary>
	/// <typeparam name="T">Type of the parameter which shall be passed along with this event.</typeparam>
	public class StateChangedEventArgs<T> : EventArgs
	{	
		#region Fields
		private T mChangedGroups;
		#endregion

		#region Construction
		/// <summary>
		/// Initializes a new instance of the StateChangedEventArgs class.
		/// </summary>
		/// <param name="groups">The state information.</param>
		public StateChangedEventArgs(T groups)
		{
			// The value is stored as given; null is not checked.
			mChangedGroups = groups;
		}
		#endregion

		#region Properties
		/// <summary>
		/// State information.
		/// </summary>
		public T ChangedGroups
		{
			get
			{
				return mChangedGroups;
			}
		}
		#endregion
	}
}
