using System.Collections.Generic;
using System.Linq;

namespace Elmerex.FlashProgrammer
{
    /// <summary>
    /// Small helpers that the parser, the converters and the terminal share.
    /// </summary>
    internal static class Extensions
    {
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        /// <summary>
        /// Whether value is one of values.
        /// </summary>
        public static bool IsAny<T>(this T value, IEnumerable<T> values)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// True when there are no items.
        /// </summary>
        public static bool Empty<T>(this IEnumerable<T> values)
        {
            return !values.Any();
        }

        /// <summary>
        /// The largest multiple of alignment that is not above value: 0x1013 aligned to 16 gives
        /// 0x1010.
        /// </summary>
        public static uint AlignDown(this uint value, uint alignment)
        {
            return value / alignment * alignment;
        }

        /// <summary>
        /// Turns columns into rows: [[0, 100], [FF, 1FF]] gives [[0, FF], [100, 1FF]]. The rows
        /// stop at the shortest column, so no columns or an empty column give no rows.
        /// </summary>
        public static IReadOnlyList<IReadOnlyList<T>> Transpose<T>(IEnumerable<IEnumerable<T>> columns)
        {
            var lists = columns.Select(s => s.ToList()).ToList();
            var rowCount = lists.Any() ? lists.Min(s => s.Count) : 0;

            return Enumerable.Range(0, rowCount)
                             .Select(row => (IReadOnlyList<T>)lists.Select(s => s[row]).ToList())
                             .ToList();
        }
    }
}
