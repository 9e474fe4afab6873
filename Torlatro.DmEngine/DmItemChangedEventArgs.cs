/*
 * Event data for a change to a set of VisualDmItems: the collection action plus the items added
 * and removed. Missing lists become empty ones, so handlers can loop over both without null
 * checks.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Torlatro.DmEngine
{
    public class DmItemChangedEventArgs : EventArgs
    {
        public DmItemChangedEventArgs(NotifyCollectionChangedAction action, List<VisualDmItem> newAddedDmItems = null, List<VisualDmItem> removedDmItems = null)
        {
            Action = action;
            NewAddedDmItems = newAddedDmItems ?? new List<VisualDmItem>();
            RemovedDmItems = removedDmItems ?? new List<VisualDmItem>();
        }

        public NotifyCollectionChangedAction Action { get; }

        public List<VisualDmItem> NewAddedDmItems { get; }

        public List<VisualDmItem> RemovedDmItems { get; }
    }
}
