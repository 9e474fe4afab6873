/*
 * Keeps the playing comments in one list guarded by a lock. Adding, removing and clearing each
 * change the list inside the lock and raise VisualDmItemsChanged after it, naming the items added
 * and removed. Raw DmItems are first wrapped as VisualDmItems, then take the same path as visual
 * items.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Torlatro.DmEngine;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// The comments of what is playing. New items pass through AddFilter before anyone hears of them;
    /// items may be added from any thread, and readers get a copy.
    /// </summary>
    public class VisualItemCollection
    {
        private readonly List<VisualDmItem> items = new List<VisualDmItem>();

        public Action<IEnumerable<VisualDmItem>> AddFilter { get; set; }

        public event EventHandler<DmItemChangedEventArgs> VisualDmItemsChanged;

        public ICollection<VisualDmItem> VisualDmItems
        {
            get
            {
                lock (items)
                {
                    // Readers enumerate the copy, so a change on another thread cannot break their
                    // loop.
                    return items.ToList();
                }
            }
        }

        public IEnumerable<VisualDmItem> AddDmItems(IEnumerable<DmItem> dmItems)
        {
            var added = dmItems.Select(d => new VisualDmItem(d)).ToList();
            AddVisualDmItems(added);
            return added;
        }

        public void AddVisualDmItems(IEnumerable<VisualDmItem> visualDmItems)
        {
            var added = visualDmItems.ToList();
            // The filter gets the very list that is then stored and announced, so an item it takes
            // out of it is neither kept nor reported; it runs on the caller's thread, outside the
            // lock.
            AddFilter?.Invoke(added);
            lock (items)
            {
                items.AddRange(added);
            }
            OnChanged(NotifyCollectionChangedAction.Add, added, new List<VisualDmItem>());
        }

        public void RemoveVisualDmItems(IEnumerable<VisualDmItem> visualDmItems)
        {
            var removed = visualDmItems.ToList();
            lock (items)
            {
                // Only items really present stay in the event's list: given A twice with one A
                // stored, the second Remove fails and A is reported once.
                removed.RemoveAll(r => !items.Remove(r));
            }
            OnChanged(NotifyCollectionChangedAction.Remove, new List<VisualDmItem>(), removed);
        }

        public void ClearVisualDmItems()
        {
            List<VisualDmItem> removed;
            lock (items)
            {
                // Copied before clearing so the Reset event can still name every removed item.
                removed = items.ToList();
                items.Clear();
            }
            OnChanged(NotifyCollectionChangedAction.Reset, new List<VisualDmItem>(), removed);
        }

        private void OnChanged(NotifyCollectionChangedAction action, List<VisualDmItem> added, List<VisualDmItem> removed)
        {
            VisualDmItemsChanged?.Invoke(this, new DmItemChangedEventArgs(action, added, removed));
        }
    }
}
