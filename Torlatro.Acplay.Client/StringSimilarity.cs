/*
 * Scores how alike two names are as one minus the Levenshtein distance over the longer length,
 * using a single row of the edit table, so memory grows only with the second string; null counts
 * as empty.
 */
using System;

namespace Torlatro.Acplay.Client
{
    /// <summary>
    /// How alike two names are, from 0 (nothing in common) to 1 (the same), by their edit distance.
    /// </summary>
    public static class StringSimilarity
    {
        public static double Calculate(string a, string b)
        {
            a = a ?? "";
            b = b ?? "";
            int longest = Math.Max(a.Length, b.Length);
            if (longest == 0)
                return 1;
            var row = new int[b.Length + 1];
            for (int j = 0; j <= b.Length; j++)
                row[j] = j;
            for (int i = 1; i <= a.Length; i++)
            {
                int diagonal = row[0];
                row[0] = i;
                for (int j = 1; j <= b.Length; j++)
                {
                    int above = row[j];
                    // Takes the cheapest of delete, insert or substitute, with diagonal holding
                    // the previous row's cell to the left; worked: kitten against sitting gives
                    // distance 3 and longest 7, so 1 - 3/7 ≈ 0.571.
                    row[j] = Math.Min(Math.Min(row[j] + 1, row[j - 1] + 1), diagonal + (a[i - 1] == b[j - 1] ? 0 : 1));
                    diagonal = above;
                }
            }
            return 1.0 - (double)row[b.Length] / longest;
        }
    }
}
