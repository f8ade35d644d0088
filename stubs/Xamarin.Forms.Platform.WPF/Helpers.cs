// Stand-in for the Xamarin.Forms helper extension AnalyseTool calls: EnumerableExtensions.IndexOf (first match by predicate).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Internals
{
    public static class EnumerableExtensions
    {
        /// <summary>Index of the first item the predicate accepts; -1 if none does.</summary>
        public static int IndexOf<T>(this IEnumerable<T> enumerable, Func<T, bool> predicate)
        {
            int i = 0;
            foreach (var item in enumerable)
            {
                if (predicate(item)) return i;
                i++;
            }
            return -1;
        }
    }
}
