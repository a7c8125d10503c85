/*
 * Extension checks over sequences: whether any element is non-null, whether trimmed strings
 * repeat, and whether non-null elements differ. Each treats a null sequence as false rather than
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrateNex.ClassLibrary.Common.Utility
{
    public static class EnumerableExtensions
    {
        public static bool AnyNotNull<T>(this IEnumerable<T> source)
            where T : class
        {
            if (source is null) return false;
            return source.Any(item => item != null);
        }

        public static bool HasDuplicates<T>(this IEnumerable<T> items,
            bool caseInsensitive = true)
        {
            if (items is null) return false;

            var cmp = caseInsensitive
                      ? StringComparer.OrdinalIgnoreCase
                      : StringComparer.Ordinal;
            var seen = new HashSet<string>(cmp);

            foreach (var item in items)
            {
                // Elements that are not strings are skipped, so a sequence with no strings returns
                // false.
                if (item is string s)
                {
                    // Because of the trim, "a" and " A " count as duplicates in the default
                    // case-insensitive mode.
                    s = s.Trim();
                    if (s.Length == 0) continue;     // skip blank/whitespace
                    if (!seen.Add(s)) return true;   // duplicate found
                }
            }

            return false;
        }


        /// <summary>
        /// True once a second distinct non-null value exists: [1, null, 1, 2] gives distinct {1,
        /// 2}, Skip(1) leaves 2, so true. All-null or single-valued input gives false.
        /// </summary>
        public static bool HasDifferences<T>(this IEnumerable<T> items,
                                     IEqualityComparer<T> comparer = null) =>
            items?
                .Where(x => x != null)          // ignore nulls
                .Distinct(comparer ?? EqualityComparer<T>.Default)
                .Skip(1)                        // skip the first unique
                .Any() == true;
    }
}
