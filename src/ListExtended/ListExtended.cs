using System;
using System.Collections.Generic;

namespace ListExtended
{
    public static class ListExtended
    {
        //Returns a list with indexes (starting chars)
        public static List<int> AllIndexesOf(this string str, string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("the string to find may not be empty", "value");
            List<int> indexes = new List<int>();
            // Stepping by the match length gives non-overlapping matches: "aaaa" with "aa" yields
            // 0 and 2.
            for (int index = 0; ; index += value.Length)
            {
                index = str.IndexOf(value, index);
                if (index == -1)
                    return indexes;
                indexes.Add(index);
            }
        }

        //Returns a dictionary with indexes and values (starting chars)
        public static Dictionary<int, string> AllIndexesWithValue(this string str, string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("the string to find may not be empty", "value");
            Dictionary<int, string> valuesWithIndexes = new Dictionary<int, string>();

            // Stepping by one finds overlapping matches: "aaaa" with "aa" yields 0, 1 and 2.
            for (int index = 0; ; index++)
            {
                index = str.IndexOf(value, index);
                if (index == -1)
                    return valuesWithIndexes;
                valuesWithIndexes.Add(index, value);
            }
        }

        // List extension allows to add items only if not contained; named apart from
        // List<T>.AddRange, which a List would call instead
        public static void AddMissingRange<T>(this ICollection<T> target, IEnumerable<T> source)
        {
            if (source == null)
                return;

            foreach(var element in source)
            {
                if (!target.Contains(element))
                {
                    target.Add(element);
                }
            }
        }
    }
}
