using System.Collections.Generic;

namespace BRIVONOR.Lib.Gui.ApplicationCore
{
    /// <summary>
    /// Base for states that group changes into bit flags and raise StateChanged once per batch when
    /// BeginUpdate/EndUpdate bracket several changes.
    /// </summary>
    public abstract class State<T>
    {
        // private members
        private List<State<T>> mSubStates;
        /// <summary>
        /// True only between BeginUpdate and EndUpdate; nested updates are rejected rather than
        /// counted.
        /// </summary>
        private bool mUpdating;

        // protected members
        protected uint mChangedGroups;

        // constructor
        public State()
        {
            mSubStates = new List<State<T>>();
            mUpdating = false;
            mChangedGroups = 0;
        }

        // properties
        public ICollection<State<T>> SubStates { get { return mSubStates; } }

        // public methods
        public void BeginUpdate()
        {
            if(mUpdating)
                throw new System.InvalidOperationException("Another update is running at the moment. You probably forgot to finish the last update by calling EndUpdate().");

            mUpdating = true;
            // Starts each batch from no changes, so flags left over from an earlier change are not
            // reported again.
            mChangedGroups = 0;
        }

        public void EndUpdate()
        {
            if(!mUpdating)
                throw new System.InvalidOperationException("No update is running. Call BeginUpdate() to begin an update.");

            // Cleared before raising the event so a handler may start a new update without hitting
            // the running-update check.
            mUpdating = false;

            // An update with no MarkChanged calls raises no event; the flags are kept until the
            // next BeginUpdate.
            if(mChangedGroups != 0)
            {
                StateChangedEventArgs<T> e = CreateEventArgs();

                // reset the changed groups because they are handled by this event
                mChangedGroups = 0;
                OnStateChanged(e);
            }
        }

        // events
        public event System.EventHandler<StateChangedEventArgs<T>> StateChanged;

        protected abstract StateChangedEventArgs<T> CreateEventArgs();

        protected virtual void MarkChanged(uint flag)
        {
            // sets the new value
            mChangedGroups |= flag;

            // fire state changed event if no update is running
            if(!mUpdating)
            {
                // Each flag is ORed in, e.g. 0x1 then 0x4 gives 0x5, so one event reports every
                // group changed.
                OnStateChanged(CreateEventArgs());

                // reset the changed groups because they have been handled
                mChangedGroups = 0;
            }
        }

        protected virtual void OnStateChanged(StateChangedEventArgs<T> e)
        {
            // With no subscribers nothing is raised, but the caller still resets the changed
            // groups.
            if(StateChanged != null)
                StateChanged(this, e);
        }
    }
}
