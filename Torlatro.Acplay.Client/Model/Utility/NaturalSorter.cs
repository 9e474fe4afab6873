/*
 * Sorts strings so that runs of digits compare by numeric value, not character by character. Each
 * string has its spaces removed and is split into text and digit pieces. Digit pieces become
 * BigInteger values, and the sequence comparer then compares the piece lists one position at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;

namespace Torlatro.Acplay.Client.Model.Utility
{
    class NaturalSequenceComparer<T> : IComparer<IEnumerable<T>>
    {
        IComparer<T> comparer;

        public NaturalSequenceComparer()
        {
            this.comparer = Comparer<T>.Default;
        }

        public NaturalSequenceComparer(IComparer<T> comparer)
        {
            this.comparer = comparer;
        }

        /// <summary>
        /// Walks both sequences in step and returns at the first unequal pair. A sequence that runs
        /// out first sorts before the other.
        /// </summary>
        public int Compare(IEnumerable<T> x, IEnumerable<T> y)
        {
            using (var xEnum = x.GetEnumerator())
            using (var yEnum = y.GetEnumerator())
                while (true)
                {
                    var xHasNext = xEnum.MoveNext();
                    var yHasNext = yEnum.MoveNext();
                    if (!xHasNext && !yHasNext)
                        return 0;
                    if (!xHasNext)
                        return -1;
                    if (!yHasNext)
                        return 1;
                    int result = comparer.Compare(xEnum.Current, yEnum.Current);
                    if (result != 0)
                        return result;
                }
        }
    }
}

namespace Torlatro.Acplay.Client.Model.Utility
{
    static class NaturalSorter
    {
        public static List<string> SortNaturally(string[] arr)
        {
            Func<string, object> convert = (str) =>
            {
                BigInteger num;
                // Every digit run is a number, however long, so it compares with the runs of other names.
                if (BigInteger.TryParse(str, out num))
                    return num;
                return str;
            };
            // Because the split pattern has a capture group, the digit runs are kept in the
            // result. The pieces then alternate text and number, starting with a text piece that
            // is empty when the string begins with a digit. For example, "ep10" gives ["ep", 10,
            // ""] and "ep9" gives ["ep", 9, ""], so ep9 sorts first because 9 < 10.
            return arr.OrderBy(
                str => Regex.Split(str.Replace(" ", ""), "([0-9]+)").Select(convert),
                new NaturalSequenceComparer<object>()).ToList();
        }

    }
}
