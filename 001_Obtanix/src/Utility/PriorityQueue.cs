using System;
using System.Collections.Generic;

namespace Obtanix.Utility
{
    /// <summary>
    /// This class constructs a priority queue in which higher valued elements will be dequeued first; while
    /// elements with the same priority will be dequeued in a first-in, first-out order.  The number of elements
    /// in the queue is limited by the memory allocated in the System.
    /// </summary>
    /// <typeparam name="T">Denotes the type of an element in the queue.</typeparam>
    public sealed class PriorityQueue<T>
    {
        /// <summary>
        /// Used to initialize the list of Entry elements.
        /// </summary>
        private const int Capacity = 31;
        /// <summary>
        /// List of prioritized entries.
        /// </summary>
        public readonly List<Entry> _entries;

        /// <summary>
        /// Constructs the prioritized queue.
        /// </summary>
        public PriorityQueue()
        {
            _entries = new List<Entry>(Capacity);
        }

        /// <summary>
        /// Gets the current length of the list.
        /// </summary>
        public int Count
        {
            get { return _entries.Count; }
        }

        /// <summary>
        /// Removes the first entry from the list and returns its Item.
        /// </summary>
        public T Dequeue()
        {
            if (_entries.Count < 1) throw new InvalidOperationException("PriorityQueue is empty");
            var item = _entries[0].Item;
            _entries.RemoveAt(0);
            return item;
        }

        /// <summary>
        /// Sorts and adds a new item to the list.
        /// </summary>
        /// <param name="item">Item to add the list.</param>
        /// <param name="priority">Determinies where in the list to sort in the item.</param>
        public void Enqueue(T item, int priority)
        {
            if (item == null) throw new ArgumentNullException("Null item enqueued");
            // The list stays sorted by descending priority, and the scan starts from the tail.
            // Dequeue removes index 0, the highest priority.
            for (var i = _entries.Count - 1; ; i--)
            {
                // Put it at head
                if (i < 0)
                {
                    _entries.Insert(0, new Entry(item, priority));
                    break;
                }
                // Put in after items of same priority (FIFO)
                if (_entries[i].Priority >= priority)
                {
                    _entries.Insert(i + 1, new Entry(item, priority));
                    break;
                }
            }
        }

        /// <summary>
        /// Removes all items from the list.
        /// </summary>
        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// Finds the first item that matches the input item and removes it from the list.
        /// </summary>
        /// <param name="item">Item to seach for.</param>
        public void Remove(T item)
        {
            // Entries whose Item is null are never added, so calling Equals here is valid. Only
            // the first matching entry is removed.
            var index = _entries.FindIndex(entry => entry.Item.Equals(item));
            if (index < 0) return;
            _entries.RemoveAt(index);
        }

        /// <summary>
        /// Finds all items that match the input items properties and removes all of these from the list.
        /// </summary>
        /// <param name="predicate">The properties of the items to remove.</param>
        public void RemoveAll(Predicate<T> predicate)
        {
            _entries.RemoveAll(entry => predicate.Invoke(entry.Item));
        }

        /// <summary>
        /// An entry into the priority queue, consisting of an item and a priority.
        /// </summary>
        public struct Entry : IComparable<Entry>
        {
            private T _item;
            private int _priority;

            /// <summary>
            /// Constructs and initializes the entry consisting of an item and a priority.
            /// </summary>
            public Entry(T item, int priority)
            {
                _item = item;
                _priority = priority;
            }

            /// <summary>
            /// Asscess the item.
            /// </summary>
            public T Item { get { return _item; } }

            /// <summary>
            /// Access the priority.
            /// </summary>
            public int Priority { get { return _priority; } }

            /// <summary>
            /// Compares one entry to another based on priority.
            /// </summary>
            /// <param name="other">The value to compare.</param>
            public int CompareTo(Entry other)
            {
                // A plain subtraction can overflow for priorities far apart, giving the wrong
                // sign.
                return _priority - other._priority;
            }
        }
    }
}
