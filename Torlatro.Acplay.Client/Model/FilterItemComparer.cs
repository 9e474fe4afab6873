/*
 * Treats two filter items as equal only when both their filter text and their regex flag match, so
 * duplicates can be found in sets or lookups.
 */
using System;
using System.Collections.Generic;
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.Model
{
    public class FilterItemComparer : IEqualityComparer<FilterItem>
    {   
        public bool Equals(FilterItem x, FilterItem y)
        {
            return x.FilterString.Equals(y.FilterString) && x.IsRegex == y.IsRegex;
        }

        public int GetHashCode(FilterItem obj)
        {
            // The hash combines the same two fields that Equals compares, so equal items always
            // get equal hashes.
            return obj.FilterString.GetHashCode() ^ obj.IsRegex.GetHashCode();
        }
    }
}
