using System;
using System.Collections;
using System.Collections.Generic;

namespace BRIVONOR.Lib.Collections
{
    public class ItemInsertedArgs<T> : EventArgs
    {
        public ItemInsertedArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; private set; }
        public int Index { get; private set; }
    }

    /// <summary>
    /// Raised while the item is still in the list, at Index.
    /// </summary>
    public class ItemRemovingArgs<T> : EventArgs
    {
        public ItemRemovingArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; private set; }
        public int Index { get; private set; }
    }

    /// <summary>
    /// Raised after the item has left the list.
    /// </summary>
    public class ItemRemovedArgs<T> : EventArgs
    {
        public ItemRemovedArgs(T item, int index)
        {
            Item = item;
            Index = index;
        }

        public T Item { get; private set; }
        public int Index { get; private set; }
    }

    /// <summary>
    /// A list that tells its owner of every change: ItemInserted after an item came in, ItemRemoving
    /// before and ItemRemoved after an item leaves, Clearing before the list is emptied. Replacing
    /// an item counts as removing the old one and inserting the new one.
    /// </summary>
    public class NotificationList<T> : IList<T>
    {
        private readonly List<T> mItems = new List<T>();

        public event EventHandler<ItemInsertedArgs<T>> ItemInserted;
        public event EventHandler<ItemRemovingArgs<T>> ItemRemoving;
        public event EventHandler<ItemRemovedArgs<T>> ItemRemoved;
        public event EventHandler Clearing;

        public T this[int index]
        {
            get { return mItems[index]; }
            set
            {
                RemoveAt(index);
                Insert(index, value);
            }
        }

        public int Count
        {
            get { return mItems.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(T item)
        {
            Insert(mItems.Count, item);
        }

        public void Insert(int index, T item)
        {
            mItems.Insert(index, item);
            if (ItemInserted != null)
                ItemInserted(this, new ItemInsertedArgs<T>(item, index));
        }

        public bool Remove(T item)
        {
            int index = mItems.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T item = mItems[index];
            if (ItemRemoving != null)
                ItemRemoving(this, new ItemRemovingArgs<T>(item, index));
            mItems.RemoveAt(index);
            if (ItemRemoved != null)
                ItemRemoved(this, new ItemRemovedArgs<T>(item, index));
        }

        public void Clear()
        {
            if (Clearing != null)
                Clearing(this, EventArgs.Empty);
            mItems.Clear();
        }

        public int IndexOf(T item)
        {
            return mItems.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return mItems.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            mItems.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return mItems.GetEnumerator();
        }
    }
}
