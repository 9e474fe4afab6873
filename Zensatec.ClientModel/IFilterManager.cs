/*
 * Holds custom filters as an observable collection, fetches the official filter (manual defaults
 * to false), and applies and saves filters over comments. Raises FilterChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Torlatro.DmEngine;

namespace Zensatec.ClientModel
{
    public interface IFilterManager
    {
        ObservableCollection<FilterItem> CustomFilterCollection { get; }

        Task GetOfficialFilter(bool manual = false);

        bool LoopDayReached(DateTime now);

        Task ApplyFilterAndSave(IEnumerable<VisualDmItem> dmItems);

        event EventHandler FilterChanged;

        /// <summary>
        /// Turns filtering of one TextMode on or off over the given comments.
        /// </summary>
        Task SetTextModeFilter(IEnumerable<VisualDmItem> dmItems, TextMode mode, bool enabled);
    }
}
